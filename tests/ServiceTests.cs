/*
 * Runs Lua calls against GVoice, XGPush and UnityAnalytics and checks both the codes returned to
 * Lua and what C# sees in their static fields, with 0 meaning success throughout.
 */
using UnityEngine.Cloud.Analytics;
using Xunit;

public class ServiceTests
{
    [Fact]
    public void VoiceRoomsAnswerAndFireHandlersFromUpdate()
    {
        using (Client client = new Client(@"
            GVoice.SetJoinRoomHandler(function(c, r, id) joined = c .. ' ' .. r; jid = id end)
            GVoice.SetQuitRoomHandler(function(c, r, id) quit = c .. ' ' .. r; qid = id end)
            micOut = GVoice.OpenMic()
            set = GVoice.SetOpenId('team1', 'key', 'open-id')
            join = GVoice.JoinTeamRoom('team1')
            early = joined
            GVoice.Update()
            micIn = GVoice.OpenMic()
            left = GVoice.QuitRoom()
            GVoice.Update()"))
        {
            client.Run(1);
            // Opening the mic before any room gives 2, setting the id and joining give 0, and the
            // join handler has not run yet; it runs in the following GVoice.Update.
            Assert.Equal("2 0 0 nil", client.Eval("micOut .. ' ' .. set .. ' ' .. join .. ' ' .. tostring(early)"));
            // Lua's (room, key, open id) reach the SDK as (key, open id) with each byte XOR 3.
            Assert.Equal("hfz lsfm.jg", GVoice.Key + " " + GVoice.OpenId);
            Assert.Equal("0 team1", client.Eval("joined"));
            // The handlers get a numeric id, and the quit handler's id matches the join's.
            Assert.Equal("number", client.Eval("type(jid)"));
            Assert.Equal("0 0", client.Eval("micIn .. ' ' .. left"));
            Assert.Equal("0 team1", client.Eval("quit"));
            Assert.Equal("true", client.Eval("qid == jid"));
        }
    }

    // Regression: every replaced room handler's function stayed in the registry.
    [Fact]
    public void AReplacedRoomHandlerIsCollectedAndTheNewOneJoins()
    {
        using (Client client = new Client(@"
            weak = setmetatable({}, {__mode = 'k'})
            local f1 = function() joins = 'f1' end
            weak[f1] = true
            GVoice.SetJoinRoomHandler(f1)
            GVoice.SetJoinRoomHandler(function() joins = (joins or '') .. 'f2' end)
            f1 = nil
            GVoice.SetOpenId('team1', 'key', 'open-id')
            GVoice.JoinTeamRoom('team1')
            GVoice.Update()
            GVoice.SetQuitRoomHandler(print)
            GVoice.QuitRoom()
            GVoice.Update()"))
        {
            client.Run(1);
            // collectgarbage returns a number, which Lua treats as true, so next(weak) is read
            // after a full collection; nil means the replaced f1 was freed.
            Assert.Equal("nil", client.Eval("collectgarbage() and next(weak)"));
            // Only the second handler ran on join.
            Assert.Equal("f2", client.Eval("joins"));
        }
    }

    [Fact]
    public void LocalNotificationsAreKeptAndCleared()
    {
        using (Client client = new Client(@"
            added = XGPush.LocalNotification('{""title"":""Daily""}')"))
        {
            client.Run(1);
            Assert.Equal("0", client.Eval("added"));
            // Notifications is static and may hold earlier entries, so the last one is checked; it
            // holds the JSON exactly as Lua passed it.
            Assert.Equal("{\"title\":\"Daily\"}", XGPush.Notifications[XGPush.Notifications.Count - 1]);
            Assert.Equal("0", client.Eval("XGPush.ClearLocalNotification()"));
            Assert.Empty(XGPush.Notifications);
        }
    }

    [Fact]
    public void AnalyticsAnswersOkAndNotForNil()
    {
        using (Client client = new Client(@"
            local A = UnityAnalytics
            ok = table.concat({ A.SetUserId('u1'), A.SetUserGender(1), A.SetUserBirthYear(1990),
                A.Transaction('p', 9.99, 'USD') }, ' ')
            nilId = A.SetUserId(nil)"))
        {
            client.Run(1);
            Assert.Equal("0 0 0 0", client.Eval("ok"));
            // A nil user id answers 6 instead of 0.
            Assert.Equal("6", client.Eval("nilId"));
            // The amount reaches C# as the decimal 9.99.
            Assert.Equal(9.99m, UnityAnalytics.transactions[UnityAnalytics.transactions.Count - 1].amount);
        }
    }

    // The signed form carries receipt and signature; a plain number is the amount, nil is sent as 0.
    [Fact]
    public void AnalyticsSignedTransactionWithANumberAndANilAmount()
    {
        using (Client client = new Client(@"
            priced = UnityAnalytics.TransactionBySignature('gem', 4.5, 'EUR', 'receipt', 'sig')
            signed = UnityAnalytics.TransactionBySignature('gem', nil, 'EUR', 'receipt', 'sig')"))
        {
            client.Run(1);
            Assert.Equal("0 0", client.Eval("priced .. ' ' .. signed"));
            // Two transactions were added, so the priced one is second to last and the nil one is
            // last.
            Assert.Equal(4.5m, UnityAnalytics.transactions[UnityAnalytics.transactions.Count - 2].amount);
            AnalyticsTransaction t = UnityAnalytics.transactions[UnityAnalytics.transactions.Count - 1];
            Assert.Equal("gem 0 EUR receipt sig", string.Join(" ", t.productId, t.amount, t.currency, t.receiptPurchaseData, t.signature));
        }
    }
}
