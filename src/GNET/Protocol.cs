using GNET.Common;

namespace GNET
{
    /// <summary>
    /// A command sent to the game server: its message number and its payload.
    /// </summary>
    public abstract class Protocol
    {
        public abstract uint Type { get; }

        public abstract void Marshal(Octets os);
    }
}
