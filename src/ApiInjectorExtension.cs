/*
 * Registers the email login pieces: the code sender, the service, a memory cache of pending
 * requests and the controller.
 */
using Jalvavik.Api.Auth.Identity.Abstract;
using Jalvavik.Api.Auth.Identity.Dto;
using Jalvavik.Api.Core.Cache;
using Jalvavik.Api.Core.Controllers;
using Jalvavik.Api.Core.Dependency;
using Microsoft.Extensions.DependencyInjection;

namespace Jalvavik.Api.Auth.Identity.Email2FA;

public static class ApiInjectorExtension
{
    /// <summary>
    /// Configures 2FA Email Login service
    /// </summary>
    public static IServiceCollection AddApiEmail2FAAuth<TApiAuthConfigurator, TPermissions>(this IServiceCollection services)
     where TApiAuthConfigurator : BaseApiAuthConfigurator<TPermissions>, ISupport2FAConfigurator
    where TPermissions : BaseApiPermissions
    {
        // The constraints require the configurator to be both an auth configurator and a code
        // sender.
        services.AddTransient<ISupport2FAConfigurator, TApiAuthConfigurator>();
        services.AddTransient<IApi2FAService, Api2FAService>();
        services.AddApiMemoryCacheSupport<string, Auth2FARequest>(o =>
        {
            // 10 minutes
            o.DataExpirationSeconds = 60 * 10;
        });
        services.RegisterController<ApiAuthController>();

        return services;
    }
}
