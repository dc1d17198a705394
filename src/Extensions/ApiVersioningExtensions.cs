/*
 * Wires versioning into the host. The configure callback fills a fresh options object through the
 * builder. The options, a per-request ApiVersionContext, the deprecation policy and the version
 * provider are then registered, and UseObreNoApiVersioning inserts the middleware that consumes
 * them.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using ObreNo.ApiVersioning.Abstractions;
using ObreNo.ApiVersioning.Core;
using ObreNo.ApiVersioning.Deprecation;
using ObreNo.ApiVersioning.Middleware;
using ObreNo.Core;

namespace ObreNo.ApiVersioning.Extensions;

/// <summary>
/// API 版本控制扩展方法
/// </summary>
public static class ApiVersioningExtensions
{
    /// <summary>
    /// 添加 ObreNo API 版本控制服务
    /// </summary>
    public static IServiceCollection AddObreNoApiVersioning(
        this IServiceCollection services,
        Action<ApiVersioningBuilder> configure)
    {
        Ensure.NotNull(services, nameof(services));
        Ensure.NotNull(configure, nameof(configure));

        var options = new ApiVersionOptions();
        var builder = new ApiVersioningBuilder(services, options);
        // Runs before the options are registered, so every setting the callback makes is already
        // in place when the object is handed to the container.
        configure(builder);

        // 注册配置
        services.AddSingleton(Options.Create(options));
        // The same instance is registered both directly and wrapped in IOptions. The middleware,
        // which takes ApiVersionOptions as a parameter, and the provider factory, which asks for
        // IOptions, therefore see identical settings.
        services.AddSingleton(options);

        // 注册上下文（Scoped）
        services.AddScoped<ApiVersionContext>();

        // 注册弃用策略（单例）
        services.AddSingleton<ApiVersionDeprecationPolicy>();

        // 注册版本提供者（单例）
        services.AddSingleton<IApiVersionProvider>(sp =>
        {
            var opt = sp.GetRequiredService<IOptions<ApiVersionOptions>>().Value;
            return new DefaultApiVersionProvider(opt);
        });

        return services;
    }

    /// <summary>
    /// 使用默认配置添加 API 版本控制（URL 路径 + Header 双策略）
    /// </summary>
    public static IServiceCollection AddObreNoApiVersioning(this IServiceCollection services)
    {
        // The header strategy is registered after the URL path, so a version in the path takes
        // priority over the header.
        return services.AddObreNoApiVersioning(builder => builder
            .UseUrlPath()
            .UseHeader()
            .AddVersion(new ApiVersion(1))
            .AddVersion(new ApiVersion(2))
            .SetDefaultVersion(new ApiVersion(1)));
    }

    /// <summary>
    /// 使用 API 版本控制中间件
    /// </summary>
    public static IApplicationBuilder UseObreNoApiVersioning(this IApplicationBuilder app)
    {
        Ensure.NotNull(app, nameof(app));
        return app.UseMiddleware<ApiVersionMiddleware>();
    }
}
