/*
 * Holds a user name and password pair, as produced by DefaultCredentialProvider.GetUserCredential.
 */
using ObbeNia.Contract;

namespace ObbeNia.Impl
{
    public class UserCredential : IUserCredential
    {
        /// <summary>
        /// UserName
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// Password
        /// </summary>
        public string Password { get; set; }
    }
}
