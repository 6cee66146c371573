/*
 * Decodes a byte array in place with a keyed XOR stream and returns that same array. The key needs
 * at least three bytes. A generator seeded from the key and the data length yields two stream
 * bytes per step.
 */
namespace Devart.ReviewAssistant
{
  static class XorStreamDecoder
  {
    public static byte[] DecodeBytes(byte[] key, byte[] source)
    {
      byte filterKey = key[1];
      int dataLength = source.Length;
      byte filler = (byte)(dataLength + 11 ^ filterKey + 7);
      uint randomState = ((uint)key[0] | ((uint)key[2]) << 8) + (((uint)filler) << 3);
      ushort random = 0;
      for (int i = 0; i < dataLength; i++)
      {
        if ((i & 1) == 0)
        {
          randomState = unchecked(randomState * 214013 + 2531011);
          random = (ushort)(randomState >> 16);
        }

        byte xorPhrase = (byte)random;
        random >>= 8;

        byte decryptedByte = source[i];
        source[i] = (byte)(decryptedByte ^ filterKey ^ (filler + 3) ^ xorPhrase);
        // Each output also depends on the previous encoded byte, which is kept before being
        // overwritten.
        filler = decryptedByte;
      }

      return source;
    }
  }
}
