/*
 * Transfer types for user management. EditUserDto maps to and from ApplicationUser through two
 * static CopyTo overloads, ListUserDto and UserDto are flat carriers, and RoleDto names a role.
 * Neither CopyTo overload touches Password, RoleId or Role, so those travel separately.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

public class EditUserDto : BaseDto
{
    [Required]
    public string UserName { get; set; }

    public string Password { get; set; }

    public string Name { get; set; }

    [Required]
    public int RoleId { get; set; }

    public int? DefaultPrinterId { get; set; }

    /// <summary>
    /// Placeholder role with Id 0 and the name "Invalid" until a real role is set.
    /// </summary>
    public RoleDto Role { get; set; } = new RoleDto { Id = 0, Name = "Invalid" };

    public IList<Location> AssignedLocations { get; set; } = [];

    public EditUserDto() { }

    public EditUserDto(ApplicationUser value)
    {
        CopyTo(value, this);
    }
    public static void CopyTo(ApplicationUser source, EditUserDto target)
    {
        target.Id = source.Id;
        target.UserName = source.UserName;
        target.DefaultPrinterId = source.DefaultPrinterId;
        // The as cast keeps the entity's list instance when it is a List<Location>, so both share
        // it; any other collection type yields a new empty list.
        target.AssignedLocations = source.AssignedLocations as List<Location> ?? new List<Location>();
        target.Name = source.Name;
    }

    public static void CopyTo(EditUserDto source, ApplicationUser target)
    {
        target.Id = source.Id;
        target.UserName = source.UserName;
        // ToUpper uses the current culture; a null user name leaves the normalized name null.
        target.NormalizedUserName = source.UserName?.ToUpper();
        target.DefaultPrinterId = source.DefaultPrinterId;
        target.Name = source.Name;
        MapList(source.AssignedLocations, target.AssignedLocations);
    }
}

public class ListUserDto
{
    public int Id { get; set; }
    public string UserName { get; set; }
    public string Name { get; set; }
    public int RoleId { get; set; }
    public string RoleName { get; set; }
    public bool IsBlocked { get; set; }
}

public class RoleDto
{
    public int Id { get; set; }

    [Required]
    public string Name { get; set; }
    /// <summary>
    /// Falls back to "%-Role-%" when Name is null.
    /// </summary>
    public override string ToString() { return Name ?? "%-Role-%"; }
}

public class UserDto : Entity
{
    [Required]
    public string UserName { get; set; }
    public string Password { get; set; }
    public string Name { get; set; }
    public ApplicationUser User { get; set; }
    public int RoleId { get; set; }
    public string RoleName { get; set; }
    public bool IsBlocked { get; set; }
    public ICollection<Location> AssignedLocations { get; set; } = [];
}
