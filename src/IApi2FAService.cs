/*
 * Contract for the two calls: init sends and caches a code, verify redeems it for account tokens.
 */
using Jalvavik.Api.Auth.Identity.Dto;
using Jalvavik.Api.Core.Response;

namespace Jalvavik.Api.Auth.Identity.Email2FA;
public interface IApi2FAService
{
    Task<IApiResponseMessage> InitLoginAsync(string project, Auth2FARequest request);
    Task<IApiResponse<ApiAuthResponse>> VerifyAndSetAccountAsync(string project, string email, string code);
}
