using ObreNo.ApiVersioning.Abstractions;

namespace ObreNo.ApiVersioning.Core;

/// <summary>
/// API 版本控制配置选项
/// </summary>
public class ApiVersionOptions
{
    /// <summary>
    /// 默认 API 版本
    /// </summary>
    public ApiVersion DefaultVersion { get; set; } = new(1);

    /// <summary>
    /// 是否在响应头中报告 API 版本
    /// </summary>
    public bool ReportApiVersionInResponse { get; set; } = true;

    /// <summary>
    /// 响应头名称（应用于版本报告）
    /// </summary>
    public string ApiVersionHeaderName { get; set; } = "X-API-Version";

    /// <summary>
    /// 是否假设未指定版本时使用默认版本
    /// </summary>
    public bool AssumeDefaultVersionWhenUnspecified { get; set; } = true;

    /// <summary>
    /// 已注册的版本策略列表
    /// </summary>
    internal List<IApiVersionStrategy> Strategies { get; } = new();

    /// <summary>
    /// 受支持的 API 版本列表
    /// </summary>
    internal List<ApiVersion> RegisteredVersions { get; } = new();
}
