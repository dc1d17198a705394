namespace ObreNo.ApiVersioning.Abstractions;

/// <summary>
/// API 版本提供者接口 - 提供当前请求的 API 版本信息
/// </summary>
public interface IApiVersionProvider
{
    /// <summary>
    /// 获取当前请求的受支持版本列表
    /// </summary>
    IReadOnlyList<ApiVersion> Versions { get; }

    /// <summary>
    /// 获取默认版本
    /// </summary>
    ApiVersion DefaultVersion { get; }

    /// <summary>
    /// 获取指定版本是否受支持
    /// </summary>
    bool IsRegistered(ApiVersion version);

    /// <summary>
    /// 根据版本号查找已注册版本
    /// </summary>
    ApiVersion? GetVersion(ApiVersion version);
}
