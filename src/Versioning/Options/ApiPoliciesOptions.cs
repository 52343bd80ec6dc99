/*
 * Settings object for a version policy: a major version, a link with its title and media type, and
 * an effective date.
 */
using System;

namespace AppEngine.Versioning.Options;

public class ApiPoliciesOptions
{
    public int MajorVersion { get; set; }
    public string Title { get; set; } = "https://github.com/dotnet/aspnet-api-versioning/wiki/Version-Policies";
    public string Link { get; set; } = string.Empty;
    public string Type { get; set; } = "text/html";
    public DateTimeOffset EffectiveDate { get; set; }
}
