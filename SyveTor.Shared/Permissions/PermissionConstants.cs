namespace SyveTor.Shared.Permissions;

/// <summary>
/// Permission claim values that pages name as policies.
/// </summary>
public static class PermissionConstants
{
    public const string CanViewActivityLogPage = "CanViewActivityLogPage";
    public const string CanViewChangelogPage = "CanViewChangeLogPage";
}
