/*
 * Keeps an in-memory map from API version to an optional sunset date; the middleware asks
 * IsDeprecated about each resolved version to decide whether to add deprecation and Sunset
 * headers.
 */
namespace ObreNo.ApiVersioning.Deprecation;

/// <summary>
/// API 版本弃用策略
/// </summary>
public class ApiVersionDeprecationPolicy
{
    private readonly Dictionary<ApiVersion, DateTime?> _deprecatedVersions = new();

    /// <summary>
    /// 弃用指定版本
    /// </summary>
    /// <param name="version">API 版本</param>
    /// <param name="sunsetDate">下线日期（可选）</param>
    public void Deprecate(ApiVersion version, DateTime? sunsetDate = null)
    {
        // Indexer assignment, so deprecating a version that is already deprecated replaces its
        // sunset date instead of throwing.
        _deprecatedVersions[version] = sunsetDate;
    }

    /// <summary>
    /// 取消弃用
    /// </summary>
    public void Undeprecate(ApiVersion version)
    {
        _deprecatedVersions.Remove(version);
    }

    /// <summary>
    /// 判断指定版本是否已弃用
    /// </summary>
    public bool IsDeprecated(ApiVersion version, out DateTime? sunsetDate)
    {
        // A stored null date still counts as deprecated; only the sunset is absent.
        if (_deprecatedVersions.TryGetValue(version, out var date))
        {
            sunsetDate = date;
            return true;
        }
        sunsetDate = null;
        return false;
    }

    /// <summary>
    /// 获取所有已弃用的版本
    /// </summary>
    public IReadOnlyDictionary<ApiVersion, DateTime?> GetDeprecatedVersions() =>
        new Dictionary<ApiVersion, DateTime?>(_deprecatedVersions);
}
