using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using OracleInternal.Core5;
using Xunit;

namespace Security.Tests
{
    public class BearerTokenTests : IDisposable
    {
        readonly string url;
        readonly HttpListener stub;

        public BearerTokenTests()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            stub = IamStub.Program.Start(url, "alice", "secret");
        }

        public void Dispose()
        {
            stub.Close();
        }

        [Fact]
        public void RightPasswordGivesTokenOfUserAndZeroesPassword()
        {
            byte[] userPassword = Encoding.UTF8.GetBytes("alice:secret");
            BearerToken.GetBearerToken("tenancy", null, "database", url, userPassword, out string token);
            JsonParser.ParseDBToken(token.ToCharArray(), out string sub, out _, out _, out int errorCode, out _);
            Assert.Equal((0, "alice"), (errorCode, sub));
            Assert.All(userPassword, b => Assert.Equal(0, b));
        }

        [Fact]
        public void WrongPasswordGivesEmptyToken()
        {
            BearerToken.GetBearerToken(null, null, null, url, Encoding.UTF8.GetBytes("alice:wrong"), out string token);
            Assert.Empty(token);
        }
    }
}
