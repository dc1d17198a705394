/*
 * Unit-tests ApiVersion alone: parsing one- and two-part text, rejecting text that is not a
 * version, and ordering and equality between built and parsed values.
 */
namespace ObreNo.ApiVersioning.Tests;

public class ApiVersionTests
{
    [Theory]
    [InlineData("2", 2, 0)]
    [InlineData("2.0", 2, 0)]
    [InlineData("1.5", 1, 5)]
    public void TryParse_ReadsMajorAndMinor(string text, int major, int minor)
    {
        Assert.True(ApiVersion.TryParse(text, out var version));
        Assert.Equal(new ApiVersion(major, minor), version);
        Assert.Equal($"{major}.{minor}", version.ToString());
    }

    [Theory]
    [InlineData("x")]
    [InlineData("abc")]
    [InlineData("1.x")]
    [InlineData("1.2.3")]
    [InlineData("-1")]
    public void TryParse_RejectsTextThatIsNoVersion(string text)
    {
        Assert.False(ApiVersion.TryParse(text, out _));
    }

    [Fact]
    public void Versions_CompareByMajorThenMinor()
    {
        // The parsed "2.0" is checked against new ApiVersion(2) under >, == and GetHashCode. This
        // shows that a minor of 0 read from text equals the default minor.
        ApiVersion.TryParse("2.0", out var parsed);

        Assert.True(new ApiVersion(1, 5) < new ApiVersion(2));
        Assert.True(new ApiVersion(2, 1) > new ApiVersion(2));
        Assert.False(new ApiVersion(2) > parsed);
        Assert.True(new ApiVersion(2) == parsed);
        Assert.Equal(new ApiVersion(2).GetHashCode(), parsed.GetHashCode());
    }
}
