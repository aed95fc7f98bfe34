/*
 * Gets access tokens from an identity server through the IdentityModel client extensions, keeps
 * the latest one in memory and stores each refresh token through the credential provider. GetToken
 * first tries the saved refresh token and falls back to a client-credentials or password grant,
 * depending on the provider's grant type. An async lock makes concurrent callers wait for a single
 * fetch and then share its token. GetUserInfo gets a token this way and then queries the userinfo
 * endpoint.
 */
using ObbeNia.Contract;
using IdentityModel.Client;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;

namespace ObbeNia
{
    internal class TokenManager
    {
        private readonly AsyncLock _tokenLock = new AsyncLock();
        private readonly ICredentialProvider _credentialProvider;
        private readonly HttpClient _httpClient;
        private readonly string _tokenEndpoint;
        private string _userInfoEndpoint;

        public TokenManager(ICredentialProvider credentialProvider, string idServer, HttpClient httpClient)
        {
            _credentialProvider = credentialProvider;
            _httpClient = httpClient;
            string baseAddress;
            // Normalizes the trailing slash, so an idServer of "abc" and one of "abc/" both give
            // "abc/connect/token".
            if (idServer.EndsWith("/"))
            {
                baseAddress = idServer;
            }
            else
            {
                baseAddress = idServer + "/";
            }
            _tokenEndpoint = baseAddress + "connect/token";
            _userInfoEndpoint = baseAddress + "connect/userinfo";
        }

        private string AccessToken { get; set; }


        /// <summary>
        /// get access token
        /// </summary>
        /// <param name="currentToken"> token</param>
        /// <returns>access token</returns>
        public async Task<string> GetToken(string currentToken = null)
        {
            // A null currentToken means any cached token is acceptable, so a cached one is
            // returned without taking the lock.
            if (currentToken == null)
            {
                var cachedToken = AccessToken;
                if (cachedToken != null)
                {
                    return cachedToken;
                }
            }

            using (await _tokenLock.LockAsync())
            {
                var token = AccessToken;
                // Double check under the lock: a cached token that differs from the one the caller
                // passed means another caller already replaced it, so that token is reused; a
                // match means the caller's token is stale and a new one is fetched.
                if (token != null && token != currentToken)
                {
                    return token;
                }

                var refreshToken = _credentialProvider.GetRefreshToken();
                // An empty refresh token, such as the one ClearSavedToken writes, skips the
                // refresh and goes straight to a full grant.
                if (!string.IsNullOrEmpty(refreshToken))
                {
                    try
                    {
                        return await ConnectionByRefreshToken(refreshToken);
                    }
                    catch (Exception)
                    {
                        return await Authentication();
                    }

                }

                return await Authentication();
            }
        }

        public void ClearSavedToken()
        {
            // The synchronous lock makes this wait for a GetToken call that holds the lock; the
            // cached AccessToken is left as is.
            using (_tokenLock.Lock())
            {
                try
                {
                    _credentialProvider.SetRefreshToken("");
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException($"write null token error.{ex}");
                }
            }
        }

        private Task<string> Authentication()
        {
            // Only ClientCredentials and Password are handled; any other grant type throws
            // NotSupportedException.
            if (_credentialProvider.GrantType == GrantType.ClientCredentials)
            {
                return ConnectionByClientCredential();
            }
            else if (_credentialProvider.GrantType == GrantType.Password)
            {
                return ConnectionByUserNameAndPassword();
            }

            throw new NotSupportedException($"{_credentialProvider.GrantType} grant type not support.");
        }

        private async Task<string> ConnectionByUserNameAndPassword()
        {
            var clientCredential = _credentialProvider.GetClientCredential();
            var userCredential = _credentialProvider.GetUserCredential();
            // The scope includes the standard offline_access scope, which asks the server for a
            // refresh token as well.
            var tokenResponse = await _httpClient.RequestPasswordTokenAsync(new PasswordTokenRequest
            {
                Address = _tokenEndpoint,
                UserName = userCredential.UserName,
                Password = userCredential.Password,
                ClientId = clientCredential.ClientId,
                ClientSecret = clientCredential.ClientSecret,
                Scope =
                    "openid email fbox offline_access",
            });

            if (tokenResponse.IsError)
            {
                if ((int)tokenResponse.HttpStatusCode == 429)
                {
                    throw new HttpRequestException($"Request rate exceeded server limit.");
                }
                var httpStatusCode = (int)tokenResponse.HttpStatusCode;
                // Client errors other than 404 become LoginFailedException: a 401 gives
                // LoginFailedException, while a 404 or 500 gives HttpRequestException.
                if (httpStatusCode >= 400 && httpStatusCode < 500 && httpStatusCode != (int)HttpStatusCode.NotFound)
                {
                    throw new LoginFailedException(
                        $"login failed,please check login parameters. htttpstatuscode:{tokenResponse.HttpStatusCode} , error:{tokenResponse.Error}, exception:{tokenResponse.Exception}");
                }
                throw new HttpRequestException($"Error fetching token.{tokenResponse.HttpErrorReason}",
                    tokenResponse.Exception);
            }

            // The refresh token is saved first, so the next GetToken that needs a new token can
            // use it before resorting to the credentials.
            _credentialProvider.SetRefreshToken(tokenResponse.RefreshToken);
            AccessToken = tokenResponse.AccessToken;
            return tokenResponse.AccessToken;
        }

        private async Task<string> ConnectionByClientCredential()
        {
            var clientCredential = _credentialProvider.GetClientCredential();
            var tokenResponse = await _httpClient.RequestClientCredentialsTokenAsync(new ClientCredentialsTokenRequest()
            {
                Address = _tokenEndpoint,
                ClientId = clientCredential.ClientId,
                ClientSecret = clientCredential.ClientSecret,
                Scope = "fbox"
            });

            // Errors are classified by the same rules as in the password grant.
            if (tokenResponse.IsError)
            {
                if ((int)tokenResponse.HttpStatusCode == 429)
                {
                    throw new HttpRequestException($"Request rate exceeded server limit.");
                }
                var httpStatusCode = (int)tokenResponse.HttpStatusCode;
                if (httpStatusCode >= 400 && httpStatusCode < 500 && httpStatusCode != (int)HttpStatusCode.NotFound)
                {
                    throw new LoginFailedException(
                        $"login failed,please check login parameters. htttpstatuscode:{tokenResponse.HttpStatusCode} , error:{tokenResponse.Error}, exception:{tokenResponse.Exception}");
                }


                throw new HttpRequestException($"Error fetching token.{tokenResponse.HttpErrorReason}",
                    tokenResponse.Exception);
            }

            // The scope here lacks offline_access, so whatever RefreshToken holds, possibly null,
            // is stored.
            _credentialProvider.SetRefreshToken(tokenResponse.RefreshToken);
            AccessToken = tokenResponse.AccessToken;
            return tokenResponse.AccessToken;
        }

        private async Task<string> ConnectionByRefreshToken(string refreshToken)
        {
            var clientCredential = _credentialProvider.GetClientCredential();
            var tokenResponse = await _httpClient.RequestRefreshTokenAsync(new RefreshTokenRequest()
            {
                Address = _tokenEndpoint,
                RefreshToken = refreshToken,
                ClientId = clientCredential.ClientId,
                ClientSecret = clientCredential.ClientSecret,
            });

            if (tokenResponse.IsError)
            {
                if ((int)tokenResponse.HttpStatusCode == 429)
                {
                    throw new HttpRequestException($"Request rate exceeded server limit.");
                }
                // Unlike the two grants, any non-429 error becomes a TokenException, which
                // GetToken catches to fall back to a full grant.
                throw new TokenException(tokenResponse.Error, tokenResponse.Exception);
            }

            _credentialProvider.SetRefreshToken(tokenResponse.RefreshToken);
            AccessToken = tokenResponse.AccessToken;
            return tokenResponse.AccessToken;
        }

        public async Task<IList<Claim>> GetUserInfo()
        {
            var userInfoRequest = new UserInfoRequest()
            {
                Address = _userInfoEndpoint,
            };
            // Passing the cached token as currentToken marks it as stale, so GetToken fetches a
            // new token unless another caller has already replaced it; with no cached token it
            // fetches one as well.
            userInfoRequest.Token = await GetToken(AccessToken);
            // A separate HttpClient is created for this request and disposed once the response has
            // been read.
            using (var http = new HttpClient())
            {
                var response = await http.GetUserInfoAsync(userInfoRequest);
                // The claims are copied into an array, which is returned as the IList.
                return response.Claims.ToArray();
            }
        }

    }
}
