using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using ObreNo.ApiVersioning.Core;
using ObreNo.ApiVersioning.Filters;

namespace ObreNo.ApiVersioning.Extensions;

/// <summary>
/// 端点版本约束扩展方法
/// </summary>
public static class EndpointConventionBuilderExtensions
{
    /// <summary>
    /// 要求指定 API 版本范围
    /// </summary>
    public static TBuilder RequireApiVersion<TBuilder>(
        this TBuilder builder,
        ApiVersion minVersion,
        ApiVersion? maxVersion = null) where TBuilder : IEndpointConventionBuilder
    {
        // Each call adds another filter, so repeated ranges must all be satisfied.
        builder.AddEndpointFilter(new ApiVersionEndpointFilter(minVersion, maxVersion));
        return builder;
    }

    /// <summary>
    /// 标记为已弃用端点
    /// </summary>
    public static TBuilder Deprecated<TBuilder>(
        this TBuilder builder,
        DateTime? sunsetDate = null) where TBuilder : IEndpointConventionBuilder
    {
        // Marks the endpoint and not a version, and runs regardless of the version resolved.
        builder.AddEndpointFilter(async (context, next) =>
        {
            var httpContext = context.HttpContext;
            httpContext.Response.Headers.Append("API-Deprecated-Endpoint", "true");
            if (sunsetDate.HasValue)
            {
                // "R" gives RFC 1123 format, which labels the time GMT, so the DateTime is converted
                // to UTC first (an unspecified kind counts as local time).
                httpContext.Response.Headers.Append("Sunset", sunsetDate.Value.ToUniversalTime().ToString("R"));
            }
            return await next(context);
        });
        return builder;
    }
}
