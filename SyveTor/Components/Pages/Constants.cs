/*
 * Holds the fixed route paths of the account login, logout, access-denied and profile pages as
 * shared constants.
 */
namespace SyveTor.Components.Pages;

internal static class Constants
{
    public const string LOGIN_PAGE_ROUTE = "/Account/Login";

    public const string LOGOUT_PAGE_ROUTE = "/Account/Logout";

    public const string ACCESS_DENIED_PAGE_ROUTE = "/Account/AccessDenied";

    public const string PROFILE_PAGE_ROUTE = "/Account/Profile";
}
