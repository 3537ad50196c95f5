/*
 * Encrypts and decrypts with SM2 public-key cryptography over the shared SM2 curve instance, using
 * BouncyCastle types for keys, points and hex coding. Keys and ciphertext travel as uppercase hex
 * strings. Ciphertext is laid out as C1, C2, C3: a 65-byte curve point, ciphertext of the same
 * length as the plaintext, and a 32-byte digest. The public instance methods read key and data
 * from an Sm2Crypto object and pass decoded bytes to private static routines. Those routines drive
 * the Cipher object in the order init, transform, final. GetKey creates a fresh key pair in the
 * same hex format.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Utilities;
using System;
using System.Text;
using static Org.BouncyCastle.Utilities.Encoders.Hex;

namespace MileRen.Common
{
    /// <summary>
    /// Str is read differently by the two directions: decryption hex-decodes it, while encryption
    /// takes its raw text bytes. When Str is null or empty, Data is used instead.
    /// </summary>
    public class Sm2Crypto
    {
        /// <summary>
        /// 字符串(16进制)
        /// </summary>
        public string Str { get; set; }
        /// <summary>
        /// 字节数组
        /// </summary>
        public byte[] Data { get; set; }
        /// <summary>
        /// 公钥
        /// </summary>
        public string PublicKey { get; set; }
        /// <summary>
        /// 私钥
        /// </summary>
        public string PrivateKey { get; set; }

        /// <summary>
        /// 获取公钥、密钥
        /// </summary>
        /// <param name="privateKey"></param>
        /// <param name="publicKey"></param>
        public static void GetKey(out string privateKey, out string publicKey)
        {
            SM2 sm2 = SM2.Instance;
            // The generator comes from the shared SM2 instance, so keys belong to the same curve
            // used by Encrypt and Decrypt.
            AsymmetricCipherKeyPair key = sm2.EccKeyPairGenerator.GenerateKeyPair();
            ECPrivateKeyParameters ecpriv = (ECPrivateKeyParameters)key.Private;
            ECPublicKeyParameters ecpub = (ECPublicKeyParameters)key.Public;
            // The public key is the encoded point Q and the private key is the scalar D. Both are
            // hex-encoded and upper-cased.
            publicKey = Encoding.Default.GetString(Encode(ecpub.Q.GetEncoded())).ToUpper();
            privateKey = Encoding.Default.GetString(Encode(ecpriv.D.ToByteArray())).ToUpper();
        }


        #region 解密

        /// <summary>
        /// SM2解密
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public object Decrypt(Sm2Crypto entity)
        {
            byte[] data = !string.IsNullOrEmpty(entity.Str) ? Decode(entity.Str) : entity.Data;
            // The plaintext bytes are turned into text with Encoding.Default, so they must match
            // the encoding Encrypt used on the way in.
            return Encoding.Default.GetString(Decrypt(Decode(entity.PrivateKey), data));
        }

        /// <summary>
        /// SM2解密
        /// </summary>
        /// <param name="privateKey">私钥(16进制)</param>
        /// <param name="encryptedData">数据</param>
        /// <returns></returns>
        private static byte[] Decrypt(byte[] privateKey, byte[] encryptedData)
        {
            if (privateKey == null || privateKey.Length == 0)
            {
                return null;
            }

            if (encryptedData == null || encryptedData.Length == 0)
            {
                return null;
            }

            // The ciphertext is turned back into hex text so the three parts can be cut out by
            // character offset, two hex characters per byte.
            string data = Encoding.Default.GetString(Encode(encryptedData));
            byte[] c1 = Decode(Encoding.Default.GetBytes(data.Substring(0, 130)));
            // 97 is 65 bytes of C1 plus 32 bytes of C3. For a 100-byte ciphertext, C2 is 3 bytes:
            // C1 is hex characters 0–129, C2 is 130–135 and C3 is 136–199.
            int cipherlen = encryptedData.Length - 97;
            byte[] c2 = Decode(Encoding.Default.GetBytes(data.Substring(130, 2 * cipherlen)));
            byte[] c3 = Decode(Encoding.Default.GetBytes(data.Substring(130 + 2 * cipherlen, 64)));

            SM2 sm2 = SM2.Instance;
            // The private key bytes are read as a positive big integer, the sign argument 1
            // keeping a leading high bit from making it negative.
            BigInteger userD = new BigInteger(1, privateKey);

            ECPoint c1P = sm2.EccCurve.DecodePoint(c1);
            Cipher cipher = new Cipher();
            cipher.InitDec(userD, c1P);
            // C2 is passed to cipher.Decrypt and then returned below as the plaintext.
            cipher.Decrypt(c2);
            byte[] c3Computed = new byte[32];
            cipher.Dofinal(c3Computed);
            // The digest computed during decryption must match the stored C3. A mismatch throws
            // rather than returning bytes. The comparison takes constant time.
            if (!Arrays.ConstantTimeAreEqual(c3, c3Computed))
            {
                throw new InvalidCipherTextException("invalid cipher text");
            }

            return c2;
        }
        #endregion

        #region 加密

        /// <summary>
        /// SM2加密
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public string Encrypt(Sm2Crypto entity)
        {
            // A non-empty Str is encrypted as text bytes, otherwise Data. The public key must be
            // hex.
            byte[] data = !string.IsNullOrEmpty(entity.Str) ? Encoding.Default.GetBytes(entity.Str) : entity.Data;
            return Encrypt(Decode(entity.PublicKey), data);
        }

        /// <summary>
        /// SM2加密
        /// </summary>
        /// <returns></returns>
        public string Encrypt()
        {
            // Same as the entity overload, but reads this instance's own properties.
            byte[] data = !string.IsNullOrEmpty(Str) ? Encoding.Default.GetBytes(Str) : Data;
            return Encrypt(Decode(PublicKey), data);
        }

        /// <summary>
        /// SM2加密
        /// </summary>
        /// <param name="publicKey">公钥</param>
        /// <param name="data">数据</param>
        /// <returns></returns>
        private static string Encrypt(byte[] publicKey, byte[] data)
        {
            if (publicKey == null || publicKey.Length == 0)
            {
                return null;
            }

            if (data == null || data.Length == 0)
            {
                return null;
            }

            // The cipher is given a copy, which is then encoded as C2. The caller's array is left
            // as it was.
            byte[] source = new byte[data.Length];
            Array.Copy(data, 0, source, 0, data.Length);

            Cipher cipher = new Cipher();
            SM2 sm2 = SM2.Instance;
            ECPoint userKey = sm2.EccCurve.DecodePoint(publicKey);
            // InitEnc picks the ephemeral point C1 that must be stored with the ciphertext for
            // decryption.
            ECPoint c1 = cipher.InitEnc(sm2, userKey);
            cipher.Encrypt(source);
            byte[] c3 = new byte[32];
            cipher.Dofinal(c3);

            string sc1 = Encoding.Default.GetString(Encode(c1.GetEncoded()));
            string sc2 = Encoding.Default.GetString(Encode(source));
            string sc3 = Encoding.Default.GetString(Encode(c3));
            // Output is C1, C2 and C3 as uppercase hex, the order that Decrypt slices apart.
            return (sc1 + sc2 + sc3).ToUpper();
        }
        #endregion
    }
}
