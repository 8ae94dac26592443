/*
 * Requests a database access token from an IAM endpoint over HTTP. A JSON body with a fixed scope
 * and optional tenancy, compartment and database identifiers is posted with Basic authentication
 * built from the caller's credential bytes. The top-level "token" field of a successful JSON reply
 * is returned. The caller's credential array is zeroed before the request is sent.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace OracleInternal.Core5
{
    public class BearerToken
    {
        public static void GetBearerToken(string m_ociTenancy, string m_ociCompartment, string m_ociDatabase, string m_ociIamUrl, byte[] userPasswordBytes, out string token)
        {
            // Stays empty when the status is not a success or the reply has no "token" property.
            token = string.Empty;

            // Each optional identifier is appended only when non-empty, and the brace is closed
            // afterwards; with only tenancy "a" the body is {"scope": "urn:oracle:db::id::*",
            // "tenantId": "a"}.
            string jsonReqBody = "{\"scope\": \"urn:oracle:db::id::*\"";
            if(!string.IsNullOrEmpty(m_ociTenancy))
            {
                jsonReqBody = jsonReqBody + ", \"tenantId\": \"" + m_ociTenancy + "\"";
            }
            if(!string.IsNullOrEmpty(m_ociCompartment))
            {
                jsonReqBody = jsonReqBody + ", \"compartmentId\": \"" + m_ociCompartment + "\"";
            }
            if(!string.IsNullOrEmpty(m_ociDatabase))
            {
                jsonReqBody = jsonReqBody + ", \"databaseId\": \"" + m_ociDatabase + "\"";
            }
            jsonReqBody = jsonReqBody + "}";

            var data = new StringContent(jsonReqBody, Encoding.UTF8, "application/json");
            using HttpClient client = new HttpClient();
            // Basic authentication header using username and password
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(userPasswordBytes));
            // Clear the password
            for (int i = 0; i < userPasswordBytes.Length; ++i)
            {
                // Clearing happens after the Base64 header value was built, so the header still
                // holds the credentials while the caller's array is left all zeros.
                userPasswordBytes[i] = 0x00;
            }
            userPasswordBytes = null;
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            HttpResponseMessage response = client.PostAsync(m_ociIamUrl, data).Result;
            if (response.IsSuccessStatusCode)
            {
                    string json = response.Content.ReadAsStringAsync().Result;
                    using (JsonDocument doc = JsonDocument.Parse(json))
                    {
                        // The response is expected to have a top level "token" attribute
                        JsonElement root = doc.RootElement;
                        if (root.TryGetProperty("token", out JsonElement tokenElement))
                        {
                            token = tokenElement.GetString();
                        }
                    }
            }
        }
    }
}
