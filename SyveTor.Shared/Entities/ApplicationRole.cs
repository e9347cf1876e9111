/*
 * Extends the Identity role with an int key, two role-name constants, and a permission-claim list
 * that is kept out of the entity mapping.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Microsoft.AspNetCore.Identity;

namespace SyveTor.Shared.Entities;

[PublicAPI]
public class ApplicationRole : IdentityRole<int>
{
    public const string ADMIN = "Admin";
    public const string API = "Api";

    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public IEnumerable<ApplicationRoleClaim> PermissionClaims { get; set; } = [];
}
