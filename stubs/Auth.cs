// Stand-in for the Jalvavik auth packages, not served by any registry, with in-memory services.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Jalvavik.Api.Auth.Identity.Abstract;
using Jalvavik.Api.Auth.Identity.Dto;
using Jalvavik.Api.Auth.Tokens;
using Jalvavik.Api.Core.Enums;
using Jalvavik.Api.Core.Response;
using Jalvavik.Api.Core.Response.Factory;

namespace Jalvavik.Api.Auth.Tokens
{
    /// <summary>
    /// Declares token, account and DTO types along with in-memory services. Accounts sit in a
    /// concurrent dictionary keyed by project and email, and creating one for a pair that already
    /// exists returns the stored account. Tokens are 32 random bytes written as hex and expire a
    /// day after issue, and PINs are random decimal digits.
    /// </summary>
    public static class TokensUtil
    {
        public static string GenerateRandomPin(int length) => RandomNumberGenerator.GetString("0123456789", length);
    }

    public interface IApiTokenService
    {
        Task<IApiResponse<ApiToken>> RefreshTokenAsync(string device, int accountId, AuthApiAccountType accountType, AuthApiCredentialType credentialType);
    }
}

namespace Jalvavik.Api.Auth.Identity.Abstract
{
    public interface IApiAccountService
    {
        Task<IApiResponse<ApiAccount>> GetAccountByPseudoAsync(string project, string pseudo);
        Task<IApiResponse<ApiAccount>> CreateAccountAsync(string project, AuthApiAccountType accountType, AuthApiCredentialType credentialType, ApiCreateAccountWithLinkRequest request);
    }

    public interface IAuthContextMetaData { }

    public class BaseApiPermissions { }

    public abstract class BaseApiAuthConfigurator<TPermissions> where TPermissions : BaseApiPermissions { }
}

namespace Jalvavik.Api.Auth.Identity.Dto
{
    public record AuthApiAccountType(string Value)
    {
        public static readonly AuthApiAccountType Auth2fa = new("auth2fa");
        public static AuthApiAccountType FromString(string value) => new(value);
    }

    public enum AuthApiCredentialType { Auth2fa }

    public record ApiAccountRequest(string Email = "");

    public record ApiCreateAccountWithLinkRequest(ApiAccountRequest Account, string[] Links)
    {
        public static ApiCreateAccountWithLinkRequest FromAccount(ApiAccountRequest account, string[] links) => new(account, links);
    }

    public record ApiAccount(int AccountId, string Email, string AccountType, bool IsActive);

    public record ApiToken(string Token, DateTime ExpiresAt);

    public record ApiAuthResponse(ApiAccount Account, ApiToken Token)
    {
        public static ApiAuthResponse FromCompleteAccount(ApiAccount account, ApiToken token) => new(account, token);
    }
}

namespace Jalvavik.Api.Auth.Identity.Services
{
    public class InMemoryApiAccountService : IApiAccountService
    {
        private readonly ConcurrentDictionary<(string, string), ApiAccount> _accounts = new();
        private int _lastId;

        public Task<IApiResponse<ApiAccount>> GetAccountByPseudoAsync(string project, string pseudo)
        => Task.FromResult(_accounts.TryGetValue((project, pseudo), out var account)
            ? ApiResponseFactory.Create(ResponseErrorCode.NoError, account)
            : ApiResponseFactory.Create<ApiAccount>(ResponseErrorCode.AccountNotFound));

        public Task<IApiResponse<ApiAccount>> CreateAccountAsync(string project, AuthApiAccountType accountType, AuthApiCredentialType credentialType, ApiCreateAccountWithLinkRequest request)
        => Task.FromResult(ApiResponseFactory.Create(ResponseErrorCode.NoError, _accounts.GetOrAdd((project, request.Account.Email),
            new ApiAccount(Interlocked.Increment(ref _lastId), request.Account.Email, accountType.Value, true))));
    }

    public class InMemoryApiTokenService : IApiTokenService
    {
        public Task<IApiResponse<ApiToken>> RefreshTokenAsync(string device, int accountId, AuthApiAccountType accountType, AuthApiCredentialType credentialType)
        => Task.FromResult(ApiResponseFactory.Create(ResponseErrorCode.NoError, new ApiToken(Convert.ToHexString(RandomNumberGenerator.GetBytes(32)), DateTime.UtcNow.AddDays(1))));
    }
}
