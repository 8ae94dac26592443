using System;
using System.Security.Cryptography;
using System.Text;
using OracleInternal.Core5;
using Xunit;

namespace Security.Tests
{
    public class SignerTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SignatureVerifiesWithPublicKey(bool pkcs8)
        {
            using RSA rsa = RSA.Create(2048);
            string pem = pkcs8 ? rsa.ExportPkcs8PrivateKeyPem() : rsa.ExportRSAPrivateKeyPem();
            byte[] header = Encoding.UTF8.GetBytes("date: Sun, 13 Dec 2026 10:00:00 GMT");
            Signer.SignHeader(pem.ToCharArray(), header, out byte[] signature);
            Assert.True(rsa.VerifyData(header, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        [Fact]
        public void MalformedPemThrows()
        {
            char[] pem = "-----BEGIN RSA PRIVATE KEY-----\nnot a key\n-----END RSA PRIVATE KEY-----".ToCharArray();
            Assert.Throws<ArgumentException>(() => Signer.SignHeader(pem, new byte[1], out _));
        }
    }
}
