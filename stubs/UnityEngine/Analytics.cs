// Stand-in for the engine's analytics service: UnityAnalytics records what it is given and answers with an AnalyticsResult.
using System;
using System.Collections.Generic;

namespace UnityEngine.Cloud.Analytics
{
    public enum LogLevel
    {
        None,
        Error,
        Warning,
        Info,
    }

    public enum Gender
    {
        Male,
        Female,
        Unknown,
    }

    public enum AnalyticsResult
    {
        Ok,
        NotInitialized,
        AnalyticsDisabled,
        TooManyItems,
        SizeLimitReached,
        TooManyRequests,
        InvalidData,
        UnsupportedPlatform,
    }

    public class AnalyticsTransaction
    {
        public string productId;
        public decimal amount;
        public string currency;
        public string receiptPurchaseData;
        public string signature;
    }

    public static class UnityAnalytics
    {
        public static LogLevel logLevel;
        public static bool debugBuild;
        public static string userId;
        public static Gender? userGender;
        public static int userBirthYear;
        /// <summary>
        /// In this stub, transactions are only added to this list and never sent anywhere, unlike
        /// Unity Analytics, which reports them to its service.
        /// </summary>
        public static readonly List<AnalyticsTransaction> transactions = new List<AnalyticsTransaction>();

        public static void SetLogLevel(LogLevel level, bool enableLogging)
        {
            logLevel = level;
            debugBuild = enableLogging;
        }

        public static AnalyticsResult SetUserId(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return AnalyticsResult.InvalidData;
            }
            userId = id;
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult SetUserGender(Gender gender)
        {
            if (!Enum.IsDefined(typeof(Gender), gender))
            {
                return AnalyticsResult.InvalidData;
            }
            userGender = gender;
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult SetUserBirthYear(int birthYear)
        {
            if (birthYear <= 0)
            {
                return AnalyticsResult.InvalidData;
            }
            userBirthYear = birthYear;
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency)
        {
            return Transaction(productId, amount, currency, null, null);
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            if (string.IsNullOrEmpty(productId) || string.IsNullOrEmpty(currency) || amount < 0)
            {
                return AnalyticsResult.InvalidData;
            }
            transactions.Add(new AnalyticsTransaction
            {
                productId = productId,
                amount = amount,
                currency = currency,
                receiptPurchaseData = receiptPurchaseData,
                signature = signature,
            });
            return AnalyticsResult.Ok;
        }
    }
}
