// Stand-in for the identity service's token endpoint that BearerToken.GetBearerToken calls; the
// sign-in service itself is not rebuilt. It knows one user and password, and answers an unsigned
// token whose claims are the request's JSON body with "sub" and "exp" added.
using System;
using System.Buffers.Text;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace IamStub
{
    public class Program
    {
        // Usage: IamStub URL-PREFIX USER PASSWORD
        public static void Main(string[] args)
        {
            Start(args[0], args[1], args[2]);
            Console.WriteLine("Token endpoint stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string prefix, string user, string password)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            string basic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Answer(listener.GetContext(), basic, user);
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static void Answer(HttpListenerContext context, string basic, string user)
        {
            HttpListenerResponse response = context.Response;
            JsonObject claims = null;
            try
            {
                claims = JsonNode.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()) as JsonObject;
            }
            catch (JsonException)
            {
            }
            if (context.Request.Headers["Authorization"] != basic)
            {
                response.StatusCode = 401;
            }
            else if (claims == null)
            {
                response.StatusCode = 400;
            }
            else
            {
                claims["sub"] = user;
                claims["exp"] = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds();
                string token = Part("{\"alg\":\"none\"}") + "." + Part(claims.ToJsonString()) + ".";
                response.ContentType = "application/json";
                response.OutputStream.Write(Encoding.UTF8.GetBytes(new JsonObject { ["token"] = token }.ToJsonString()));
            }
            response.Close();
        }

        static string Part(string json)
        {
            return Base64Url.EncodeToString(Encoding.UTF8.GetBytes(json));
        }
    }
}
