/*
 * xUnit tests for Sm2Crypto and Utils. The SM2 tests use a fresh hex key pair each time. They
 * round-trip text, check that a changed byte is rejected, cross-check with BouncyCastle's
 * SM2Engine in both directions, and check that an empty key or empty data gives null. The Utils
 * tests pin timestamp conversion at UTC+8, repeatable date formatting and the arg0 wrapper.
 */
using System;
using MileRen.Common;
using Org.BouncyCastle.Crypto;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using Xunit;
using BigInteger = Org.BouncyCastle.Math.BigInteger;

public class Sm2CryptoTests
{
    private static readonly ECDomainParameters Domain = SM2.Instance.DomainParameters;

    [Fact]
    public void EncryptThenDecryptGivesTheTextBack()
    {
        Sm2Crypto.GetKey(out string privateKey, out string publicKey);
        var crypto = new Sm2Crypto();
        string cipher = crypto.Encrypt(new Sm2Crypto { PublicKey = publicKey, Str = "医保 SM2 test" });
        // The hex length is twice the message bytes (counted in Encoding.Default) plus 97: a
        // 65-byte uncompressed C1 (04, x, y) and a 32-byte SM3 C3. For example, 10 bytes of text
        // give 214 hex characters.
        Assert.Equal(2 * (Encoding("医保 SM2 test") + 97), cipher.Length);
        Assert.Equal("医保 SM2 test", crypto.Decrypt(new Sm2Crypto { PrivateKey = privateKey, Str = cipher }));
        // Hex position 130 is byte 65, the first byte after C1. Flipping it changes C2 or C3, so
        // the C3 check fails either way.
        string altered = cipher.Substring(0, 130) + (cipher[130] == '0' ? '1' : '0') + cipher.Substring(131);
        Assert.Throws<InvalidCipherTextException>(() => crypto.Decrypt(new Sm2Crypto { PrivateKey = privateKey, Str = altered }));
    }

    [Fact]
    public void InteroperatesWithBouncyCastleBothWays()
    {
        Sm2Crypto.GetKey(out string privateKey, out string publicKey);
        var pub = new ECPublicKeyParameters(SM2.Instance.EccCurve.DecodePoint(Hex.Decode(publicKey)), Domain);
        var priv = new ECPrivateKeyParameters(new BigInteger(1, Hex.Decode(privateKey)), Domain);
        // These 51 bytes are longer than one 32-byte KDF block, so the keystream counter must
        // advance to 2.
        byte[] plain = System.Text.Encoding.UTF8.GetBytes("0123456789abcdef0123456789abcdef-over-one-kdf-block");

        string ours = new Sm2Crypto { PublicKey = publicKey, Data = plain }.Encrypt();
        var engine = new SM2Engine();
        engine.Init(false, priv);
        byte[] ourCipher = Hex.Decode(ours);
        // A default SM2Engine reads C1‖C2‖C3, so this passing shows Sm2Crypto writes that order.
        Assert.Equal(plain, engine.ProcessBlock(ourCipher, 0, ourCipher.Length));

        engine.Init(true, new ParametersWithRandom(pub, new SecureRandom()));
        byte[] theirs = engine.ProcessBlock(plain, 0, plain.Length);
        Assert.Equal("0123456789abcdef0123456789abcdef-over-one-kdf-block",
            new Sm2Crypto().Decrypt(new Sm2Crypto { PrivateKey = privateKey, Data = theirs }));
    }

    [Fact]
    public void EmptyKeyOrDataGivesNull()
    {
        Sm2Crypto.GetKey(out _, out string publicKey);
        Assert.Null(new Sm2Crypto { PublicKey = "", Str = "x" }.Encrypt());
        Assert.Null(new Sm2Crypto { PublicKey = publicKey, Data = new byte[0] }.Encrypt());
    }

    private static int Encoding(string text) => System.Text.Encoding.Default.GetByteCount(text);
}

public class UtilsTests
{
    [Fact]
    public void TimeStampsCountFromTheEpochAtUtcPlus8()
    {
        // 08:00 at UTC+8 is 00:00 UTC on 2 January, one day (86400 s) after the epoch. GetDateTime
        // takes milliseconds.
        Assert.Equal(86400, Utils.GetTimeStamp(new DateTime(1970, 1, 2, 8, 0, 0)));
        Assert.Equal(new DateTime(1970, 1, 2, 8, 0, 0), Utils.GetDateTime(86400000));
    }

    [Fact]
    public void ConvertTimestampFormatsMillisecondsOnceAndLeavesStringsAlone()
    {
        var json = new JObject { ["begndate"] = 86400000L };
        Utils.convertTimestamp(json, "begndate");
        Assert.Equal("1970-01-02", (string)json["begndate"]);
        Utils.convertTimestamp(json, "begndate");
        Assert.Equal("1970-01-02", (string)json["begndate"]);
    }

    [Fact]
    public void WrapperNestsUnderArg0AndRemoveWrapperUndoesIt()
    {
        var body = new JObject { ["infno"] = "1101" };
        JObject wrapped = Utils.Wrapper(body);
        Assert.Equal("1101", (string)wrapped["arg0"]["infno"]);
        Assert.Same(body, Utils.removeWrapper(wrapped));
        Assert.Same(body, Utils.removeWrapper(body));
    }
}
