/// <summary>
/// Computes a CRC-32 checksum over a whole byte array using the Ionic library.
/// </summary>
public static class CRC32
{
    public static int Compute(byte[] data)
    {
        Ionic.Crc.CRC32 crc = new Ionic.Crc.CRC32();
        crc.SlurpBlock(data, 0, data.Length);
        return crc.Crc32Result;
    }
}
