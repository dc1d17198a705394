/*
 * Holds an API version as a major and minor pair. It parses from text, orders by major then minor,
 * and prints as major.minor. Record equality makes "2" and "2.0" equal, with the same hash.
 */
using System.Globalization;

namespace ObreNo.ApiVersioning;

/// <summary>
/// API 版本号：主版本.次版本。"2" 与 "2.0" 是同一版本
/// </summary>
public readonly record struct ApiVersion(int Major, int Minor = 0) : IComparable<ApiVersion>
{
    /// <summary>
    /// 解析 "2"、"1.0" 形式的版本号；不是版本号的文本（"x"、"1.x"）返回 false
    /// </summary>
    public static bool TryParse(string text, out ApiVersion version)
    {
        var parts = text.Split('.');
        var minor = 0;
        // NumberStyles.None rejects signs and spaces, so "-1" fails. A third part such as "1.2.3"
        // fails the length check. An empty string gives one empty part that fails to parse.
        // Without a minor part, minor stays 0.
        if (parts.Length <= 2
            && int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out var major)
            && (parts.Length == 1 || int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out minor)))
        {
            version = new ApiVersion(major, minor);
            return true;
        }
        version = default;
        return false;
    }

    public int CompareTo(ApiVersion other) =>
        Major != other.Major ? Major.CompareTo(other.Major) : Minor.CompareTo(other.Minor);

    public static bool operator <(ApiVersion left, ApiVersion right) => left.CompareTo(right) < 0;

    public static bool operator >(ApiVersion left, ApiVersion right) => left.CompareTo(right) > 0;

    /// <summary>
    /// 写入响应头的形式，如 "2.0"
    /// </summary>
    public override string ToString() => $"{Major}.{Minor}";
}
