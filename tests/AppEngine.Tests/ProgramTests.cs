/*
 * Runs the host in memory through WebApplicationFactory. Each test builds a client whose
 * configuration fixes the Swagger credentials and a sunset date, then applies the test's own
 * overrides. The tests check version selection by URL segment and the version headers, the sunset
 * headers, the OpenAPI info and deprecation flags, and the Basic authentication gate on the docs.
 * That gate is tested with a password holding a colon and with settings that leave a credential
 * empty.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace AppEngine.Tests;

public class ProgramTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    /// <summary>
    /// User "admin" and password "p:q"; split at its first colon, this matches the configured
    /// settings.
    /// </summary>
    private const string Credentials = "admin:p:q";

    /// <summary>
    /// Each call derives a separate host, so overrides never leak between tests. Settings come as
    /// flattened key/value pairs, and an odd count throws when the last key has no value.
    /// </summary>
    private HttpClient Client(string? authorization, params string[] settings)
    {
        var client = factory.WithWebHostBuilder(builder =>
        {
            builder.UseSetting("SwaggerSettings:UserName", "admin");
            builder.UseSetting("SwaggerSettings:Password", "p:q");
            builder.UseSetting("ApiPolicies:EffectiveDate", "2030-01-01T00:00:00+00:00");
            // Applied after the defaults, so a pair can replace one of them, for example an empty
            // UserName.
            for (var i = 0; i < settings.Length; i += 2)
            {
                builder.UseSetting(settings[i], settings[i + 1]);
            }
        }).CreateClient();
        if (authorization is not null)
        {
            // Adding without validation sends values such as "Bearer admin:p:q" exactly as given.
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", authorization);
        }
        return client;
    }

    private static string Basic(string credentials) => "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));

    /// <summary>
    /// GetStringAsync throws on a non-success status, so a refused or missing document fails the
    /// test.
    /// </summary>
    private static async Task<JsonElement> Document(HttpClient client, string version) =>
        JsonDocument.Parse(await client.GetStringAsync($"/swagger/{version}/swagger.json")).RootElement;

    [Fact]
    public async Task UrlSegmentSelectsVersionAndReportsVersions()
    {
        var client = Client(null);
        var v1 = await client.GetAsync("/api/v1/version");

        Assert.Equal("1", await v1.Content.ReadAsStringAsync());
        Assert.Equal("2", await client.GetStringAsync("/api/v2/version"));
        // The v1 response lists 2 as supported and 1 only under the deprecated versions.
        Assert.Equal("2", v1.Headers.GetValues("api-supported-versions").Single());
        Assert.Equal("1", v1.Headers.GetValues("api-deprecated-versions").Single());
        // Version 3 is not declared, so the request does not succeed.
        Assert.False((await client.GetAsync("/api/v3/version")).IsSuccessStatusCode);
    }

    [Fact]
    public async Task SunsetPolicyFromSettingsAppliesToItsMajorVersion()
    {
        var client = Client(null);
        var v1 = await client.GetAsync("/api/v1/version");

        // The configured effective date is rendered as an HTTP date in GMT.
        Assert.Equal("Tue, 01 Jan 2030 00:00:00 GMT", v1.Headers.GetValues("Sunset").Single());
        Assert.Contains("rel=\"sunset\"", v1.Headers.GetValues("Link").Single());
        Assert.False((await client.GetAsync("/api/v2/version")).Headers.Contains("Sunset"));
    }

    [Fact]
    public async Task DocumentInfoDescribesVersionDeprecationAndSunset()
    {
        var info = (await Document(Client(Basic(Credentials), "ApiPolicies:Title", "Policies"), "v1")).GetProperty("info");
        var description = info.GetProperty("description").GetString();

        Assert.Equal("Route Versioning Web API", info.GetProperty("title").GetString());
        Assert.Equal("1", info.GetProperty("version").GetString());
        Assert.Contains("This API version has been deprecated.", description);
        // The expected date uses the current culture's short date pattern.
        Assert.Contains($"The API will be sunset on {new DateTime(2030, 1, 1).ToShortDateString()}.", description);
        // The overridden title "Policies" becomes the link text.
        Assert.EndsWith("<h4>Links</h4><ul><li><a href=\"https://github.com/dotnet/aspnet-api-versioning/wiki/Version-Policies\">Policies</a></li></ul>", description);
    }

    [Fact]
    public async Task OperationsOfDeprecatedVersionAreMarkedDeprecated()
    {
        var client = Client(Basic(Credentials));
        var v1 = (await Document(client, "v1")).GetProperty("paths").GetProperty("/api/v1/version").GetProperty("get");
        var v2 = (await Document(client, "v2")).GetProperty("paths").GetProperty("/api/v2/version").GetProperty("get");

        Assert.True(v1.GetProperty("deprecated").GetBoolean());
        // The v2 operation has no deprecated property at all, rather than one set to false.
        Assert.False(v2.TryGetProperty("deprecated", out _));
    }

    [Fact]
    public async Task DocsAreNotServedWhenDisabled()
    {
        var client = Client(Basic(Credentials), "SwaggerSettings:IsEnabled", "false");

        // With the docs disabled, neither the UI at the root nor the JSON route exists.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/index.html")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/swagger/v1/swagger.json")).StatusCode);
    }

    [Fact]
    public async Task DocsRequireBasicAuthenticationWithPasswordHoldingColon()
    {
        var anonymous = await Client(null).GetAsync("/index.html");

        // A request without a header is refused with a Basic challenge.
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
        Assert.Equal("Basic", anonymous.Headers.WwwAuthenticate.Single().Scheme);
        Assert.Equal(HttpStatusCode.OK, (await Client(Basic(Credentials)).GetAsync("/index.html")).StatusCode);
    }

    /// <summary>
    /// A wrong scheme and two Basic values that differ from the configured credentials are all
    /// refused with a challenge.
    /// </summary>
    [Theory]
    [InlineData("Bearer admin:p:q")]
    [InlineData("Basic YWRtaW46cA==")]
    [InlineData("Basic YWRtaW5wcQ==")]
    public async Task WrongAuthorizationIsRefused(string authorization)
    {
        var response = await Client(authorization).GetAsync("/swagger/v1/swagger.json");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        Assert.Equal("Basic", response.Headers.WwwAuthenticate.Single().Scheme);
    }

    [Theory]
    [InlineData("/swagger/v1/swagger.json", "", "p:q")]
    [InlineData("/index.html", "admin", "")]
    public async Task DocsPassWithoutCredentialsWhenACredentialIsUnset(string path, string userName, string password)
    {
        var client = Client(null, "SwaggerSettings:UserName", userName, "SwaggerSettings:Password", password);

        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync(path)).StatusCode);
    }

    [Fact]
    public async Task SunsetLinksOfOtherTypesAreNotListed()
    {
        // Changing the link's media type removes the Links section, so only links of the expected
        // type are listed.
        var info = (await Document(Client(Basic(Credentials), "ApiPolicies:Type", "application/json"), "v1")).GetProperty("info");

        Assert.DoesNotContain("<h4>Links</h4>", info.GetProperty("description").GetString());
    }

    [Fact]
    public async Task SunsetLinkWithoutTitleShowsItsTarget()
    {
        var client = Client(Basic(Credentials), "ApiPolicies:Title", "", "ApiPolicies:Link", "https://policies.test/");
        var info = (await Document(client, "v1")).GetProperty("info");

        // With an empty title, the link shows its target URL as its text.
        Assert.Contains("<a href=\"https://policies.test/\">https://policies.test/</a>", info.GetProperty("description").GetString());
    }
}
