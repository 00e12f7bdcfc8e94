// Stand-in for the BlowFishCS library, which no package registry serves: the members that the
// program calls, Blowfish in CBC mode with zero padding, handed on to BouncyCastle's BlowfishEngine.
using System;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace BlowFishCS
{
    public class BlowFish
    {
        private const int BlockSize = 8;
        private readonly byte[] key;

        public BlowFish(byte[] key)
        {
            this.key = key;
        }

        /// <summary>
        /// Every call of Encrypt_CBC and Decrypt_CBC starts its chain from this vector.
        /// </summary>
        public byte[] IV { get; set; } = new byte[BlockSize];

        public byte[] Encrypt_CBC(byte[] plain)
        {
            var padded = new byte[(plain.Length + BlockSize - 1) / BlockSize * BlockSize];
            Array.Copy(plain, padded, plain.Length);
            return Run(true, padded);
        }

        /// <summary>
        /// The zero padding stays on the result; a cut-off last block is left out.
        /// </summary>
        public byte[] Decrypt_CBC(byte[] cipher)
        {
            var whole = new byte[cipher.Length / BlockSize * BlockSize];
            Array.Copy(cipher, whole, whole.Length);
            return Run(false, whole);
        }

        private byte[] Run(bool encrypt, byte[] input)
        {
            var cipher = new CbcBlockCipher(new BlowfishEngine());
            cipher.Init(encrypt, new ParametersWithIV(new KeyParameter(key), IV));
            var output = new byte[input.Length];
            for (var offset = 0; offset < input.Length; offset += BlockSize)
            {
                cipher.ProcessBlock(input, offset, output, offset);
            }
            return output;
        }
    }
}
