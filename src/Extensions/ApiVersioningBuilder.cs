/*
 * Fills the shared ApiVersionOptions through chained calls, each returning the same builder. Each
 * built-in Use method and UseCustom appends the strategy to the options list and registers that
 * same instance as an IApiVersionStrategy singleton. The middleware receives its strategies from
 * the container, so the order of these calls is the order in which strategies are tried. The
 * version and flag setters only change the options object, which AddObreNoApiVersioning registers
 * after the configure callback returns.
 */
using Microsoft.Extensions.DependencyInjection;
using ObreNo.ApiVersioning.Abstractions;
using ObreNo.ApiVersioning.Core;
using ObreNo.ApiVersioning.Strategies;
using ObreNo.Core;

namespace ObreNo.ApiVersioning.Extensions;

/// <summary>
/// API 版本控制构建器 - 流式 API 配置
/// </summary>
public class ApiVersioningBuilder
{
    private readonly IServiceCollection _services;
    private readonly ApiVersionOptions _options;

    internal ApiVersionOptions Options => _options;

    public ApiVersioningBuilder(IServiceCollection services, ApiVersionOptions options)
    {
        _services = services ?? throw new ArgumentNullException(nameof(services));
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    /// <summary>
    /// 使用 URL 路径解析 API 版本：/api/v1/, /api/v2/
    /// </summary>
    public ApiVersioningBuilder UseUrlPath(string pathPrefix = "api/v")
    {
        // Created without a logger, so the strategy falls back to NullLogger and its debug and
        // warning messages are dropped.
        var strategy = new UrlPathVersionStrategy(pathPrefix);
        _options.Strategies.Add(strategy);
        _services.AddSingleton<IApiVersionStrategy>(strategy);
        return this;
    }

    /// <summary>
    /// 使用请求头解析 API 版本：X-API-Version: 1.0
    /// </summary>
    public ApiVersioningBuilder UseHeader(string headerName = "X-API-Version")
    {
        // The default header name equals the default response header name in ApiVersionOptions, so
        // clients read and send the version under the same header.
        var strategy = new HeaderVersionStrategy(headerName);
        _options.Strategies.Add(strategy);
        _services.AddSingleton<IApiVersionStrategy>(strategy);
        return this;
    }

    /// <summary>
    /// 使用查询字符串解析 API 版本：?api-version=1.0
    /// </summary>
    public ApiVersioningBuilder UseQueryString(string parameterName = "api-version")
    {
        var strategy = new QueryStringVersionStrategy(parameterName);
        _options.Strategies.Add(strategy);
        _services.AddSingleton<IApiVersionStrategy>(strategy);
        return this;
    }

    /// <summary>
    /// 使用自定义解析策略
    /// </summary>
    public ApiVersioningBuilder UseCustom(IApiVersionStrategy strategy)
    {
        Ensure.NotNull(strategy, nameof(strategy));
        _options.Strategies.Add(strategy);
        // The parameter is typed IApiVersionStrategy, so the inferred service type matches the one
        // used for the built-in strategies.
        _services.AddSingleton(strategy);
        return this;
    }

    /// <summary>
    /// 设置默认版本
    /// </summary>
    public ApiVersioningBuilder SetDefaultVersion(ApiVersion version)
    {
        _options.DefaultVersion = version;
        return this;
    }

    /// <summary>
    /// 添加受支持的版本
    /// </summary>
    public ApiVersioningBuilder AddVersion(ApiVersion version)
    {
        // Duplicates are not filtered; adding a version twice stores it twice.
        _options.RegisteredVersions.Add(version);
        return this;
    }

    /// <summary>
    /// 添加多个受支持的版本
    /// </summary>
    public ApiVersioningBuilder AddVersions(params ApiVersion[] versions)
    {
        _options.RegisteredVersions.AddRange(versions);
        return this;
    }

    /// <summary>
    /// 当未指定版本时是否假设默认版本
    /// </summary>
    public ApiVersioningBuilder AssumeDefaultVersion(bool assumeDefault = true)
    {
        _options.AssumeDefaultVersionWhenUnspecified = assumeDefault;
        return this;
    }

    /// <summary>
    /// 是否在响应头中报告 API 版本
    /// </summary>
    public ApiVersioningBuilder ReportApiVersion(bool report = true)
    {
        _options.ReportApiVersionInResponse = report;
        return this;
    }
}
