/*
 * Checks ECChatUtility from Lua. Each test builds a Client whose script binds C and text before
 * its own lines, runs one frame, and reads results back as strings through Eval. Links written as
 * {TYPE:id:name} must survive a round trip through numbered placeholders and Octets, render as url
 * tags or plain names, and be removable all at once or by type. The message table swaps keys for
 * replacements and lasts only as long as its Lua state.
 */
using Xunit;

public class ChatTests
{
    const string Text = "look {ITEM:1001:Sword} and {TASK:7:Dragon hunt}!";

    /// <summary>
    /// Text is pasted between single quotes in the Lua source, so it must hold no single quote,
    /// backslash or line break; the given lua runs after C and text are set.
    /// </summary>
    static Client Chat(string lua)
    {
        return new Client("C = ECChatUtility\ntext = '" + Text + "'\n" + lua);
    }

    [Fact]
    public void InputToClientMovesLinksOutAndServerToTextPutsThemBack()
    {
        using (Client client = Chat("sent, oct = C.InputToClient(text)"))
        {
            client.Run(1);
            Assert.Equal("look {#0} and {#1}!", client.Eval("sent"));
            Assert.Equal("userdata", client.Eval("type(oct)"));
            Assert.Equal(Text, client.Eval("C.ServerToText(sent, oct)"));
            // With nil in place of the octets, each placeholder turns into nothing and the spaces
            // around it stay.
            Assert.Equal("look  and !", client.Eval("C.ServerToText(sent, nil)"));
        }
    }

    [Fact]
    public void RendersAndClearsLinks()
    {
        using (Client client = Chat("C.SetMsgTable({':)'}, {'[smile]'})"))
        {
            client.Run(1);
            Assert.Equal("hi [smile] look [url=ITEM:1001][00ff00]Sword[-][/url] and [url=TASK:7][00ff00]Dragon hunt[-][/url]!",
                client.Eval("C.GenerateRichText('hi :) ' .. text)"));
            Assert.Equal("look Sword and Dragon hunt!", client.Eval("C.GeneratePlainText(text)"));
            Assert.Equal("look  and !", client.Eval("C.ClearItem(text)"));
            Assert.Equal("look {ITEM:1001:Sword} and !", client.Eval("C.ClearItemByType(text, 'TASK')"));
        }
    }

    [Fact]
    public void PreProcessesInputAndRejectsANonTableMsgTable()
    {
        using (Client client = Chat("ok, err = pcall(C.SetMsgTable, 1, {})"))
        {
            client.Run(1);
            // The C# \\t reaches Lua as \t, a tab, and \1 as byte 1; the tab between hi and there
            // is dropped rather than turned into a space, and the outer spaces are trimmed.
            Assert.Equal("[hithere]", client.Eval("'[' .. C.PreProcessChatInput('  hi\\tthere\\1  ') .. ']'"));
            Assert.Equal("false", client.Eval("ok"));
            Assert.StartsWith("SetMsgTable #2 must be a table", client.Eval("err"));
        }
    }

    // Names travel as UTF-8 bytes; text without links gives no Octets; a placeholder past the links goes.
    [Fact]
    public void OctetsCarryUtf8NamesAndPlaceholdersWithoutALinkGo()
    {
        using (Client client = Chat(@"
            sent, oct = C.InputToClient('{ITEM:5:剑·龙} {#3}')
            plain, none = C.InputToClient('no links')"))
        {
            client.Run(1);
            Assert.Equal("{ITEM:5:剑·龙} ", client.Eval("C.ServerToText(sent, oct)"));
            Assert.Equal("no links nil", client.Eval("plain .. ' ' .. tostring(none)"));
        }
    }

    // The longer of two overlapping keys wins; a key inside a link name is left alone; a new
    // table replaces the old one.
    [Fact]
    public void MsgTableKeysLongestFirstAndNotInsideLinks()
    {
        using (Client client = Chat(@"
            C.SetMsgTable({'a'}, {'X'})
            C.SetMsgTable({'b', 'bb'}, {'1', '2'})"))
        {
            client.Run(1);
            // 'abbb' gives 'a21': the first table's 'a' key is gone, the leading 'bb' matches as a
            // pair before a single 'b' can, and the bb inside the link stays.
            Assert.Equal("a21 [url=ITEM:1][00ff00]bb[-][/url]", client.Eval("C.GenerateRichText('abbb {ITEM:1:bb}')"));
        }
    }

    // A restarted client (a new Lua state) has no message table from the old one.
    [Fact]
    public void MsgTableEndsWithItsLuaState()
    {
        using (Client client = Chat("C.SetMsgTable({':)'}, {'[smile]'})"))
        {
            client.Run(1);
        }
        using (Client client = Chat("before = C.GenerateRichText(':)')\nC.SetMsgTable({':)'}, {'[new]'})"))
        {
            client.Run(1);
            Assert.Equal(":)", client.Eval("before"));
            Assert.Equal("[new]", client.Eval("C.GenerateRichText(':)')"));
        }
    }
}
