// The library's one short example: gets a token from the identity service, parses it, and signs
// a date header with the private key of a PEM file.
using System;
using System.IO;
using System.Text;
using OracleInternal.Core5;

namespace Example
{
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("Usage: Example URL USER PASSWORD KEY.pem");
                return 1;
            }
            BearerToken.GetBearerToken(null, null, null, args[0], Encoding.UTF8.GetBytes(args[1] + ":" + args[2]), out string token);
            if (string.IsNullOrEmpty(token))
            {
                Console.WriteLine("No token came from " + args[0]);
                return 1;
            }
            JsonParser.ParseDBToken(token.ToCharArray(), out string user, out DateTimeOffset expiry, out _, out int errorCode, out string traceMessage);
            if (errorCode != 0)
            {
                Console.WriteLine("Error " + errorCode + ": " + traceMessage);
                return 1;
            }
            Console.WriteLine("User: " + user);
            Console.WriteLine("Expires: " + expiry.ToString("u"));
            Signer.SignHeader(File.ReadAllText(args[3]).ToCharArray(), Encoding.UTF8.GetBytes("date: " + DateTimeOffset.UtcNow.ToString("r")), out byte[] signature);
            Console.WriteLine("Signature: " + Convert.ToBase64String(signature));
            return 0;
        }
    }
}
