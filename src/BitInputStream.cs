/// <summary>
/// Reads bit fields, most significant bit first, from bytes packed big-endian into 32-bit words,
/// the layout BitOutputStream.ToByteArray produces. m_word holds the unread bits of the current
/// word, left-aligned, and m_numBits counts them. Any read that needs more bits than that pulls the
/// next word from m_buf at m_pos. The constructor drops trailing bytes past a multiple of four.
/// </summary>
public class BitInputStream
{
    private int m_numBits;

    private int m_pos;

    private uint m_word;

    private uint[] m_buf;

    public BitInputStream( byte[] buf )
    {
        m_buf = new uint[buf.Length / 4];

        int i = 0, j = 0;
        while( i != m_buf.Length )
        {
            m_buf[i] = ( (uint)buf[j] << 24 ) | ( (uint)buf[j + 1] << 16 ) | ( (uint)buf[j + 2] << 8 ) | ( (uint)buf[j + 3] );
            ++i;
            j += 4;
        }

        Reset();
    }

    public void Reset()
    {
        m_pos = 0;
        m_word = 0;
        m_numBits = 0;
    }

    public uint ReadUInt( uint numBits )
    {
        uint ret = m_word >> ( 32 - (int)numBits );

        int numBitsLeft = m_numBits - (int)numBits;
        if( numBitsLeft < 0 )
        {
            uint tmp = m_buf[m_pos++];
            // The shift by -numBitsLeft is split in two so that a count of 32 gives zero, because
            // C# masks shift counts to five bits. Example: with 5 bits pending, an 8-bit read
            // gives numBitsLeft = -3. The top 3 bits of the new word finish ret, and 29 bits
            // remain.
            m_word = tmp << -1 - numBitsLeft << 1;
            m_numBits = 32 + numBitsLeft;
            return ret | ( tmp >> m_numBits );
        }

        m_word = m_word << (int)numBits;
        m_numBits = numBitsLeft;

        return ret;
    }

    public int ReadInt( uint numBits )
    {
        int k = 32 - (int)numBits;
        uint val = ReadUInt( numBits );

        // Sign-extends the field by moving it to the top of the int and shifting it back
        // arithmetically, so the 4 bits 1110 become -2.
        return ( ( (int)val << k ) >> k );
    }

    public uint ReadUInt()
    {
        uint ret = m_word;

        uint tmp = m_buf[m_pos++];
        m_word = tmp << 31 - m_numBits << 1;

        // A full 32-bit read uses up the pending bits plus as many from the next word, so
        // m_numBits is unchanged.
        return ret | ( tmp >> m_numBits );
    }

    public int ReadInt()
    {
        return (int)ReadUInt();
    }

    public ushort ReadUShort()
    {
        return (ushort)ReadUInt( 16 );
    }

    public short ReadShort()
    {
        return (short)ReadInt( 16 );
    }

    public byte ReadByte()
    {
        return (byte)ReadUInt( 8 );
    }

    public sbyte ReadSByte()
    {
        return (sbyte)ReadInt( 8 );
    }

    public float ReadFloat()
    {
        return FloatUtils.BitsToFloat( ReadUInt() );
    }

    public bool ReadBool()
    {
        return ReadUInt( 1 ) != 0;
    }
}
