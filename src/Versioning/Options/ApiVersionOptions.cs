/*
 * Builds versioning options that read the version from a URL segment, default to version 1, and
 * report supported versions in responses.
 */
using Asp.Versioning;

namespace AppEngine.Versioning.Options;

public static class ApiVersionOptions
{
    public static ApiVersioningOptions SetApiVersioningOptions()
    {
        return new ApiVersioningOptions
        {
            DefaultApiVersion = new ApiVersion(1),
            ApiVersionReader = new UrlSegmentApiVersionReader(),
            ReportApiVersions = true
        };
    }
}
