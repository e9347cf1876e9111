/*
 * A claim that also carries a localized display name, set once when it is constructed.
 */
using System.Security.Claims;

namespace SyveTor.Shared.Entities;

public sealed class ApplicationRoleClaim(string type, string value, string localizedName) : Claim(type, value)
{
    public string LocalizedName { get; } = localizedName;
}
