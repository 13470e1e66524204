/*
 * Exposes the two login steps over HTTP and passes the results straight through as action results.
 * Both endpoints allow anonymous access, even though the base controller is token-protected.
 */
using Jalvavik.Api.Auth.Identity.Abstract;
using Jalvavik.Api.Auth.Identity.Dto;
using Jalvavik.Api.Core.Controllers;
using Jalvavik.Api.Core.Response;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Jalvavik.Api.Auth.Identity.Email2FA;

[ProducesResponseType(404, Type = typeof(IApiResponseMessage))]
[ProducesResponseType(401, Type = typeof(IApiResponseMessage))]
[ProducesResponseType(403, Type = typeof(IApiResponseMessage))]
[ProducesResponseType(400)]
public class ApiAuthController
    : BaseTokenProtectedController<IAuthContextMetaData>
{
    private readonly IApi2FAService _api2FAService;
    public ApiAuthController(IApi2FAService api2FAService) 
    {
        _api2FAService = api2FAService;
    }

    [HttpPost("account/{project}/oauth/2fa")]
    [ProducesResponseType(200, Type = typeof(IApiResponseMessage))]
    [AllowAnonymous]
    public async Task<IActionResult> Auth2FALogin(string project, Auth2FARequest request)
    {
        // The request body supplies the email, and the device name that the later token refresh
        // uses.
        var response = await _api2FAService.InitLoginAsync(project, request);
        return response.AsActionResult();
    }

    [HttpGet("account/{project}/oauth/2fa/verify")]
    [ProducesResponseType(200, Type = typeof(IApiResponse<ApiAuthResponse>))]
    [AllowAnonymous]
    public async Task<IActionResult> Auth2FAVerify(string project, [FromQuery(Name = "email")] string email, [FromQuery(Name = "code")] string code)
    {
        // Email and code come from the query string and must match the pair cached by the POST
        // step.
        var response = await _api2FAService.VerifyAndSetAccountAsync(project, email, code);
        return response.AsActionResult();
    }
}
