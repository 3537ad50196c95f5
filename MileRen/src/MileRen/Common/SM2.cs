/*
 * Singleton holding the sm2p256v1 curve from BouncyCastle's GM named curves: domain parameters,
 * curve, base point G, order n, one shared SecureRandom and a key-pair generator already
 * initialised on that curve. Cipher reads G, n and Random from it to pick its ephemeral key. The
 * private constructor leaves Instance as the only object.
 */
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Security;

namespace MileRen.Common
{
    /// <summary>
    /// SM2 曲线 sm2p256v1 的参数与密钥对生成
    /// </summary>
    public class SM2
    {
        public static SM2 Instance { get; } = new SM2();

        public readonly ECDomainParameters DomainParameters;
        public readonly ECCurve EccCurve;
        public readonly ECPoint EccPointG;
        public readonly BigInteger EccN;
        public readonly SecureRandom Random = new SecureRandom();
        public readonly ECKeyPairGenerator EccKeyPairGenerator = new ECKeyPairGenerator();

        private SM2()
        {
            X9ECParameters curve = GMNamedCurves.GetByName("sm2p256v1");
            DomainParameters = new ECDomainParameters(curve.Curve, curve.G, curve.N, curve.H);
            EccCurve = curve.Curve;
            EccPointG = curve.G;
            EccN = curve.N;
            EccKeyPairGenerator.Init(new ECKeyGenerationParameters(DomainParameters, Random));
        }
    }
}
