using System;
using System.Text;
using System.Text.Json;

namespace OracleInternal.Core5
{
    /// <summary>
    /// Parse DB access token.
    /// </summary>
    public class JsonParser
    {
        internal static int MAX_ACCESSTOKEN_LENGTH = 16384;

        internal static int ORA_INVALID_TOKEN = 25707;
        internal static int ORA_EXPIRED_TOKEN = 25708;
        internal static int ORA_INVALID_PRIVATEKEY = 25711;

        internal static bool IsExpired(
            DateTimeOffset dbExpTimeInUTC)
        {           
            try
            {
                // Only allowed for now: token expiration is UTC
                //
                // DateTimeOffset:
                //   For token expiration we need to compare two instances
                //   of DateTimeOffset. In a DateTimeOffset instance creation
                //   the constructor takes DateTime and the offset from UTC.
                //   Hence two dateTimeOffsetInstances are created and compared
                //   to check if the token is expired or not.
                DateTimeOffset utcTimeNow = DateTimeOffset.Now.ToUniversalTime();
                // Equal times count as expired; only a strictly later expiry is valid.
                if (dbExpTimeInUTC > utcTimeNow)
                {
                    // Not expired
                    return false;
                }
            }
            catch (Exception)
            {
                return true;
            }
            // Expired
            return true;
        }

        public static void ParseDBToken(
            char[] dbToken,
            out string subUserInDBToken,
            out DateTimeOffset dbTokenExpTimeInUtc,
            out string jwkValueInDBToken,
            out int errorCode,
            out string traceMessage)
        {
            subUserInDBToken = string.Empty;
            dbTokenExpTimeInUtc = DateTimeOffset.UtcNow;
            jwkValueInDBToken = string.Empty;
            errorCode = 0;
            traceMessage = string.Empty;

            // Indexes of delimiter in DB token.
            int b = -1;
            int c = -1;

            byte[] utf8Content = null;
            char[] claimContent = null;
            char[] dbTokenInCharArray = null;

            try
            {
                // Make sure that access_token conforms to defined limit
                if (dbToken.Length * 2 > MAX_ACCESSTOKEN_LENGTH)
                {
                    traceMessage = "Token size is more than 16KB";
                    errorCode = ORA_INVALID_TOKEN;
                    return;
                }

                // Find the START index of the second component of DB token.
                for (int i = 0; i < dbToken.Length; i++)
                {
                    if (char.Equals('.', dbToken[i]))
                    {
                        b = i;
                        break;
                    }
                }

                // Find the END index of the second component of DB token.
                for (int j = b + 1; j < dbToken.Length; j++)
                {
                    if (char.Equals('.', dbToken[j]))
                    {
                        c = j;
                        break;
                    }
                }

                if (-1 == b || -1 == c || b >= c)
                {
                    traceMessage = "Token doesn't have required number of dots";
                    errorCode = ORA_INVALID_TOKEN;
                    return;
                }

                // Decode the second component of DB token.
                // The decoding algorithms are from https://tools.ietf.org/html/rfc7515#appendix-C
                int claimLength = c - b - 1;
                int rem = claimLength % 4;
                if (rem > 0)
                {
                    // Base64 needs a multiple of 4 chars, so 3 chars get 1 '=' and 6 chars get 2;
                    // a remainder of 0 adds nothing.
                    rem = 4 - rem;
                }
                dbTokenInCharArray = new char[claimLength + rem];
                for (int l = 0; l < claimLength; l++)
                {
                    char ch = dbToken[(b + 1) + l];
                    // Map the base64url alphabet back to standard base64 so Convert can decode it.
                    if (ch == '-')
                        dbTokenInCharArray[l] = '+';
                    else if (ch == '_')
                        dbTokenInCharArray[l] = '/';
                    else dbTokenInCharArray[l] = ch;
                }
                for (int k = 0; k < rem; k++)
                {
                    dbTokenInCharArray[claimLength + k] = '=';
                }
                // An invalid length (remainder 1) or bad character throws here and is reported as
                // an invalid token.
                utf8Content = Convert.FromBase64CharArray(dbTokenInCharArray, 0, dbTokenInCharArray.Length);
                claimContent = Encoding.UTF8.GetChars(utf8Content);

                // Get the sub and exp value from the second component of DB token
                using (JsonDocument doc = JsonDocument.Parse(claimContent))
                {
                    JsonElement root = doc.RootElement;
                    // GetProperty throws when "sub" or "exp" is missing, and GetInt64 throws when
                    // "exp" is not an integer; both end in ORA_INVALID_TOKEN.
                    JsonElement subElement = root.GetProperty("sub");
                    subUserInDBToken = subElement.GetString();
                    
                    JsonElement expElement = root.GetProperty("exp");

                    // The "exp" claim holds the expiration time in seconds
                    // since the Unix epoch (UTC).
                    dbTokenExpTimeInUtc = DateTimeOffset.FromUnixTimeSeconds(expElement.GetInt64());
                    // On expiry the out values keep the parsed user and time, but jwk stays empty
                    // because this returns before reading it.
                    if (IsExpired(dbTokenExpTimeInUtc))
                    {
                        errorCode = ORA_EXPIRED_TOKEN;
                        return;
                    }

                    // Get the "jwk" value from the second component of DB token if it exists
                    if (root.TryGetProperty("jwk", out JsonElement jwkElement))
                    {
                        jwkValueInDBToken = jwkElement.GetString();
                    }
                }
            }
            catch (Exception e)
            {
                traceMessage = e.ToString();
                errorCode = ORA_INVALID_TOKEN;
                return;
            }
            finally
            {
                // Clear the sensitive data
                if (utf8Content != null)
                {
                    Array.Clear(utf8Content, 0, utf8Content.Length);
                }
                if (claimContent != null)
                {
                    Array.Clear(claimContent, 0, claimContent.Length);
                }
                if (dbTokenInCharArray != null)
                {
                    Array.Clear(dbTokenInCharArray, 0, dbTokenInCharArray.Length);
                }
            }
        }
    }
}
