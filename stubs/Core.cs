// Stand-in for the Jalvavik core and localization packages, not served by any registry.
using System.Collections.Concurrent;
using Jalvavik.Api.Core.Enums;
using Jalvavik.Api.Core.Response.Factory;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Jalvavik.Api.Core.Enums
{
    /// <summary>
    /// Makes ResponseErrorCode values double as HTTP statuses: AsActionResult wraps a response in
    /// an ObjectResult whose status is the code's number. The factory builds records holding either
    /// a message or a payload. The memory cache hides entries past their expiry on read without
    /// removing them. Translate maps two keys to English text and returns any other key unchanged.
    /// </summary>
    public enum ResponseErrorCode { NoError = 200, Fail = 400, AuthorizationFailed = 401, AccountInactive = 403, AccountNotFound = 404 }
}

namespace Jalvavik.Api.Core.Response
{
    public interface IApiResponseMessage
    {
        ResponseErrorCode ErrorCode { get; }
        string? Message { get; }
    }

    public interface IApiResponse<T> : IApiResponseMessage
    {
        T? Response { get; }
        bool IsApiSuccess => ErrorCode == ResponseErrorCode.NoError;
    }

    public static class ApiResponseExtension
    {
        public static IApiResponse<T> AsResponse<T>(this IApiResponseMessage response)
        => ApiResponseFactory.Create<T>(response.ErrorCode, response.Message);

        public static IActionResult AsActionResult(this IApiResponseMessage response)
        => new ObjectResult(response) { StatusCode = (int)response.ErrorCode };
    }
}

namespace Jalvavik.Api.Core.Response.Factory
{
    public record ApiResponse<T>(ResponseErrorCode ErrorCode, string? Message, T? Response) : IApiResponse<T>;

    public static class ApiResponseFactory
    {
        public static IApiResponseMessage Create(ResponseErrorCode code, string? message = null)
        => Create<object>(code, message);

        public static IApiResponse<T> Create<T>(ResponseErrorCode code, string? message = null)
        => new ApiResponse<T>(code, message, default);

        public static IApiResponse<T> Create<T>(ResponseErrorCode code, T response)
        => new ApiResponse<T>(code, null, response);
    }
}

namespace Jalvavik.Api.Core.Cache
{
    public record ApiCacheEntry<TValue>(TValue Content, DateTime ExpiresAt);

    public interface IApiMemoryCache<TKey, TValue>
    {
        void AddOrRemove(TKey key, TValue? value);
        bool TryGetValue(TKey key, out ApiCacheEntry<TValue> entry);
        void Remove(Func<TValue, bool> predicate);
    }

    public class ApiMemoryCache<TKey, TValue> : IApiMemoryCache<TKey, TValue> where TKey : notnull
    {
        private readonly ConcurrentDictionary<TKey, ApiCacheEntry<TValue>> _entries = new();
        public int DataExpirationSeconds { get; set; }

        public void AddOrRemove(TKey key, TValue? value)
        {
            if (value is null) _entries.TryRemove(key, out _);
            else _entries[key] = new(value, DateTime.UtcNow.AddSeconds(DataExpirationSeconds));
        }

        public bool TryGetValue(TKey key, out ApiCacheEntry<TValue> entry)
        => _entries.TryGetValue(key, out entry!) && entry.ExpiresAt > DateTime.UtcNow;

        public void Remove(Func<TValue, bool> predicate)
        {
            foreach (var pair in _entries.Where(x => predicate(x.Value.Content))) _entries.TryRemove(pair);
        }
    }

    public static class ApiMemoryCacheExtension
    {
        public static IServiceCollection AddApiMemoryCacheSupport<TKey, TValue>(this IServiceCollection services, Action<ApiMemoryCache<TKey, TValue>> configure) where TKey : notnull
        {
            var cache = new ApiMemoryCache<TKey, TValue>();
            configure(cache);
            return services.AddSingleton<IApiMemoryCache<TKey, TValue>>(cache);
        }
    }
}

namespace Jalvavik.Api.Core.Controllers
{
    [ApiController, Authorize]
    public abstract class BaseTokenProtectedController<TMetaData> : ControllerBase { }
}

namespace Jalvavik.Api.Core.Dependency
{
    public static class ControllerExtension
    {
        public static IServiceCollection RegisterController<T>(this IServiceCollection services) where T : ControllerBase
        => services.AddTransient<T>().AddControllers().AddApplicationPart(typeof(T).Assembly).Services;
    }
}

namespace Jalvavik.Localization
{
    public static class TranslatorExtension
    {
        public static string Translate(string key) => key switch
        {
            "GeneralAuth.FailedToSendOtpEmail" => "The login code could not be sent by email.",
            "GeneralAuth.VerificationFailed" => "The login code is wrong or has expired.",
            _ => key
        };
    }
}
