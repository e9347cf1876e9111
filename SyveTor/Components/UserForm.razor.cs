/*
 * Code-behind for a user edit form that receives the user data and a save callback from its
 * parent, and injects a role manager.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Identity;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components
{
    public partial class UserForm
    {
        // Der Benutzer, der vom Formular bearbeitet wird
        [Parameter] public EditUserDto? User { get; set; }

        [Parameter] public EventCallback OnSave { get; set; }


        [Inject] private RoleManager<ApplicationRole> RoleManager { get; set; } = default!;


        private void RoleChangedCallback(RoleDto? role)
        {
            // A null role leaves the user unchanged; otherwise both the role object and its id are
            // set together so they stay consistent.
            if (role is not null)
            {
                User!.Role = role;
                User.RoleId = role.Id;
            }
        }
    }
}
