// Stand-in for the role names of the IdentityManagement.Models library (not served).
// The values are the role names RoleService seeds ("Admin", "Superuser").
namespace IdentityManagement.Models;

public static class Roles
{
    public const string Admin = "Admin";
    public const string Superuser = "Superuser";
}
