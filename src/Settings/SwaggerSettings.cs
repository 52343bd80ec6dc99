/*
 * Options for Swagger; the authentication middleware compares requests against UserName and
 * Password.
 */
namespace AppEngine.Settings;

public class SwaggerSettings
{
    public bool IsEnabled { get; set; }
    public bool RequireAuthentication { get; set; }
    public string? UserName { get; set; }
    public string? Password { get; set; }
}
