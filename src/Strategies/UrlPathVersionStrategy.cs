/*
 * Finds the configured prefix anywhere in the request path, ignoring case, and parses the text
 * between the prefix and the next slash, or the end of the path, as the version. Any failure,
 * including an unparsable segment, returns null without logging a warning.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using ObreNo.ApiVersioning.Abstractions;
using ObreNo.Core;

namespace ObreNo.ApiVersioning.Strategies;

/// <summary>
/// URL 路径 API 版本解析策略：{prefix}{version}/... → /api/v1/users
/// </summary>
public class UrlPathVersionStrategy : IApiVersionStrategy
{
    private readonly string _pathPrefix;
    private readonly ILogger<UrlPathVersionStrategy> _logger;

    public string Name => "UrlPath";

    public UrlPathVersionStrategy(string pathPrefix = "api/v", ILogger<UrlPathVersionStrategy>? logger = null)
    {
        _pathPrefix = pathPrefix;
        _logger = logger ?? NullLogger<UrlPathVersionStrategy>.Instance;
    }

    public Task<ApiVersion?> ResolveAsync(HttpContext context)
    {
        Ensure.NotNull(context, nameof(context));

        var path = context.Request.Path.Value;
        if (string.IsNullOrEmpty(path))
        {
            return Task.FromResult<ApiVersion?>(null);
        }

        // 查找 {prefix} 在路径中的位置
        var prefixIndex = path.IndexOf(_pathPrefix, StringComparison.OrdinalIgnoreCase);
        if (prefixIndex < 0)
        {
            return Task.FromResult<ApiVersion?>(null);
        }

        // Trace for prefix "api/v" and path "/api/v2/users": the prefix sits at index 1,
        // versionStart is 6, and the next slash is at 7, so versionText is "2".
        var versionStart = prefixIndex + _pathPrefix.Length;
        var versionEnd = path.IndexOf('/', versionStart);
        if (versionEnd < 0)
        {
            versionEnd = path.Length;
        }

        // For "/api/v/users" the slice is empty and null is returned. If the prefix occurs more
        // than once in the path, only its first occurrence is used.
        var versionText = path[versionStart..versionEnd];
        if (string.IsNullOrEmpty(versionText))
        {
            return Task.FromResult<ApiVersion?>(null);
        }

        if (ApiVersion.TryParse(versionText, out var version))
        {
            _logger.LogDebug("从 URL 路径解析 API 版本: {Version}", version);
            return Task.FromResult<ApiVersion?>(version);
        }

        return Task.FromResult<ApiVersion?>(null);
    }
}
