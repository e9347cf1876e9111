using System.Collections.Generic;
using JetBrains.Annotations;
using Microsoft.AspNetCore.Identity;

namespace SyveTor.Shared.Entities;

[PublicAPI]
public class ApplicationRole : IdentityRole<int>
{
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public IEnumerable<ApplicationRoleClaim> PermissionClaims { get; set; } = [];
}
