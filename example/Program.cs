/*
 * Starts a web app with in-memory account and token services and email two-factor login, in which
 * the configurator prints each code to the console and reports the send as successful, then maps
 * the controllers.
 */
using Jalvavik.Api.Auth.Identity.Abstract;
using Jalvavik.Api.Auth.Identity.Email2FA;
using Jalvavik.Api.Auth.Identity.Services;
using Jalvavik.Api.Auth.Tokens;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSingleton<IApiAccountService, InMemoryApiAccountService>();
builder.Services.AddSingleton<IApiTokenService, InMemoryApiTokenService>();
builder.Services.AddApiEmail2FAAuth<ConsoleConfigurator, BaseApiPermissions>();

var app = builder.Build();
app.MapControllers();
app.Run();

class ConsoleConfigurator : BaseApiAuthConfigurator<BaseApiPermissions>, ISupport2FAConfigurator
{
    public Task<bool> Send2FACodeAsync(string email, string code)
    {
        Console.WriteLine($"2FA code for {email}: {code}");
        return Task.FromResult(true);
    }
}
