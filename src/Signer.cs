/*
 * Produces an RSA signature over a header with SHA-256, using a private key supplied as PEM text.
 */
using System;
using System.Security.Cryptography;

namespace OracleInternal.Core5
{
    public class Signer
    {
        public static void SignHeader(char[] privateKey, byte[] header, out byte[] signature)
        {
            signature = null;
            using RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider();
            using SHA256CryptoServiceProvider sha256Alg = new SHA256CryptoServiceProvider();
            // The key characters are parsed in place, and any parse failure throws out of this
            // method.
            rsaKey.ImportFromPem(new Span<char>(privateKey));
            if (rsaKey != null)
            {
                signature = rsaKey.SignData(header, sha256Alg);
            }
        }        
    }
}
