using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using GNET.Common;
using LuaInterface;

/// <summary>
/// Chat text with item links {TYPE:ID:NAME}: moves the links into Octets for sending, puts them
/// back, and renders them for display.
/// </summary>
public static class ECChatUtility
{
    // TYPE and ID hold no ':' or braces, NAME holds no braces.
    static readonly Regex s_link = new Regex(@"\{([^{}:]+):([^{}:]+):([^{}]*)\}");
    static readonly Regex s_placeholder = new Regex(@"\{#(\d+)\}");

    // Registry references of the two Lua arrays given to SetMsgTable, and the Lua state they
    // belong to: a new state (the client restarted Lua) has no message table.
    static int s_keyRef = LUAREF.LUA_NOREF;
    static int s_valRef = LUAREF.LUA_NOREF;
    static LuaState s_refState;

    public static string PreProcessChatInput(string text)
    {
        StringBuilder sb = new StringBuilder(text.Length);
        foreach (char c in text)
        {
            if (!char.IsControl(c))
            {
                sb.Append(c);
            }
        }
        return sb.ToString().Trim();
    }

    /// <summary>
    /// Replaces the n-th link by {#n} and writes the links into a new Octets: the count, then
    /// type, id and name of each. Text without links leaves octets as it is.
    /// </summary>
    public static string InputToClient(string text, ref Octets octets)
    {
        List<Match> links = new List<Match>();
        string result = s_link.Replace(text, m =>
        {
            links.Add(m);
            return "{#" + (links.Count - 1) + "}";
        });
        if (links.Count == 0)
        {
            return text;
        }

        octets = new Octets();
        octets.Marshal(links.Count);
        foreach (Match m in links)
        {
            octets.Marshal(m.Groups[1].Value).Marshal(m.Groups[2].Value).Marshal(m.Groups[3].Value);
        }
        return result;
    }

    /// <summary>
    /// Puts the links of octets back in place of {#n}; placeholders without a link are removed.
    /// </summary>
    public static string ServerToText(string text, Octets octets)
    {
        List<string> links = new List<string>();
        if (octets != null)
        {
            octets.Position = 0;
            int count = octets.UnmarshalInt();
            for (int i = 0; i < count; ++i)
            {
                string type = octets.UnmarshalString();
                string id = octets.UnmarshalString();
                string name = octets.UnmarshalString();
                links.Add("{" + type + ":" + id + ":" + name + "}");
            }
        }
        return s_placeholder.Replace(text, m =>
        {
            int index;
            return int.TryParse(m.Groups[1].Value, out index) && index < links.Count ? links[index] : "";
        });
    }

    /// <summary>
    /// Renders links and replaces each key of the message table by its value (outside links).
    /// </summary>
    public static string GenerateRichText(string text)
    {
        Dictionary<string, string> msgs = ReadMsgTable();
        string pattern = s_link.ToString();
        if (msgs.Count > 0)
        {
            pattern += "|" + string.Join("|", msgs.Keys.OrderByDescending(k => k.Length).Select(Regex.Escape));
        }
        return Regex.Replace(text, pattern, m =>
        {
            if (!m.Groups[1].Success)
            {
                return msgs[m.Value];
            }
            // A link renders as [url=TYPE:ID][00ff00]NAME[-][/url]: NGUI url tag with TYPE:ID, the name in green.
            return "[url=" + m.Groups[1].Value + ":" + m.Groups[2].Value + "][00ff00]" + m.Groups[3].Value + "[-][/url]";
        });
    }

    public static string GeneratePlainText(string text)
    {
        return s_link.Replace(text, "$3");
    }

    public static string ClearItem(string text)
    {
        return s_link.Replace(text, "");
    }

    public static string ClearItemByType(string text, string type)
    {
        return s_link.Replace(text, m => m.Groups[1].Value == type ? "" : m.Value);
    }

    /// <summary>
    /// Keeps the registry references of the key and value arrays, releasing the previous ones.
    /// </summary>
    public static void SetMsgTable(int keyRef, int valRef)
    {
        if (wLua.L != null && wLua.L == s_refState && s_keyRef != LUAREF.LUA_NOREF)
        {
            LuaDLL.luaL_unref(wLua.L.L, LuaIndexes.LUA_REGISTRYINDEX, s_keyRef);
            LuaDLL.luaL_unref(wLua.L.L, LuaIndexes.LUA_REGISTRYINDEX, s_valRef);
        }
        s_keyRef = keyRef;
        s_valRef = valRef;
        s_refState = wLua.L;
    }

    /// <summary>
    /// keys[i] -> values[i] for every string key with a value; the first of equal keys wins.
    /// </summary>
    static Dictionary<string, string> ReadMsgTable()
    {
        Dictionary<string, string> msgs = new Dictionary<string, string>();
        if (wLua.L == null || wLua.L != s_refState || s_keyRef == LUAREF.LUA_NOREF)
        {
            return msgs;
        }

        IntPtr L = wLua.L.L;
        int top = LuaDLL.lua_gettop(L);
        LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, s_keyRef);
        LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, s_valRef);
        int count = (int)LuaDLL.lua_objlen(L, top + 1);
        for (int i = 1; i <= count; ++i)
        {
            LuaDLL.lua_rawgeti(L, top + 1, i);
            LuaDLL.lua_rawgeti(L, top + 2, i);
            string key = LuaDLL.lua_tostring(L, -2);
            string val = LuaDLL.lua_tostring(L, -1);
            if (!string.IsNullOrEmpty(key) && val != null)
            {
                msgs.TryAdd(key, val);
            }
            LuaDLL.lua_pop(L, 2);
        }
        LuaDLL.lua_settop(L, top);
        return msgs;
    }
}
