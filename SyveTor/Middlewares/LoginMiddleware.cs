using System.Collections.Concurrent;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using SyveTor.Components.Pages;
using SyveTor.Models;

namespace SyveTor.Middlewares;

/// <summary>
/// Completes a login checked in the Blazor circuit: the circuit announces it and sends the browser to
/// /login?key=..., where this middleware sets the cookie. /Account/Logout and /logout sign out.
/// </summary>
public class LoginMiddleware<TUser>(RequestDelegate next) where TUser : class
{
    private static readonly ConcurrentDictionary<Guid, LoginModel> Logins = new();

    public static Guid AnnounceLogin(LoginModel model)
    {
        var key = Guid.NewGuid();
        model.LoginStarted = DateTime.Now;
        Logins[key] = model;
        return key;
    }

    public async Task Invoke(HttpContext context, SignInManager<TUser> signInManager)
    {
        if (context.Request.Path == "/login" && Guid.TryParse(context.Request.Query["key"], out var key))
        {
            // A key is used once and only within a minute of the check.
            if (Logins.TryRemove(key, out var model) && model.LoginStarted > DateTime.Now.AddMinutes(-1)
                && await signInManager.UserManager.FindByNameAsync(model.Username) is { } user)
            {
                await signInManager.SignInAsync(user, model.RememberMe);
                context.Response.Redirect(model.ReturnUrl);
            }
            else
            {
                context.Response.Redirect(Constants.LOGIN_PAGE_ROUTE);
            }
            return;
        }

        if (context.Request.Path == Constants.LOGOUT_PAGE_ROUTE || context.Request.Path == "/logout")
        {
            await signInManager.SignOutAsync();
            context.Response.Redirect("/");
            return;
        }

        await next(context);
    }
}
