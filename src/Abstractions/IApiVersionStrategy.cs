using Microsoft.AspNetCore.Http;

namespace ObreNo.ApiVersioning.Abstractions;

/// <summary>
/// API 版本解析策略接口
/// </summary>
public interface IApiVersionStrategy
{
    /// <summary>
    /// 策略名称（如 UrlPath、Header、QueryString）
    /// </summary>
    string Name { get; }

    /// <summary>
    /// 从 HTTP 上下文中解析 API 版本
    /// </summary>
    /// <returns>解析到的版本号，未解析到时返回 null</returns>
    Task<ApiVersion?> ResolveAsync(HttpContext context);
}
