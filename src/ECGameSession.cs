using System.Net.Sockets;
using GNET;
using GNET.Common;

/// <summary>
/// Connection to the game server. Each command goes out as one frame: uint32 type big-endian,
/// uint32 length big-endian, then the payload.
/// </summary>
public class ECGameSession
{
    static ECGameSession s_instance;

    TcpClient m_client;
    NetworkStream m_stream;

    public static ECGameSession Instance()
    {
        if (s_instance == null)
        {
            s_instance = new ECGameSession();
        }
        return s_instance;
    }

    public void Connect(string host, int port)
    {
        Close();
        m_client = new TcpClient();
        m_client.Connect(host, port);
        m_stream = m_client.GetStream();
    }

    /// <summary>
    /// Does nothing when not connected.
    /// </summary>
    public void SendGameData(Protocol cmd)
    {
        if (m_stream == null)
        {
            return;
        }
        Octets payload = new Octets();
        cmd.Marshal(payload);
        Octets frame = new Octets();
        frame.Marshal((int)cmd.Type).Marshal(payload.Size).Append(payload.ToArray());
        byte[] data = frame.ToArray();
        m_stream.Write(data, 0, data.Length);
    }

    public void Close()
    {
        if (m_client != null)
        {
            m_client.Close();
            m_client = null;
            m_stream = null;
        }
    }
}
