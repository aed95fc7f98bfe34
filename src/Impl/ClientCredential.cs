/*
 * Holds a client id and secret pair, as returned by DefaultCredentialProvider.GetClientCredential
 * through IClientCredential.
 */
using ObbeNia.Contract;

namespace ObbeNia.Impl
{
    public class ClientCredential : IClientCredential
    {
        /// <summary>
        /// clientId
        /// </summary>
        public string ClientId { get; set; }
        /// <summary>
        /// clientSecret
        /// </summary>
        public string ClientSecret { get; set; }
    }
}
