/*
 * Builds a web host with one versioned endpoint that returns the requested API version, with
 * version 1 deprecated and a sunset policy read from configuration. When the Swagger settings
 * enable them, it also serves OpenAPI documents and a Swagger UI for v1 and v2. The Swagger
 * settings are bound as options and read after Build. When those settings require authentication,
 * the Basic authentication middleware is added ahead of the document route and the UI.
 */
using AppEngine.Middleware;
using AppEngine.Settings;
using AppEngine.Versioning.Options;
using AppEngine.Versioning.Transformers;
using Asp.Versioning;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

var builder = WebApplication.CreateBuilder(args);

builder.Services.Configure<SwaggerSettings>(builder.Configuration.GetSection("SwaggerSettings"));
// Bound at startup so the sunset policy below can use its values; the tests override
// EffectiveDate, Title, Link and Type through these keys.
var policies = builder.Configuration.GetSection("ApiPolicies").Get<ApiPoliciesOptions>()!;

builder.Services.AddApiVersioning(options =>
{
    var versioning = ApiVersionOptions.SetApiVersioningOptions();
    options.DefaultApiVersion = versioning.DefaultApiVersion;
    options.ApiVersionReader = versioning.ApiVersionReader;
    options.ReportApiVersions = versioning.ReportApiVersions;
    // The policy attaches only to the configured major version; the tests see Sunset and Link
    // headers on v1 responses and none on v2.
    options.Policies.Sunset(policies.MajorVersion)
        .Effective(policies.EffectiveDate)
        .Link(policies.Link)
        .Title(policies.Title)
        .Type(policies.Type);
})
.AddApiExplorer(options =>
{
    // Produces group names such as "v1" and "v2", which must match the OpenAPI document names
    // registered below.
    options.GroupNameFormat = "'v'V";
    // Replaces the route's version token, so documents list paths like /api/v1/version.
    options.SubstituteApiVersionInUrl = true;
});

foreach (var documentName in new[] { "v1", "v2" })
{
    builder.Services.AddOpenApi(documentName, options =>
    {
        options.AddDocumentTransformer<DocumentInfoDocumentTransformer>();
        options.AddOperationTransformer<ApiVersionDeprecatedTransformer>();
    });
}

var app = builder.Build();

// Version 1 is still served but is reported as deprecated, separately from the supported versions.
app.NewVersionedApi()
    .MapGroup("api/v{version:apiVersion}")
    .HasDeprecatedApiVersion(1)
    .HasApiVersion(2)
    .MapGet("version", (HttpContext context) => context.RequestedApiVersion!.ToString());

// Read after Build so that settings overridden on the host are in effect.
var swaggerSettings = app.Services.GetRequiredService<IOptions<SwaggerSettings>>().Value;
if (swaggerSettings.IsEnabled)
{
    if (swaggerSettings.RequireAuthentication)
    {
        app.UseMiddleware<SwaggerBasicAuthenticationMiddleware>();
    }

    app.MapOpenApi("/swagger/{documentName}/swagger.json");
    app.UseSwaggerUI(options =>
    {
        // An empty prefix serves the UI at the site root, so /index.html is its page.
        options.RoutePrefix = string.Empty;
        foreach (var description in app.DescribeApiVersions())
        {
            options.SwaggerEndpoint($"/swagger/{description.GroupName}/swagger.json", description.GroupName);
        }
    });
}

app.Run();

public partial class Program;
