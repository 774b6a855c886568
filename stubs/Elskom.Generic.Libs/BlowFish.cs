// Stand-in for the BlowFish class of the package Elskom.Generic.Libs.BlowFish (not served here).
// Only the members MVLicenseInfo calls; the cipher work is done by BouncyCastle's BlowfishEngine.
using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace Elskom.Generic.Libs
{
    public sealed class BlowFish
    {
        private readonly byte[] key;

        public BlowFish(byte[] key)
        {
            this.key = key ?? throw new ArgumentNullException(nameof(key));
        }

        public byte[] Decrypt(byte[] data, CipherMode mode)
        {
            if (mode != CipherMode.ECB)
            {
                throw new NotSupportedException("Only ECB is supported.");
            }

            var engine = new BlowfishEngine();
            engine.Init(false, new KeyParameter(key));
            int blockSize = engine.GetBlockSize();
            var result = new byte[data.Length];
            for (int i = 0; i < data.Length; i += blockSize)
            {
                engine.ProcessBlock(data, i, result, i);
            }

            return result;
        }
    }
}
