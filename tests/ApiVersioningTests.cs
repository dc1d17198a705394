/*
 * Integration tests that run the library in an in-memory test server and check response bodies and
 * headers. StartAsync builds each app as a user would: it registers services, adds the middleware
 * and maps a catch-all route that echoes the resolved context, and then a test may add routes.
 * GetAsync wraps StartAsync for a single request. The tests cover which strategy wins, default and
 * missing versions, reporting, deprecation and version ranges.
 */
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using ObreNo.ApiVersioning.Abstractions;
using ObreNo.ApiVersioning.Core;
using ObreNo.ApiVersioning.Deprecation;
using ObreNo.ApiVersioning.Extensions;

namespace ObreNo.ApiVersioning.Tests;

public class ApiVersioningTests
{
    /// <summary>
    /// A UTC sunset. Some tests also pass its local-time form to check that both produce the same
    /// GMT Sunset header.
    /// </summary>
    private static readonly DateTime Sunset = new(2027, 6, 30, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// A web app as a user joins the library, with AddObreNoApiVersioning() when configure is null:
    /// every other path answers with the resolved ApiVersionContext.
    /// </summary>
    private static async Task<(HttpClient Client, WebApplication App)> StartAsync(
        Action<ApiVersioningBuilder>? configure, Action<WebApplication>? map = null)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        // A null configure uses the parameterless overload, so one test can check the library's
        // own default set-up.
        if (configure is null)
        {
            builder.Services.AddObreNoApiVersioning();
        }
        else
        {
            builder.Services.AddObreNoApiVersioning(configure);
        }
        var app = builder.Build();
        app.UseObreNoApiVersioning();
        // The catch-all matches every path, so any URL returns the context text. Literal routes
        // added through map take precedence for their own paths.
        app.MapGet("/{**path}", (ApiVersionContext context) => context.ToString());
        map?.Invoke(app);
        await app.StartAsync();
        return (app.GetTestClient(), app);
    }

    private static async Task<string> GetAsync(Action<ApiVersioningBuilder> configure, string url, string? header = null)
    {
        var (client, _) = await StartAsync(configure);
        if (header is not null)
        {
            // The same name carries the version in a request, as the header cases show, and in a
            // response, as the reporting test reads back.
            client.DefaultRequestHeaders.Add("X-API-Version", header);
        }
        return await client.GetStringAsync(url);
    }

    /// <summary>
    /// A non-number after the "v", or nothing at all, is not an error. No version is resolved from
    /// the path, so the default 1.0 is used, with Source=Default.
    /// </summary>
    [Theory]
    [InlineData("/api/v2/users", "API Version=2.0 (Source=UrlPath)")]
    [InlineData("/api/v/users", "API Version=1.0 (Source=Default)")]
    [InlineData("/api/vx/users", "API Version=1.0 (Source=Default)")]
    public async Task UrlPath_ResolvesTheSegmentAfterThePrefix(string url, string expected)
    {
        Assert.Equal(expected, await GetAsync(b => b.UseUrlPath(), url));
    }

    /// <summary>
    /// An unparsable header falls through to the query string, and when both are unparsable the
    /// default is used. In the first row, header "3" gives 3.0.
    /// </summary>
    [Theory]
    [InlineData("3", "/", "API Version=3.0 (Source=Header)")]
    [InlineData("abc", "/?api-version=2.0", "API Version=2.0 (Source=QueryString)")]
    [InlineData("abc", "/?api-version=1.x", "API Version=1.0 (Source=Default)")]
    public async Task HeaderThenQueryString_InvalidValuesFallThrough(string header, string url, string expected)
    {
        Assert.Equal(expected, await GetAsync(b => b.UseHeader().UseQueryString(), url, header));
    }

    [Fact]
    public async Task DefaultRegistration_PutsUrlPathBeforeHeader()
    {
        // With the default registration the path is read before the header. /api/v2/users gives
        // 2.0 from the path despite header 3, while /users has no version segment and takes 3.0
        // from the header.
        var (client, _) = await StartAsync(null);
        client.DefaultRequestHeaders.Add("X-API-Version", "3");

        Assert.Equal("API Version=2.0 (Source=UrlPath)", await client.GetStringAsync("/api/v2/users"));
        Assert.Equal("API Version=3.0 (Source=Header)", await client.GetStringAsync("/users"));
    }

    [Fact]
    public async Task CustomStrategy_ResolvesAfterAThrowingOneIsSkipped()
    {
        // The first strategy throws, yet the request still succeeds and the second strategy's
        // version 5 is used.
        var body = await GetAsync(b => b
            .UseCustom(new CustomStrategy(null, throws: true))
            .UseCustom(new CustomStrategy(new ApiVersion(5))), "/users");

        Assert.Equal("API Version=5.0 (Source=Custom)", body);
    }

    [Fact]
    public async Task Unspecified_UsesTheDefaultOrIsRejectedBeforeTheEndpoint()
    {
        Assert.Equal("API Version=3.0 (Source=Default)",
            await GetAsync(b => b.UseHeader().SetDefaultVersion(new ApiVersion(3)), "/users"));

        // With AssumeDefaultVersion(false), a request without a version gets a 400 JSON body
        // instead of the catch-all's echoed context.
        var (client, _) = await StartAsync(b => b.UseHeader().AssumeDefaultVersion(false));
        var response = await client.GetAsync("/users");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("application/json", response.Content.Headers.ContentType?.MediaType);
        Assert.StartsWith("{\"code\":400,\"message\":\"请求必须指定 API 版本", await response.Content.ReadAsStringAsync());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Reporting_WritesTheResolvedVersionUnlessTurnedOff(bool report)
    {
        var (client, _) = await StartAsync(b => b.UseUrlPath().ReportApiVersion(report));
        var response = await client.GetAsync("/api/v2/users");

        // TryGetValues fails when the header is absent, so with report false the test expects no
        // X-API-Version response header.
        Assert.Equal(report ? "2.0" : null, response.Headers.TryGetValues("X-API-Version", out var v) ? v.Single() : null);
    }

    [Fact]
    public async Task DeprecatedVersion_IsMarkedUntilUndeprecated()
    {
        var (client, app) = await StartAsync(b => b.UseUrlPath());
        var policy = app.Services.GetRequiredService<ApiVersionDeprecationPolicy>();
        policy.Deprecate(new ApiVersion(1), Sunset);
        // Version 3 gets the same instant in local time, and its expected Sunset header is still
        // the UTC date in GMT form.
        policy.Deprecate(new ApiVersion(3), Sunset.ToLocalTime());

        var deprecated = await client.GetAsync("/api/v1/users");
        var current = await client.GetAsync("/api/v2/users");
        var deprecatedInLocalTime = await client.GetAsync("/api/v3/users");

        // Only the 1.0 request carries API-Deprecated-Version. The 2.0 request has none.
        Assert.Equal("1.0", deprecated.Headers.GetValues("API-Deprecated-Version").Single());
        Assert.Equal("Wed, 30 Jun 2027 00:00:00 GMT", deprecated.Headers.GetValues("Sunset").Single());
        Assert.Equal("Wed, 30 Jun 2027 00:00:00 GMT", deprecatedInLocalTime.Headers.GetValues("Sunset").Single());
        Assert.False(current.Headers.Contains("API-Deprecated-Version"));
        Assert.Equal(Sunset, policy.GetDeprecatedVersions()[new ApiVersion(1)]);

        // After Undeprecate, 1.0 requests lose both headers and only version 3 stays in the
        // policy.
        policy.Undeprecate(new ApiVersion(1));
        var undeprecated = await client.GetAsync("/api/v1/users");

        Assert.False(undeprecated.Headers.Contains("API-Deprecated-Version"));
        Assert.False(undeprecated.Headers.Contains("Sunset"));
        Assert.Single(policy.GetDeprecatedVersions());
    }

    /// <summary>
    /// Bounds are inclusive: 2 and 3 pass, while 1 and 4 get a 400 whose body names the bound
    /// broken. With one argument there is no upper bound, so 99 passes.
    /// </summary>
    [Theory]
    [InlineData("/range?api-version=1", HttpStatusCode.BadRequest, "此 API 最低支持版本 2.0，当前版本 1.0")]
    [InlineData("/range?api-version=2", HttpStatusCode.OK, "in range")]
    [InlineData("/range?api-version=3", HttpStatusCode.OK, "in range")]
    [InlineData("/range?api-version=4", HttpStatusCode.BadRequest, "此 API 最高支持版本 3.0，当前版本 4.0")]
    [InlineData("/open?api-version=99", HttpStatusCode.OK, "no upper bound")]
    public async Task RequireApiVersion_AllowsAnInclusiveRange(string url, HttpStatusCode status, string expected)
    {
        var (client, _) = await StartAsync(b => b.UseQueryString(), app =>
        {
            app.MapGet("/range", () => "in range").RequireApiVersion(new ApiVersion(2), new ApiVersion(3));
            app.MapGet("/open", () => "no upper bound").RequireApiVersion(new ApiVersion(2));
        });
        var response = await client.GetAsync(url);

        Assert.Equal(status, response.StatusCode);
        Assert.Contains(expected, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task DeprecatedEndpoint_IsMarkedWithItsSunset()
    {
        var (client, _) = await StartAsync(b => b.UseUrlPath(),
            app =>
            {
                // Deprecated marks the endpoint whatever the request's version, adding
                // API-Deprecated-Endpoint "true" and a Sunset header. The local-time route checks
                // for the same GMT output.
                app.MapGet("/legacy", () => "legacy").Deprecated(Sunset);
                app.MapGet("/legacy-local", () => "legacy").Deprecated(Sunset.ToLocalTime());
            });
        var response = await client.GetAsync("/legacy");
        var local = await client.GetAsync("/legacy-local");

        Assert.Equal("true", response.Headers.GetValues("API-Deprecated-Endpoint").Single());
        Assert.Equal("Wed, 30 Jun 2027 00:00:00 GMT", response.Headers.GetValues("Sunset").Single());
        Assert.Equal("Wed, 30 Jun 2027 00:00:00 GMT", local.Headers.GetValues("Sunset").Single());
    }

    [Fact]
    public void VersionProvider_ListsSortedVersionsAndFallsBackWhenNoneAreRegistered()
    {
        // Builds the provider from a bare ServiceCollection, with no web host.
        static IApiVersionProvider Provider(Action<ApiVersioningBuilder> configure) =>
            new ServiceCollection().AddObreNoApiVersioning(configure).BuildServiceProvider()
                .GetRequiredService<IApiVersionProvider>();

        var registered = Provider(b => b.AddVersions(new(3), new(1, 5), new(2)).SetDefaultVersion(new(2)));
        Assert.Equal(new ApiVersion[] { new(1, 5), new(2), new(3) }, registered.Versions);
        Assert.Equal(new ApiVersion(2), registered.DefaultVersion);
        Assert.True(registered.IsRegistered(new ApiVersion(3)));
        Assert.False(registered.IsRegistered(new ApiVersion(4)));
        Assert.Equal(new ApiVersion(2), registered.GetVersion(new ApiVersion(2)));
        Assert.Null(registered.GetVersion(new ApiVersion(4)));

        // With no versions added, the provider lists only 1.0 and treats any version as
        // registered, yet GetVersion returns null even for 1.0.
        var none = Provider(b => { });
        Assert.Equal(new[] { new ApiVersion(1) }, none.Versions);
        Assert.True(none.IsRegistered(new ApiVersion(4)));
        Assert.Null(none.GetVersion(new ApiVersion(1)));
    }

    /// <summary>
    /// Either throws directly from ResolveAsync or returns a fixed version. Name appears as the
    /// Source in the context text.
    /// </summary>
    private sealed class CustomStrategy(ApiVersion? version, bool throws = false) : IApiVersionStrategy
    {
        public string Name => "Custom";

        public Task<ApiVersion?> ResolveAsync(HttpContext context) =>
            throws ? throw new InvalidOperationException("broken strategy") : Task.FromResult(version);
    }
}
