/*
 * Reads the version from a configured request header and parses it with ApiVersion.TryParse. A
 * missing or empty header returns null silently, and an unparsable value returns null with a
 * warning, so the middleware moves on to its next strategy.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using ObreNo.ApiVersioning.Abstractions;
using ObreNo.Core;

namespace ObreNo.ApiVersioning.Strategies;

/// <summary>
/// HTTP 请求头 API 版本解析策略：请求头 X-API-Version
/// </summary>
public class HeaderVersionStrategy : IApiVersionStrategy
{
    private readonly string _headerName;
    private readonly ILogger<HeaderVersionStrategy> _logger;

    public string Name => "Header";

    public HeaderVersionStrategy(string headerName = "X-API-Version", ILogger<HeaderVersionStrategy>? logger = null)
    {
        _headerName = headerName;
        _logger = logger ?? NullLogger<HeaderVersionStrategy>.Instance;
    }

    public Task<ApiVersion?> ResolveAsync(HttpContext context)
    {
        Ensure.NotNull(context, nameof(context));

        // Only the first value is used when the header appears several times. The indexer yields
        // an empty set for a missing header, so FirstOrDefault gives null.
        var headerValue = context.Request.Headers[_headerName].FirstOrDefault();
        if (string.IsNullOrEmpty(headerValue))
        {
            return Task.FromResult<ApiVersion?>(null);
        }

        if (ApiVersion.TryParse(headerValue, out var version))
        {
            _logger.LogDebug("从 Header [{Header}] 解析 API 版本: {Version}", _headerName, version);
            return Task.FromResult<ApiVersion?>(version);
        }

        _logger.LogWarning("请求头 [{Header}] 中的 API 版本 '{Version}' 格式无效", _headerName, headerValue);
        return Task.FromResult<ApiVersion?>(null);
    }
}
