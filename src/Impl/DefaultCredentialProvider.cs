/*
 * Collects client and user credentials and hands them out as new value objects for an
 * authorization flow. The chosen constructor fixes GrantType: the two-argument form selects
 * ClientCredentials, and every other form selects Password. Password and ClientSecret cannot be
 * read from outside, so they leave the object only through GetUserCredential and
 * GetClientCredential. Refresh-token storage is a virtual hook that keeps nothing in this class.
 */
using ObbeNia.Contract;
using System.IO;

namespace ObbeNia.Impl
{
    public class DefaultCredentialProvider : ICredentialProvider
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string Password { private get; set; }
        /// <summary>
        /// Client Id
        /// </summary>
        public string ClientId { get; set; }
        /// <summary>
        /// Client Secret
        /// </summary>
        public string ClientSecret { private get; set; }
        /// <summary>
        /// 缓存相对路径
        /// </summary>
        public string CacheDirectory { get; set; }
        /// <summary>
        /// 缓存文件名称
        /// </summary>
        public string CacheName { get; set; }
        /// <summary>
        /// 授权类型
        /// </summary>
        public GrantType GrantType { get; set; }

        /// <summary>
        /// Path.Combine with one argument returns it unchanged, so this is the relative path
        /// "token", resolved against the process's current directory when used.
        /// </summary>
        public string RefreshTokenStorePath { get; } = Path.Combine("token");

        public DefaultCredentialProvider()
        {
            // The parameterless form defaults to the Password grant. All credential strings stay
            // null until their setters are called.
            GrantType = GrantType.Password;
        }

        /// <summary>
        /// client 授权
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="clientSecret"></param>
        public DefaultCredentialProvider(string clientId, string clientSecret)
        {
            ClientId = clientId;
            ClientSecret = clientSecret;
            // No user name or password is set here, so GetUserCredential returns an object with
            // both fields null.
            GrantType = GrantType.ClientCredentials;
        }

        /// <summary>
        /// 默认密码授权
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="clientSecret"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        public DefaultCredentialProvider(string clientId, string clientSecret, string userName, string password)
        {
            UserName = userName;
            Password = password;
            ClientId = clientId;
            ClientSecret = clientSecret;
            GrantType = GrantType.Password;
        }

        /// <summary>
        /// 密码授权，指定缓存目录
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="clientSecret"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="cacheDirectory"></param>
        public DefaultCredentialProvider(string clientId, string clientSecret, string userName, string password, string cacheDirectory)
        {
            ClientId = clientId;
            ClientSecret = clientSecret;
            UserName = userName;
            Password = password;
            // CacheDirectory and CacheName are only stored; nothing in this class reads them.
            CacheDirectory = cacheDirectory;
            GrantType = GrantType.Password;
        }

        /// <summary>
        /// 缓存tokn授权
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="clientSecret"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="cacheName"></param>
        /// <param name="cacheDirectory"></param>
        public DefaultCredentialProvider(string clientId, string clientSecret, string userName, string password, string cacheDirectory, string cacheName)
        {
            UserName = userName;
            Password = password;
            ClientId = clientId;
            ClientSecret = clientSecret;
            CacheDirectory = cacheDirectory;
            CacheName = cacheName;
            GrantType = GrantType.Password;
        }

        /// <summary>
        /// Override SetRefreshToken and GetRefreshToken together: the base setter drops the token,
        /// so the base getter has nothing stored to return.
        /// </summary>
        public virtual void SetRefreshToken(string refreshtoken)
        {
        }

        public virtual string GetRefreshToken()
        {
            return "";
        }

        public IUserCredential GetUserCredential()
        {
            // Builds a new object on each call from the current property values, so later property
            // changes do not alter credentials already handed out.
            return new UserCredential
            {
                UserName = UserName,
                Password = Password
            };
        }

        public IClientCredential GetClientCredential()
        {
            // Same snapshot rule as GetUserCredential. This is the only way ClientSecret can be
            // read back out.
            return new ClientCredential
            {
                ClientId = ClientId,
                ClientSecret = ClientSecret
            };
        }
    }
}
