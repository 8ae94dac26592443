using System;
using System.Buffers.Text;
using System.Text;
using OracleInternal.Core5;
using Xunit;

namespace Security.Tests
{
    public class JsonParserTests
    {
        const string Dots = "Token doesn't have required number of dots";

        static string Part(string json)
        {
            return Base64Url.EncodeToString(Encoding.UTF8.GetBytes(json));
        }

        static char[] Token(long exp)
        {
            return (Part("{\"alg\":\"RS256\"}") + "." + Part("{\"sub\":\"alice\",\"exp\":" + exp + ",\"jwk\":\"key\"}") + ".sig").ToCharArray();
        }

        [Fact]
        public void ValidTokenGivesSubExpAndJwk()
        {
            long exp = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds();
            JsonParser.ParseDBToken(Token(exp), out string sub, out DateTimeOffset expiry, out string jwk, out int errorCode, out _);
            Assert.Equal((0, "alice", exp, "key"), (errorCode, sub, expiry.ToUnixTimeSeconds(), jwk));
        }

        [Fact]
        public void ExpiredTokenKeepsSubAndLeavesJwkEmpty()
        {
            JsonParser.ParseDBToken(Token(DateTimeOffset.UtcNow.AddHours(-1).ToUnixTimeSeconds()), out string sub, out _, out string jwk, out int errorCode, out _);
            Assert.Equal((25708, "alice", ""), (errorCode, sub, jwk));
        }

        public static TheoryData<string, string> InvalidTokens => new TheoryData<string, string>
        {
            { new string('a', 8193), "Token size is more than 16KB" },
            { "abcdef.ghij", Dots },
            { "abc", Dots },
            { "", Dots },
            { "abc.!!!!.sig", null },
            { "abc." + Part("{\"sub\":\"alice\"}") + ".sig", null },
        };

        [Theory]
        [MemberData(nameof(InvalidTokens))]
        public void InvalidTokenGives25707(string token, string message)
        {
            JsonParser.ParseDBToken(token.ToCharArray(), out _, out _, out _, out int errorCode, out string traceMessage);
            Assert.Equal(25707, errorCode);
            Assert.Equal(message ?? traceMessage, traceMessage);
        }
    }
}
