/*
 * Takes the version from a named query-string parameter such as ?api-version=1.0. It returns null
 * when the parameter is absent, empty or unparsable, and logs a warning only in the unparsable
 * case. The null lets the middleware try its next strategy or use the default.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using ObreNo.ApiVersioning.Abstractions;
using ObreNo.Core;

namespace ObreNo.ApiVersioning.Strategies;

/// <summary>
/// QueryString API 版本解析策略：?api-version=1.0
/// </summary>
public class QueryStringVersionStrategy : IApiVersionStrategy
{
    private readonly string _parameterName;
    private readonly ILogger<QueryStringVersionStrategy> _logger;

    public string Name => "QueryString";

    public QueryStringVersionStrategy(string parameterName = "api-version", ILogger<QueryStringVersionStrategy>? logger = null)
    {
        _parameterName = parameterName;
        _logger = logger ?? NullLogger<QueryStringVersionStrategy>.Instance;
    }

    public Task<ApiVersion?> ResolveAsync(HttpContext context)
    {
        Ensure.NotNull(context, nameof(context));

        // For ?api-version=1&api-version=2, only the first value is considered; parameter-name
        // lookup in the query collection ignores case.
        var queryValue = context.Request.Query[_parameterName].FirstOrDefault();
        if (string.IsNullOrEmpty(queryValue))
        {
            return Task.FromResult<ApiVersion?>(null);
        }

        if (ApiVersion.TryParse(queryValue, out var version))
        {
            _logger.LogDebug("从 QueryString [{Param}] 解析 API 版本: {Version}", _parameterName, version);
            return Task.FromResult<ApiVersion?>(version);
        }

        _logger.LogWarning("查询参数 [{Param}] 中的 API 版本 '{Version}' 格式无效", _parameterName, queryValue);
        return Task.FromResult<ApiVersion?>(null);
    }
}
