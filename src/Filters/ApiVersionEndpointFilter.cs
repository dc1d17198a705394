/*
 * Lets a call through only when the version the middleware stored in HttpContext.Items lies inside
 * an inclusive range. Otherwise it answers 400 with a problem result, and the endpoint is not
 * invoked.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ObreNo.ApiVersioning.Core;

namespace ObreNo.ApiVersioning.Filters;

/// <summary>
/// API 版本端点过滤器
/// </summary>
public class ApiVersionEndpointFilter : IEndpointFilter
{
    private readonly ApiVersion _minVersion;
    private readonly ApiVersion? _maxVersion;

    public ApiVersionEndpointFilter(ApiVersion minVersion, ApiVersion? maxVersion = null)
    {
        _minVersion = minVersion;
        _maxVersion = maxVersion;
    }

    public async ValueTask<object?> InvokeAsync(EndpointFilterInvocationContext context, EndpointFilterDelegate next)
    {
        var httpContext = context.HttpContext;

        // 从 HttpContext 获取已解析的版本
        if (!httpContext.Items.TryGetValue("ApiVersion", out var versionObj) || versionObj is not ApiVersion currentVersion)
        {
            // Reached when no ApiVersion value sits under the key, for example when
            // ApiVersionMiddleware is not placed ahead of the endpoint in the pipeline.
            return Results.Problem("无法获取 API 版本", statusCode: StatusCodes.Status400BadRequest);
        }

        // 检查版本范围
        if (currentVersion < _minVersion)
        {
            return Results.Problem($"此 API 最低支持版本 {_minVersion}，当前版本 {currentVersion}", statusCode: StatusCodes.Status400BadRequest);
        }

        // Both bounds are inclusive: with min 1 and max 2, versions 1 and 2 pass and 3 is
        // rejected. A null max leaves the top open.
        if (_maxVersion.HasValue && currentVersion > _maxVersion.Value)
        {
            return Results.Problem($"此 API 最高支持版本 {_maxVersion}，当前版本 {currentVersion}", statusCode: StatusCodes.Status400BadRequest);
        }

        return await next(context);
    }
}
