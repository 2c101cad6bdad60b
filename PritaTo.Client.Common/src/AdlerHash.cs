namespace PritaTo.Client.Common
{
    public static class AdlerHash
    {
        private const uint MOD_ADLER = 65521;

        /// <summary>
        /// Computes the Adler-32 checksum of length bytes of data starting at offset.
        /// </summary>
        public static uint Compute(byte[] data, int offset, int length)
        {
            uint a = 1;
            uint b = 0;
            for (int i = offset; i < offset + length; i++)
            {
                a = (a + data[i]) % MOD_ADLER;
                b = (b + a) % MOD_ADLER;
            }
            return (b << 16) | a;
        }
    }
}
