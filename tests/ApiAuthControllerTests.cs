/*
 * Drives the email two-factor login controller, resolved from a service collection with in-memory
 * account and token services and a configurator that records each code instead of sending it.
 * Login requests a code for project "demo", and Verify submits the last recorded code unless given
 * another. The tests cover a one-time sign-in that creates the account, codes voided by a newer
 * request or a wrong attempt, repeat sign-ins reaching the same account, and a failed send.
 */
using Jalvavik.Api.Auth.Identity.Abstract;
using Jalvavik.Api.Auth.Identity.Dto;
using Jalvavik.Api.Auth.Identity.Services;
using Jalvavik.Api.Auth.Tokens;
using Jalvavik.Api.Core.Response;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Jalvavik.Api.Auth.Identity.Email2FA.Tests;

public class RecordingConfigurator : BaseApiAuthConfigurator<BaseApiPermissions>, ISupport2FAConfigurator
{
    /// <summary>
    /// Static, so it holds the code of the most recent send across all instances; Verify uses it
    /// when no code is passed.
    /// </summary>
    public static string Code = "";
    public static bool Sends = true;

    public Task<bool> Send2FACodeAsync(string email, string code)
    {
        Code = code;
        return Task.FromResult(Sends);
    }
}

public class ApiAuthControllerTests
{
    /// <summary>
    /// xUnit makes a new test class instance for each test, so each test gets its own provider and
    /// empty in-memory stores.
    /// </summary>
    private readonly ApiAuthController _controller = new ServiceCollection()
        .AddSingleton<IApiAccountService, InMemoryApiAccountService>()
        .AddSingleton<IApiTokenService, InMemoryApiTokenService>()
        .AddApiEmail2FAAuth<RecordingConfigurator, BaseApiPermissions>()
        .BuildServiceProvider()
        .GetRequiredService<ApiAuthController>();

    private async Task<ObjectResult> Login(string email)
    => (ObjectResult)await _controller.Auth2FALogin("demo", new Auth2FARequest { Email = email, Device = "laptop" });

    private async Task<ObjectResult> Verify(string email, string? code = null)
    => (ObjectResult)await _controller.Auth2FAVerify("demo", email, code ?? RecordingConfigurator.Code);

    private static ApiAccount Account(ObjectResult result) => ((IApiResponse<ApiAuthResponse>)result.Value!).Response!.Account;

    private static string? Message(ObjectResult result) => ((IApiResponseMessage)result.Value!).Message;

    [Fact]
    public async Task SentCodeSignsInOnceAndCreatesTheAccount()
    {
        Assert.Equal(200, (await Login("ann@example.com")).StatusCode);
        Assert.Matches("^[0-9]{8}$", RecordingConfigurator.Code);
        var result = await Verify("ann@example.com");
        Assert.Equal(200, result.StatusCode);
        Assert.Equal("ann@example.com", Account(result).Email);

        // Reusing a code that has already succeeded is refused.
        result = await Verify("ann@example.com");
        Assert.Equal(401, result.StatusCode);
        Assert.Equal("The login code is wrong or has expired.", Message(result));
    }

    [Fact]
    public async Task NewRequestReplacesTheEarlierCodeAndAWrongCodeVoidsIt()
    {
        await Login("bob@example.com");
        var first = RecordingConfigurator.Code;
        await Login("bob@example.com");
        Assert.Equal(401, (await Verify("bob@example.com", first)).StatusCode);
        Assert.Equal(401, (await Verify("bob@example.com")).StatusCode);
    }

    [Fact]
    public async Task SecondSignInGetsTheSameAccount()
    {
        await Login("cat@example.com");
        var first = Account(await Verify("cat@example.com"));
        await Login("cat@example.com");
        // Records compare by value, so this holds only if the second sign-in returns the same id
        // and fields.
        Assert.Equal(first, Account(await Verify("cat@example.com")));
    }

    [Fact]
    public async Task FailedSendAnswers400()
    {
        RecordingConfigurator.Sends = false;
        var result = await Login("eve@example.com");
        // Restored right after the call so that later tests send normally.
        RecordingConfigurator.Sends = true;
        Assert.Equal(400, result.StatusCode);
        Assert.Equal("The login code could not be sent by email.", Message(result));
    }
}
