/*
 * Streams SM2 public-key encryption. InitEnc on the sending side or InitDec on the receiving side
 * derives the shared point. Encrypt or Decrypt then XORs buffers in place with the KDF keystream
 * while feeding the plaintext into the C3 hash, and Dofinal closes the hash with y2. One instance
 * serves one message, in the order Init, then any number of Encrypt or Decrypt chunks, then
 * Dofinal, because the keystream position and hash state carry over between chunks.
 */
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;

namespace MileRen.Common
{
    /// <summary>
    /// SM2 公钥加密 (GM/T 0003.4)：C1 = kG，(x2, y2) = k·PB，C2 = M xor KDF(x2‖y2)，C3 = SM3(x2‖M‖y2)。
    /// Encrypt/Decrypt 在原数组上进行，Dofinal 写出 C3。
    /// </summary>
    public class Cipher
    {
        private byte[] x2;
        private byte[] y2;
        private SM3Digest c3Digest;
        private readonly byte[] key = new byte[32];
        private int keyOffset;
        private uint counter;

        public ECPoint InitEnc(SM2 sm2, ECPoint userKey)
        {
            BigInteger k;
            do
            {
                // Draws k in [1, n-1]. A random number of n's bit length can be zero or reach n,
                // so those draws are repeated.
                k = new BigInteger(sm2.EccN.BitLength, sm2.Random);
            } while (k.SignValue == 0 || k.CompareTo(sm2.EccN) >= 0);
            ECPoint c1 = sm2.EccPointG.Multiply(k).Normalize();
            Start(userKey.Multiply(k));
            return c1;
        }

        public void InitDec(BigInteger userD, ECPoint c1)
        {
            Start(c1.Multiply(userD));
        }

        public void Encrypt(byte[] data)
        {
            // The hash must see plaintext, so encryption hashes before the XOR and decryption
            // hashes after it.
            c3Digest.BlockUpdate(data, 0, data.Length);
            Xor(data);
        }

        public void Decrypt(byte[] data)
        {
            Xor(data);
            c3Digest.BlockUpdate(data, 0, data.Length);
        }

        public void Dofinal(byte[] c3)
        {
            c3Digest.BlockUpdate(y2, 0, y2.Length);
            c3Digest.DoFinal(c3, 0);
        }

        private void Start(ECPoint p2)
        {
            p2 = p2.Normalize();
            x2 = p2.AffineXCoord.GetEncoded();
            y2 = p2.AffineYCoord.GetEncoded();
            c3Digest = new SM3Digest();
            c3Digest.BlockUpdate(x2, 0, x2.Length);
            counter = 1;
            // Marking the key buffer as used up makes the first Xor derive block ct=1.
            keyOffset = key.Length;
        }

        // KDF: 依次取 SM3(x2‖y2‖ct)，ct 为 32 位大端计数，从 1 起
        private void Xor(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                // A fresh 32-byte block is derived every 32 bytes. For example, 51 bytes use all
                // of ct=1 and 19 bytes of ct=2.
                if (keyOffset == key.Length)
                {
                    SM3Digest kdf = new SM3Digest();
                    kdf.BlockUpdate(x2, 0, x2.Length);
                    kdf.BlockUpdate(y2, 0, y2.Length);
                    kdf.Update((byte)(counter >> 24));
                    kdf.Update((byte)(counter >> 16));
                    kdf.Update((byte)(counter >> 8));
                    kdf.Update((byte)counter);
                    kdf.DoFinal(key, 0);
                    counter++;
                    keyOffset = 0;
                }
                data[i] ^= key[keyOffset++];
            }
        }
    }
}
