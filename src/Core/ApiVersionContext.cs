namespace ObreNo.ApiVersioning.Core;

/// <summary>
/// API 版本控制上下文 - 在请求管道中传递版本信息
/// </summary>
public class ApiVersionContext
{
    /// <summary>
    /// 当前请求的 API 版本号
    /// </summary>
    public ApiVersion? Version { get; internal set; }

    /// <summary>
    /// 解析该版本使用的策略名称
    /// </summary>
    public string? StrategySource { get; internal set; }

    /// <summary>
    /// 是否已解析到版本
    /// </summary>
    public bool IsResolved => Version.HasValue;

    /// <summary>
    /// 设置版本
    /// </summary>
    internal void SetVersion(ApiVersion version, string strategyName)
    {
        // The middleware passes "Default" as the source when it falls back to the default version.
        Version = version;
        StrategySource = strategyName;
    }

    /// <summary>
    /// 清除版本设置
    /// </summary>
    internal void Clear()
    {
        Version = null;
        StrategySource = null;
    }

    public override string ToString() =>
        IsResolved ? $"API Version={Version} (Source={StrategySource})" : "No API Version";
}
