/*
 * Answers version queries from the registered versions in ApiVersionOptions. When none are
 * registered, IsRegistered accepts every version and Versions reports only version 1.
 */
using ObreNo.ApiVersioning.Abstractions;
using ObreNo.ApiVersioning.Core;

namespace ObreNo.ApiVersioning.Extensions;

/// <summary>
/// 默认 API 版本提供者
/// </summary>
internal class DefaultApiVersionProvider : IApiVersionProvider
{
    private readonly ApiVersionOptions _options;

    public DefaultApiVersionProvider(ApiVersionOptions options)
    {
        _options = options;
    }

    /// <summary>
    /// Sorted anew on each read, producing a new list every time; registering 2 and then 1 yields
    /// [1, 2].
    /// </summary>
    public IReadOnlyList<ApiVersion> Versions =>
        _options.RegisteredVersions.Count > 0
            ? _options.RegisteredVersions.OrderBy(v => v).ToList()
            : new[] { new ApiVersion(1) };

    public ApiVersion DefaultVersion => _options.DefaultVersion;

    public bool IsRegistered(ApiVersion version) =>
        _options.RegisteredVersions.Count == 0 || _options.RegisteredVersions.Contains(version);

    public ApiVersion? GetVersion(ApiVersion version) =>
        _options.RegisteredVersions.Any(v => v == version) ? version : null;
}
