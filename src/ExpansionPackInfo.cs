/// <summary>
/// 资源包的信息（来自 PlatformConfig）
/// </summary>
public struct ExpansionPackInfo
{
    public string id;
    public string md5;
    public string url;
}
