/*
 * Checks that a Client runs its Lua script, that GameLuaInterface.Equals is true for player and
 * hero but false for player and npc, and that a wrongly typed argument becomes a Lua error naming
 * its parameter.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void StartsTheClientAndLuaCatchesABadCall()
    {
        using (Client client = new Client(@"
            equalSame = GameLuaInterface.Equals(player, hero)
            equalOther = GameLuaInterface.Equals(player, npc)
            ok, err = pcall(GameLuaInterface.AddMoveBehavior, npc, {x = 0, y = 0, z = 0}, 'fast')"))
        {
            client.Run(1);
            Assert.Equal("true", client.Eval("equalSame"));
            Assert.Equal("false", client.Eval("equalOther"));
            Assert.Equal("false", client.Eval("ok"));
            Assert.Equal("AddMoveBehavior: param 3 must be float", client.Eval("err"));
        }
    }
}
