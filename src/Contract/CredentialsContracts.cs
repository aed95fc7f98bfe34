/*
 * Abstractions a client uses to obtain credentials. A provider reports its GrantType, hands out
 * either client or user credentials, and stores and returns the refresh token between calls.
 */
namespace ObbeNia.Contract
{
    public interface IClientCredential
    {
        string ClientId { get; }
        string ClientSecret { get; }
    }

    public interface ICredentialProvider
    {
        GrantType GrantType { get; }
        string GetRefreshToken();
        void SetRefreshToken(string refreshToken);
        IClientCredential GetClientCredential();
        IUserCredential GetUserCredential();
    }

    public interface IUserCredential
    {
        string UserName { get; }
        string Password { get; }
    }
}
