/*
 * Runs a two-step email login. InitLoginAsync sends a one-time code and caches the original
 * request under a key built from the email and that code. VerifyAndSetAccountAsync rebuilds the
 * key from the caller's email and code and looks it up. On a hit it finds or creates the account
 * and issues tokens for the device stored at the first step. The cache is the only state shared
 * between the two calls, so a verify only succeeds after a successful init.
 */
using Jalvavik.Api.Auth.Identity.Abstract;
using Jalvavik.Api.Auth.Identity.Dto;
using Jalvavik.Api.Auth.Identity.Services;
using Jalvavik.Api.Auth.Tokens;
using Jalvavik.Api.Core.Cache;
using Jalvavik.Api.Core.Enums;
using Jalvavik.Api.Core.Response;
using Jalvavik.Api.Core.Response.Factory;
using Jalvavik.Localization;

namespace Jalvavik.Api.Auth.Identity.Email2FA;
internal class Api2FAService : IApi2FAService
{
    private readonly ISupport2FAConfigurator _configurator;
    private readonly IApiAccountService _apiAccountService;
    private readonly IApiTokenService _apiTokenService;
    private readonly IApiMemoryCache<string, Auth2FARequest> _apiMemoryCache;
    public Api2FAService(
        ISupport2FAConfigurator configurator,
        IApiMemoryCache<string, Auth2FARequest> apiMemoryCache,
        IApiAccountService apiAccountService,
        IApiTokenService apiTokenService
    ) {
        _configurator = configurator;
        _apiAccountService = apiAccountService;
        _apiTokenService = apiTokenService;
        _apiMemoryCache = apiMemoryCache;
    }
    private string GetEmailCodeKey(string email, string code)
    => email + "-" + code;
    public async Task<IApiResponseMessage> InitLoginAsync(string project, Auth2FARequest request)
    {
        string otpCode = TokensUtil.GenerateRandomPin(8);
        // The cache changes only after the send succeeds, so a failed send leaves any earlier
        // pending code for this email in place.
        if (await _configurator.Send2FACodeAsync(request.Email, otpCode))
        {
            // Entries for this email are cleared before the new one is stored, so only the latest
            // code can be redeemed.
            _apiMemoryCache.Remove(x => x.Email == request.Email);
            _apiMemoryCache.AddOrRemove(GetEmailCodeKey(request.Email, otpCode), request);
            return ApiResponseFactory.Create(ResponseErrorCode.NoError);
        }
        return ApiResponseFactory.Create(ResponseErrorCode.Fail, TranslatorExtension.Translate("GeneralAuth.FailedToSendOtpEmail"));
    }
    public async Task<IApiResponse<ApiAuthResponse>> VerifyAndSetAccountAsync(string project, string email, string code)
    {
        if (!_apiMemoryCache.TryGetValue(GetEmailCodeKey(email, code), out var result))
        {
            // Any miss discards every pending code for the email, so one wrong code forces a new
            // init.
            _apiMemoryCache.Remove(x => x.Email == email);
            return ApiResponseFactory.Create<ApiAuthResponse>(ResponseErrorCode.AuthorizationFailed, TranslatorExtension.Translate("GeneralAuth.VerificationFailed"));
        }
        var input = result.Content;
        // Clearing on success makes each code usable once.
        _apiMemoryCache.Remove(x => x.Email == input.Email);

        // The email is used as the lookup pseudo. When no account is found, a new Auth2fa account
        // is created with an empty link list.
        var accountResult = await _apiAccountService.GetAccountByPseudoAsync(project, input.Email);
        if (!accountResult.IsApiSuccess)
        {
            var request = new ApiAccountRequest { Email = input.Email };
            var createAccount = ApiCreateAccountWithLinkRequest.FromAccount(request, Array.Empty<string>());
            accountResult = await _apiAccountService.CreateAccountAsync(project,
            AuthApiAccountType.Auth2fa,
            AuthApiCredentialType.Auth2fa,
            createAccount);
            if (!accountResult.IsApiSuccess)
            {
                return accountResult.AsResponse<ApiAuthResponse>();
            }
        }
        else if(!accountResult.Response.IsActive)
        {
            return ApiResponseFactory.Create<ApiAuthResponse>(ResponseErrorCode.AccountInactive);
        }

        // The device comes from the cached init request, not from the verify call. The account
        // type is parsed from the stored account, and the credential type is always Auth2fa.
        var tokenResult = await _apiTokenService.RefreshTokenAsync(
            input.Device,
            accountResult.Response!.AccountId,
            AuthApiAccountType.FromString(accountResult.Response!.AccountType),
            AuthApiCredentialType.Auth2fa);
        if (!tokenResult.IsApiSuccess)
        {
            return tokenResult.AsResponse<ApiAuthResponse>();
        }

        var response = ApiAuthResponse.FromCompleteAccount(accountResult.Response!, tokenResult.Response!);
        return ApiResponseFactory.Create(ResponseErrorCode.NoError, response);
    }
}
