/*
 * Converts byte arrays to and from text in a 32-character alphabet, each character carrying 5
 * bits, packed least significant bit first. IsValidBase32 checks characters against the same
 * alphabet.
 */
using System;
using System.Text;

public static class Base32
{
    private const string BASE32_VALID_CHARS = "QAZ2WSX3EDC4RFV5TGB6YHN7UJM8K9LP";

    /// <summary>
    /// j marks the bit just past the current 5-bit group in bytes[i], and above 8 the group
    /// straddles two bytes. Four bytes yield 7 characters, the last holding only the top 2 bits of
    /// the final byte; stripEnd drops that partial character, leaving 6.
    /// </summary>
    public static string GetStringFromBase32(byte[] bytes, bool stripEnd)
    {
        var result = new StringBuilder((int)Math.Ceiling(bytes.Length * 8d / 5d)); //this is how many chars we need;

        byte b;
        for(int i = 0, j = 5; i < bytes.Length;)
        {
            if(j > 8)
            {
                b = (byte)(bytes[i++] >> (j - 5));
                if(i != bytes.Length)
                    b = (byte)(((byte)(bytes[i] << (16 - j)) >> 3) | b);
                else if(stripEnd) break; //flush whats left
                j -= 3;
            }
            else if(j == 8)
            {
                b = (byte)(bytes[i++] >> 3);
                j -= 3;
            }
            else
            {
                b = (byte)((byte)(bytes[i] << (8 - j)) >> 3);
                j += 5;
            }
            result.Append(BASE32_VALID_CHARS[b]);
        }
        return result.ToString();
    }

    public static bool IsValidBase32(string str)
    {
        foreach(char c in str)
        {
            if(BASE32_VALID_CHARS.IndexOf(c) == -1) return false;
        }
        return true;
    }

    /// <summary>
    /// b holds pending bits and j counts them; each pass emits the low 8 bits, then tops b up 5
    /// bits per character, so 6 characters fill 4 bytes.
    /// </summary>
    public static byte[] GetBytesFromBase32(string str)
    {
        int size = (int)Math.Ceiling(str.Length * 5d / 8d); //this is how many bytes we need
        var result = new byte[size];
        if(str.Length < 3)
        {
            result[0] = (byte)(BASE32_VALID_CHARS.IndexOf(str[0]) | (BASE32_VALID_CHARS.IndexOf(str[1]) << 5));
            return result;
        }
        int b = BASE32_VALID_CHARS.IndexOf(str[0]) | (BASE32_VALID_CHARS.IndexOf(str[1]) << 5);
        int n, j = 10;
        n = 2;
        for(int i = 0; i < result.Length; i++)
        {
            result[i] = (byte)b;
            b >>= 8;
            j -= 8;
            for(; j < 8 && n < str.Length; j += 5)
            {
                b |= BASE32_VALID_CHARS.IndexOf(str[n++]) << j;
            }
        }
        return result;
    }
}
