/*
 * Blocks requests while the license state is anything other than Valid or ValidityExpired, except
 * for the license error page, login, license upload and Blazor framework traffic.
 * StartsWithSegments matches whole segments, so "/login/x" is exempt but "/loginx" is not.
 */
using Microsoft.AspNetCore.Http;
using SyveTor.License;
using SyveTor.Shared.States;

namespace SyveTor.Middlewares;

public class LicenseMiddleware(RequestDelegate next, LicenseStateProvider licenseState)
{
    public async Task Invoke(HttpContext context)
    {
        if (context.Request.Path != "/LicenseError"
            && !context.Request.Path.StartsWithSegments("/login")
            && context.Request.Path != "/api/upload/license"
            && !context.Request.Path.StartsWithSegments("/_blazor")
            && !context.Request.Path.StartsWithSegments("/_framework")
            && licenseState.State != LicenseState.Valid
            && licenseState.State != LicenseState.ValidityExpired)
        {
            // API callers get an empty 403 instead of a redirect they cannot follow.
            if (context.Request.Path.StartsWithSegments("/api"))
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                context.Response.ContentLength = 0;
            }
            else
            {
                context.Response.Redirect("/LicenseError");
            }

            // Returning without calling next ends the pipeline for this request.
            return;
        }

        await next.Invoke(context);
    }
}
