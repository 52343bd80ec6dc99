/*
 * Guards Swagger requests with HTTP Basic authentication against the configured user name and
 * password. Requests for paths other than /index.html and outside /swagger go straight to the next
 * middleware. So does any request when HasValue reports false for either setting. Otherwise the
 * Authorization header is decoded and compared, and a match continues the pipeline. Anything else
 * ends the request with 401 and a Basic challenge, and the next middleware is not called.
 */
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using AppEngine.Extensions;
using AppEngine.Settings;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;

namespace AppEngine.Middleware;

public class SwaggerBasicAuthenticationMiddleware
{
    private readonly RequestDelegate next;
    private readonly SwaggerSettings settings;

    public SwaggerBasicAuthenticationMiddleware(RequestDelegate next, IOptions<SwaggerSettings> settingsOptions)
    {
        this.next = next;
        settings = settingsOptions.Value;
    }
    public async Task InvokeAsync(HttpContext context)
    {
        // && binds tighter than ||, so both path checks form one clause, and either unset
        // credential bypasses authentication for every path.
        if (context.Request.Path != "/index.html" &&
            !context.Request.Path.StartsWithSegments("/swagger") ||
            settings.UserName.HasValue() == false ||
            settings.Password.HasValue() == false)
        {
            // If the request is not for Swagger or settings are not applied, call the next middleware.
            await next(context).ConfigureAwait(false);
            return;
        }

        string? authorizationCredentials = context.Request.Headers[HeaderNames.Authorization];

        if (authorizationCredentials?.StartsWith("Basic ") == true)
        {
            AuthenticationHeaderValue headerValue = AuthenticationHeaderValue.Parse(authorizationCredentials);
            // The limit of 2 keeps any later colons in the password, so "user:pa:ss" splits into
            // "user" and "pa:ss".
            var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(headerValue.Parameter!)).Split(':', 2);

            // ElementAtOrDefault yields a null password when the decoded text has no colon, and
            // that never equals the configured value.
            var username = credentials.ElementAtOrDefault(0);
            var password = credentials.ElementAtOrDefault(1);

            if (username == settings.UserName && password == settings.Password)
            {
                // Correct credentials, continue with the request.
                await next(context).ConfigureAwait(false);
                return;
            }
        }

        // Incorrect credentials, return 401 Unauthorized.
        context.Response.Headers.WWWAuthenticate = "Basic";
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
    }
}
