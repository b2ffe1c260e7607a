// Stand-in for the game server: a TCP listener on 127.0.0.1 that prints every frame it receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class GameServerStandIn
{
    public class Frame
    {
        public uint type;
        public byte[] payload;
    }

    TcpListener listener;
    Thread acceptThread;
    readonly List<TcpClient> clients = new List<TcpClient>();
    readonly List<Frame> frames = new List<Frame>();

    public int Port { get; private set; }

    // A copy of the frames received so far, in arrival order.
    public List<Frame> Frames
    {
        get { lock (frames) { return new List<Frame>(frames); } }
    }

    public int Start(int port = 0)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "GameServerStandIn" };
        acceptThread.Start();
        return Port;
    }

    public void Stop()
    {
        if (listener == null)
        {
            return;
        }
        listener.Stop();
        lock (clients)
        {
            foreach (TcpClient c in clients)
            {
                c.Close();
            }
            clients.Clear();
        }
        acceptThread.Join();
        listener = null;
    }

    void AcceptLoop()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = listener.AcceptTcpClient();
            }
            catch (Exception)
            {
                return; // listener stopped
            }
            lock (clients)
            {
                clients.Add(client);
            }
            new Thread(() => ReadLoop(client)) { IsBackground = true }.Start();
        }
    }

    void ReadLoop(TcpClient client)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            byte[] header = new byte[8];
            while (ReadFull(stream, header))
            {
                uint type = ReadUInt32BE(header, 0);
                uint length = ReadUInt32BE(header, 4);
                byte[] payload = new byte[length];
                if (!ReadFull(stream, payload))
                {
                    break;
                }
                Console.WriteLine("[server] frame type=" + type + " length=" + length + " bytes=" + Convert.ToHexStringLower(payload));
                lock (frames)
                {
                    frames.Add(new Frame { type = type, payload = payload });
                }
            }
        }
        catch (Exception)
        {
            // connection closed or server stopped
        }
        lock (clients)
        {
            clients.Remove(client);
        }
        client.Close();
    }

    static bool ReadFull(Stream stream, byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = stream.Read(buffer, read, buffer.Length - read);
            if (n <= 0)
            {
                return false;
            }
            read += n;
        }
        return true;
    }

    static uint ReadUInt32BE(byte[] b, int offset)
    {
        return (uint)(b[offset] << 24 | b[offset + 1] << 16 | b[offset + 2] << 8 | b[offset + 3]);
    }
}
