/*
 * Code-delivery hook; returning false makes init report a failure.
 */
namespace Jalvavik.Api.Auth.Identity.Email2FA;
public interface ISupport2FAConfigurator
{
    Task<bool> Send2FACodeAsync(string email, string code);
}
