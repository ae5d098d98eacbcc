/*
 * Builds a datagram byte by byte: integers and floats as four little-endian bytes, strings as
 * single bytes with a zero terminator, plus padding to a fixed length; Get returns a copy as an
 * array.
 */
namespace XPlaneConnector;

public class XPDatagram
{
    public List<byte> Bytes { get; set; }

    public XPDatagram()
    {
        Bytes = new List<byte>();
    }

    public byte[] Get()
    {
        return Bytes.ToArray();
    }

    public void Add(byte value)
    {
        Bytes.Add(value);
    }

    public void Add(int value)
    {
        byte[] dataBytes = BitConverter.GetBytes(value);
        // On a big-endian host the bytes are reversed, so the output is little-endian on any
        // machine.
        if (BitConverter.IsLittleEndian)
        {
            Bytes.Add(dataBytes[0]);
            Bytes.Add(dataBytes[1]);
            Bytes.Add(dataBytes[2]);
            Bytes.Add(dataBytes[3]);
        }
        else
        {
            Bytes.Add(dataBytes[3]);
            Bytes.Add(dataBytes[2]);
            Bytes.Add(dataBytes[1]);
            Bytes.Add(dataBytes[0]);
        }
    }

    public void Add(float value)
    {
        byte[] dataBytes = BitConverter.GetBytes(value);
        if (BitConverter.IsLittleEndian)
        {
            Bytes.Add(dataBytes[0]);
            Bytes.Add(dataBytes[1]);
            Bytes.Add(dataBytes[2]);
            Bytes.Add(dataBytes[3]);
        }
        else
        {
            Bytes.Add(dataBytes[3]);
            Bytes.Add(dataBytes[2]);
            Bytes.Add(dataBytes[1]);
            Bytes.Add(dataBytes[0]);
        }
    }

    public void Add(string value)
    {
        foreach (char character in value)
        {
            // The cast keeps only the low byte of each UTF-16 char, so characters above 255 are
            // not preserved.
            Bytes.Add((byte)character);
        }
        Bytes.Add(0x00);
    }

    /// <summary>
    /// Pads with the filler up to count bytes in total; if the datagram already holds count or more
    /// bytes, nothing is added.
    /// </summary>
    public void FillTo(int count, byte filler = 0x00)
    {
        for (int i = Bytes.Count; i < count; i++)
        {
            Bytes.Add(filler);
        }
    }

    public int Len
    {
        get
        {
            return Bytes.Count;
        }
    }
}
