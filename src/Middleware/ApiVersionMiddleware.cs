/*
 * Resolves one API version per request and publishes it for later stages. Strategies from the
 * container are tried in order until one returns a version; any strategy that throws is logged and
 * skipped. Without a result, the request falls back to the default version or ends with 400. The
 * chosen version goes into the scoped ApiVersionContext and HttpContext.Items. Deprecation headers
 * are then added, and the version header is scheduled for the response before the next component
 * runs.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using ObreNo.ApiVersioning.Abstractions;
using ObreNo.ApiVersioning.Core;
using ObreNo.ApiVersioning.Deprecation;
using ObreNo.Core;

namespace ObreNo.ApiVersioning.Middleware;

/// <summary>
/// API 版本中间件 - 从请求中解析 API 版本并设置到上下文
/// </summary>
public class ApiVersionMiddleware
{
    private readonly RequestDelegate _next;
    private readonly ILogger<ApiVersionMiddleware> _logger;

    public ApiVersionMiddleware(
        RequestDelegate next,
        ILogger<ApiVersionMiddleware> logger)
    {
        _next = next ?? throw new ArgumentNullException(nameof(next));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task InvokeAsync(
        HttpContext context,
        ApiVersionContext versionContext,
        ApiVersionOptions options,
        ApiVersionDeprecationPolicy deprecationPolicy,
        IEnumerable<IApiVersionStrategy> strategies)
    {
        Ensure.NotNull(context, nameof(context));

        // 1. 按策略链解析版本号
        ApiVersion? resolvedVersion = null;
        string? strategySource = null;

        foreach (var strategy in strategies)
        {
            try
            {
                var version = await strategy.ResolveAsync(context);
                if (version is not null)
                {
                    resolvedVersion = version;
                    strategySource = strategy.Name;
                    break;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "版本解析策略执行失败: {Strategy}", strategy.Name);
            }
        }

        // 2. 如果没有指定版本且启用了默认版本
        if (resolvedVersion is null)
        {
            if (options.AssumeDefaultVersionWhenUnspecified)
            {
                resolvedVersion = options.DefaultVersion;
                strategySource = "Default";
                _logger.LogDebug("使用默认 API 版本: {Version}", resolvedVersion);
            }
            else
            {
                _logger.LogWarning("请求未指定 API 版本且未启用默认版本");
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync(
                    "{\"code\":400,\"message\":\"请求必须指定 API 版本，支持的策略：URL路径(/api/v1/)、请求头(X-API-Version)、查询字符串(?api-version=)\"}");
                // The pipeline stops here: _next is not called, so no endpoint or later middleware
                // sees the request.
                return;
            }
        }

        // 3. 设置 API 版本到上下文
        versionContext.SetVersion(resolvedVersion.Value, strategySource!);
        // Stored under the same string key that ApiVersionEndpointFilter reads, so renaming the
        // key breaks the filter's range check.
        context.Items["ApiVersion"] = resolvedVersion.Value;
        context.Items["ApiVersionSource"] = strategySource;

        // 4. 检查版本弃用
        if (deprecationPolicy.IsDeprecated(resolvedVersion.Value, out var sunsetDate))
        {
            context.Response.Headers.Append("API-Deprecated-Version", resolvedVersion.Value.ToString());
            // A deprecated version with a null sunset date gets only the API-Deprecated-Version
            // header.
            if (sunsetDate.HasValue)
            {
                context.Response.Headers.Append("Sunset", sunsetDate.Value.ToUniversalTime().ToString("R"));
            }
            _logger.LogWarning("请求使用了已弃用的 API 版本: {Version}, Sunset={Sunset}",
                resolvedVersion, sunsetDate);
        }

        // 5. 在响应头报告 API 版本
        if (options.ReportApiVersionInResponse)
        {
            // Deferred to OnStarting because headers cannot change once the response has begun.
            // The callback runs just before the first bytes are sent, after the rest of the
            // pipeline has had its chance to set headers.
            context.Response.OnStarting(() =>
            {
                context.Response.Headers.Append(
                    options.ApiVersionHeaderName,
                    resolvedVersion.Value.ToString());
                return Task.CompletedTask;
            });
        }

        // 6. 继续处理请求
        await _next(context);
    }
}
