/*
 * Sets the Authorization default header on an HttpClient, so every later request from that client
 * sends it until it is replaced.
 */
using System.Net.Http;
using System.Net.Http.Headers;

namespace ObbeNia
{
    internal static class HttpClientExtensions
    {
        public static void SetBasicAuthentication(this HttpClient client, string userName, string password)
        {
            // Each setter overwrites whatever authorization the client held before.
            client.DefaultRequestHeaders.Authorization = new BasicAuthenticationHeaderValue(userName, password);
        }

        public static void SetToken(this HttpClient client, string scheme, string token)
        {
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(scheme, token);
        }

        public static void SetBearerToken(this HttpClient client, string token)
        {
            // Bearer tokens go through SetToken with the fixed scheme "Bearer".
            client.SetToken("Bearer", token);
        }
    }
}
