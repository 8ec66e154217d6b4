/*
 * Packs bit fields into 32-bit words, filling each word from its most significant bit down, and
 * emits them as big-endian bytes that BitInputStream reads back in the same order. m_word builds
 * the partly filled word, with m_numUnusedBits free bits at its bottom. When it fills, it is
 * appended to m_buf, which doubles in size once m_numWords reaches m_capacity. ToByteArray
 * zero-pads the last word before converting.
 */
using System;

public class BitOutputStream
{
    private int m_capacity;

    private int m_numWords;

    private int m_numUnusedBits;

    private uint m_word;

    uint[] m_buf;

    public BitOutputStream( int capacity )
    {
        m_capacity = capacity / 4;
        m_buf = new uint[m_capacity];
        m_numWords = 0;
        m_numUnusedBits = 32;
    }

    public void Reset()
    {
        m_numWords = 0;
        m_numUnusedBits = 32;
    }

    /// <summary>
    /// Value bits above numBits would be ORed into neighbouring fields, so only the low numBits of
    /// val may be set; the signed overloads mask for this reason.
    /// </summary>
    public void Write( uint val, uint numBits )
    {
        int overflow = (int)numBits - m_numUnusedBits;
        if( overflow >= 0 )
        {
            if( m_capacity == m_numWords )
            {
                m_capacity <<= 1;
                uint[] a = new uint[m_capacity];
                m_buf.CopyTo( a, 0 );
                m_buf = a;
            }
            m_buf[m_numWords++] = m_word | ( val >> overflow );
            m_numUnusedBits = 32 - overflow;
            // Keeps the low overflow bits of val, left-aligned, in the new word. The split shift
            // leaves m_word zero when overflow is 0 instead of wrapping to a shift of 0. Example:
            // with 3 free bits, a 5-bit write stores the top 3 bits and carries the other 2.
            m_word = ( val << m_numUnusedBits - 1 ) << 1;
        }
        else
        {
            m_numUnusedBits = -overflow;
            // The field lands just above the bits that are still free. For example, with 20 unused
            // bits a 4-bit write fills bits 16 to 19.
            m_word |= val << ( m_numUnusedBits & 31 );
        }
    }

    public void Write( int val, uint numBits )
    {
        Write( (uint)val & ( ( 1u << (int)numBits ) - 1 ), numBits );
    }

    public void Write( uint val )
    {
        if( m_capacity == m_numWords )
        {
            m_capacity <<= 1;
            uint[] a = new uint[m_capacity];
            m_buf.CopyTo( a, 0 );
            m_buf = a;
        }
        // A 32-bit write spans the current word's free bits and the start of the next word, so
        // m_numUnusedBits stays the same.
        int numUsedBits = 32 - m_numUnusedBits;
        m_buf[m_numWords++] = m_word | ( val >> numUsedBits );
        m_word = ( val << m_numUnusedBits - 1 ) << 1;
    }

    public void Write( int val )
    {
        Write( (uint)val );
    }

    public void Write( ushort val )
    {
        Write( (uint)val, 16 );
    }

    public void Write( short val )
    {
        // Masking removes the sign extension a negative short gets when widened, which would
        // otherwise set the upper 16 bits.
        Write( (uint)( val & 0xFFFF ), 16 );
    }

    public void Write( byte val )
    {
        Write( (uint)val, 8 );
    }

    public void Write( sbyte val )
    {
        Write( (uint)( val & 0xFF ), 8 );
    }

    public void Write( float val )
    {
        Write( FloatUtils.FloatToBits( val ) );
    }

    public void Write( bool val )
    {
        Write( val ? 1u : 0u, 1 );
    }

    public byte[] ToByteArray()
    {
        // write word padding (since we can only write whole words)
        if( m_numUnusedBits < 32 )
        {
            // The zero padding completes the current word and flushes it, which also leaves m_word
            // empty.
            Write( 0, (uint)m_numUnusedBits );
        }

        byte[] buf = new byte[m_numWords * 4];

        int i = 0, j = 0;
        while( i != m_numWords )
        {
            uint word = m_buf[i];

            // Bytes go out most significant first, in the order the BitInputStream constructor
            // puts them back together.
            buf[j] = (byte)( word >> 24 );
            buf[j + 1] = (byte)( ( word >> 16 ) & 0xFF );
            buf[j + 2] = (byte)( ( word >> 8 ) & 0xFF );
            buf[j + 3] = (byte)( word & 0xFF );

            ++i;
            j += 4;
        }

        return buf;
    }
}
