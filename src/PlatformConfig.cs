/*
 * GetExpansionPackInfoList rereads and parses the config file on every call. It copies each
 * expansion_packs entry's id, md5 and url into an ExpansionPackInfo, keeping file order.
 */
using System.Collections.Generic;
using System.IO;

using LitJson;

/// <summary>
/// 平台配置: <AssetsPath>/PlatformConfig.json if it exists, else the PlatformConfig.json shipped
/// next to the assembly. Format: { "expansion_packs": [ { "id": "...", "md5": "...", "url": "..." } ] }
/// </summary>
public static class PlatformConfig
{
    private const string FileName = "PlatformConfig.json";

    private static string GetConfigFilePath()
    {
        string path = Path.Combine(EntryPointParam.AssetsPath, FileName);
        if (File.Exists(path)) {
            return path;
        }
        // This fallback path is used without checking that it exists, so if the file is missing in
        // both places File.ReadAllText throws.
        return Path.Combine(Path.GetDirectoryName(typeof(PlatformConfig).Assembly.Location), FileName);
    }

    public static ExpansionPackInfo[] GetExpansionPackInfoList()
    {
        JsonData packs = JsonMapper.ToObject(File.ReadAllText(GetConfigFilePath()))["expansion_packs"];
        List<ExpansionPackInfo> list = new List<ExpansionPackInfo>();
        for (int i = 0; i < packs.Count; i++) {
            // The struct is declared without new, so every field of ExpansionPackInfo must be set
            // before use; a new field also needs a line here.
            ExpansionPackInfo info;
            info.id = (string)packs[i]["id"];
            info.md5 = (string)packs[i]["md5"];
            info.url = (string)packs[i]["url"];
            list.Add(info);
        }
        return list.ToArray();
    }
}
