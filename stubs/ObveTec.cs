// Stand-in for the ObveTec crypto library: only the MD5 type is referenced.
namespace ObveTec.Crypto
{
    public class MD5
    {
    }
}
