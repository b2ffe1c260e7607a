using System;
using System.Text;

namespace GNET.Common
{
    /// <summary>
    /// Growable byte buffer; values are written big-endian (network order) and read back in the
    /// same order from a read position.
    /// </summary>
    public class Octets
    {
        byte[] m_buffer;
        int m_size;
        int m_readPos;

        public Octets()
        {
            m_buffer = new byte[16];
        }

        public Octets(byte[] data)
        {
            m_buffer = (byte[])data.Clone();
            m_size = data.Length;
        }

        public int Size { get { return m_size; } }

        /// <summary>
        /// Read position from the start of the buffer; set it to 0 to read again from the start.
        /// </summary>
        public int Position
        {
            get { return m_readPos; }
            set { m_readPos = value; }
        }

        public Octets Append(byte[] data, int offset, int count)
        {
            if (m_size + count > m_buffer.Length)
            {
                Array.Resize(ref m_buffer, Math.Max(m_buffer.Length * 2, m_size + count));
            }
            Buffer.BlockCopy(data, offset, m_buffer, m_size, count);
            m_size += count;
            return this;
        }

        public Octets Append(byte[] data)
        {
            return Append(data, 0, data.Length);
        }

        public Octets Marshal(int v)
        {
            return Append(new byte[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
        }

        public Octets Marshal(ushort v)
        {
            return Append(new byte[] { (byte)(v >> 8), (byte)v });
        }

        public Octets Marshal(float v)
        {
            return Marshal(BitConverter.SingleToInt32Bits(v));
        }

        /// <summary>
        /// Byte length as an int, then the UTF-8 bytes; null is written as an empty string.
        /// </summary>
        public Octets Marshal(string v)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(v ?? string.Empty);
            Marshal(bytes.Length);
            return Append(bytes);
        }

        public int UnmarshalInt()
        {
            if (m_readPos + 4 > m_size)
            {
                throw new IndexOutOfRangeException("Octets: read past the end");
            }
            int v = (m_buffer[m_readPos] << 24) | (m_buffer[m_readPos + 1] << 16) | (m_buffer[m_readPos + 2] << 8) | m_buffer[m_readPos + 3];
            m_readPos += 4;
            return v;
        }

        public string UnmarshalString()
        {
            int len = UnmarshalInt();
            if (len < 0 || m_readPos + len > m_size)
            {
                throw new IndexOutOfRangeException("Octets: read past the end");
            }
            string v = Encoding.UTF8.GetString(m_buffer, m_readPos, len);
            m_readPos += len;
            return v;
        }

        public byte[] ToArray()
        {
            byte[] data = new byte[m_size];
            Buffer.BlockCopy(m_buffer, 0, data, 0, m_size);
            return data;
        }
    }
}
