/*
 * Starts a web app that reads the API version from the URL path, then a header, then the query
 * string, with versions 1 to 3 and 1 as the default. Version 1 is deprecated with a sunset. The
 * three endpoints show the resolved version, a version range and a deprecated route.
 */
using ObreNo.ApiVersioning;
using ObreNo.ApiVersioning.Abstractions;
using ObreNo.ApiVersioning.Core;
using ObreNo.ApiVersioning.Deprecation;
using ObreNo.ApiVersioning.Extensions;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddObreNoApiVersioning(versioning => versioning
    .UseUrlPath()
    .UseHeader()
    .UseQueryString()
    .AddVersions(new(1), new(2), new(3))
    .SetDefaultVersion(new(1)));

var app = builder.Build();

// 版本 1 已弃用，并于 sunsetDate 下线
var sunsetDate = new DateTime(2027, 6, 30, 0, 0, 0, DateTimeKind.Utc);
// The policy is a service in the built container, so deprecation is set after Build and before
// Run.
app.Services.GetRequiredService<ApiVersionDeprecationPolicy>().Deprecate(new ApiVersion(1), sunsetDate);

app.UseObreNoApiVersioning();

app.MapGet("/api/v{version}/users", (ApiVersionContext versionContext, IApiVersionProvider provider) => new
{
    version = versionContext.ToString(),
    supported = provider.Versions.Select(v => v.ToString())
});
app.MapGet("/reports", () => "reports: versions 2 to 3").RequireApiVersion(new(2), new(3));
app.MapGet("/legacy", () => "legacy endpoint").Deprecated(sunsetDate);

app.Run();
