/*
 * Exposes static UnityAnalytics calls to Lua: log level, user id, gender, birth year and two kinds
 * of transaction. Each wrapper reads plain Lua arguments by position and calls the matching
 * UnityAnalytics method. Every wrapper except SetLogLevel returns that method's AnalyticsResult to
 * Lua as an integer. Register collects the wrappers into mtUnityAnalytics and mtpUnityAnalytics.
 * SetMtLink, run after Register, publishes the global UnityAnalytics table; unlike the component
 * wrappers, it sets no mtpMonoBehaviour metatable on the method table.
 */
using LuaInterface;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace LuaInterface
{
    public class LuaUnityAnalytics
    {
        public static readonly Dictionary<long, object> objs = LuaStatic.objs;
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int SetLogLevel(IntPtr L)
        {
            // The integer is cast straight to LogLevel; C# enum casts accept any int, so an
            // out-of-range number passes through unchanged.
            UnityEngine.Cloud.Analytics.LogLevel level = (UnityEngine.Cloud.Analytics.LogLevel)LuaDLL.lua_tointeger(L, 1);
            // Lua truthiness applies: only nil and false read as false.
            bool debugBuild = LuaDLL.lua_toboolean(L, 2);
            UnityEngine.Cloud.Analytics.UnityAnalytics.SetLogLevel(level, debugBuild);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int SetUserId(IntPtr L)
        {
            string uniqueID = LuaDLL.lua_tostring(L, 1);
            UnityEngine.Cloud.Analytics.AnalyticsResult result = UnityEngine.Cloud.Analytics.UnityAnalytics.SetUserId(uniqueID);
            // The enum is returned as its underlying integer, so Lua scripts compare against the
            // numeric values of AnalyticsResult.
            LuaDLL.lua_pushinteger(L, (int)result);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int SetUserGender(IntPtr L)
        {
            // As with SetLogLevel, any integer casts to Gender unchanged.
            UnityEngine.Cloud.Analytics.Gender gender = (UnityEngine.Cloud.Analytics.Gender)LuaDLL.lua_tointeger(L, 1);
            UnityEngine.Cloud.Analytics.AnalyticsResult result = UnityEngine.Cloud.Analytics.UnityAnalytics.SetUserGender(gender);
            LuaDLL.lua_pushinteger(L, (int)result);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int SetUserBirthYear(IntPtr L)
        {
            // The year goes through as read; a value lua_tointeger cannot convert arrives as 0.
            int userBirthYear = LuaDLL.lua_tointeger(L, 1);
            UnityEngine.Cloud.Analytics.AnalyticsResult result = UnityEngine.Cloud.Analytics.UnityAnalytics.SetUserBirthYear(userBirthYear);
            LuaDLL.lua_pushinteger(L, (int)result);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int Transaction(IntPtr L)
        {
            string productId = LuaDLL.lua_tostring(L, 1);
            decimal amount = new decimal(0);
            // A nil amount is sent as 0; any other value is read as a Lua number.
            if (LuaDLL.lua_isnil(L, 2))
            {
                amount = new decimal(0);
            }
            else
            {
                // The double from lua_tonumber is converted to decimal, keeping up to 15
                // significant digits, so 4.99 arrives as 4.99m. A value outside decimal's range,
                // or NaN, makes this conversion throw OverflowException.
                amount = (decimal)LuaDLL.lua_tonumber(L, 2);
            }
            string currency = LuaDLL.lua_tostring(L, 3);
            UnityEngine.Cloud.Analytics.AnalyticsResult result = UnityEngine.Cloud.Analytics.UnityAnalytics.Transaction(productId, amount, currency);
            LuaDLL.lua_pushinteger(L, (int)result);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int TransactionBySignature(IntPtr L)
        {
            string productId = LuaDLL.lua_tostring(L, 1);
            decimal amount = new decimal(0);
            // The amount is read the same way as in Transaction: nil becomes 0, and a non-nil
            // value is read as a Lua number.
            if (LuaDLL.lua_isnil(L, 2))
            {
                amount = new decimal(0);
            }
            else
            {
                amount = (decimal)LuaDLL.lua_tonumber(L, 2);
            }
            string currency = LuaDLL.lua_tostring(L, 3);
            // Arguments 4 and 5 are the receipt data and its signature, passed with the others to
            // the five-argument Transaction overload.
            string receiptPurchaseData = LuaDLL.lua_tostring(L, 4);
            string signature = LuaDLL.lua_tostring(L, 5);
            UnityEngine.Cloud.Analytics.AnalyticsResult result = UnityEngine.Cloud.Analytics.UnityAnalytics.Transaction(productId, amount, currency, receiptPurchaseData, signature);
            LuaDLL.lua_pushinteger(L, (int)result);
            return 1;
        }

        public static void Register(IntPtr L)
        {
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUnityAnalytics.SetLogLevel));
            LuaDLL.lua_setfield(L, -2, "SetLogLevel");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUnityAnalytics.SetUserId));
            LuaDLL.lua_setfield(L, -2, "SetUserId");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUnityAnalytics.SetUserGender));
            LuaDLL.lua_setfield(L, -2, "SetUserGender");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUnityAnalytics.SetUserBirthYear));
            LuaDLL.lua_setfield(L, -2, "SetUserBirthYear");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUnityAnalytics.Transaction));
            LuaDLL.lua_setfield(L, -2, "Transaction");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUnityAnalytics.TransactionBySignature));
            LuaDLL.lua_setfield(L, -2, "TransactionBySignature");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.removeGameObjectFrameCache));
            LuaDLL.lua_setfield(L, -2, "unbind");
            // The method table stays on the stack after this copy is stored as mtUnityAnalytics,
            // so it can become __index of the mtpUnityAnalytics table built next.
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_setglobal(L, "mtUnityAnalytics");
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushvalue(L, -2);
            LuaDLL.lua_setfield(L, -2, "__index");
            LuaDLL.lua_setglobal(L, "mtpUnityAnalytics");
            LuaDLL.lua_pop(L, 1);
        }

        public static void SetMtLink(IntPtr L)
        {
            // No metatable is set on mtUnityAnalytics here, so keys missing from it have no
            // fallback table.
            LuaDLL.lua_getglobal(L, "mtUnityAnalytics");
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushstring(L, "UnityAnalytics");
            LuaDLL.lua_setfield(L, -2, "name");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.GameObjectGC));
            LuaDLL.lua_setfield(L, -2, "__gc");
            // The stack is [methods, class, meta]. The three pushvalue(-4) calls copy them in that
            // order as arguments to createcstable, and a successful pcall with 0 results leaves
            // the three in place.
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_getglobal(L, "createcstable");
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pcall(L, 3, 0, 0);
            // meta becomes the metatable of the class table, which is published as the global
            // UnityAnalytics before the method table is popped.
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_setglobal(L, "UnityAnalytics");
            LuaDLL.lua_pop(L, 1);
        }
    }
}
