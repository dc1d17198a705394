// Stand-in for the maker's ObreNo.Core package, which can't be had here. It holds only what this
// library calls, and the library's build compiles it in.
namespace ObreNo.Core;

internal static class Ensure
{
    /// <summary>
    /// value 为 null 时抛出 ArgumentNullException
    /// </summary>
    public static void NotNull(object? value, string name)
    {
        if (value is null)
        {
            throw new ArgumentNullException(name);
        }
    }
}
