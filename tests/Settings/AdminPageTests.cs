using Bunit;
using Microsoft.AspNetCore.Identity;
using SyveTor.Components.Pages;
using SyveTor.Services.Authorization;
using SyveTor.Shared.Entities;
using SyveTor.Tests.Web;

namespace SyveTor.Tests.Settings;

/// <summary>Users and roles, locations, visitor types and devices through their pages.</summary>
public class AdminPageTests : SettingsTest
{
    [Fact]
    public async Task User_is_created_and_its_role_permissions_change()
    {
        var page = Render<UserListPage>();
        page.FindAll("button").First(b => b.TextContent.Trim() == "Neu").Click();
        Field(page, "Login").Change(Name);
        Field(page, "Name").Change(Name);
        Field(page, "Passwort").Change("Secret#123");
        Select(Field(page, "Rolle", "select"), "User");
        Button(page, "Speichern").Click();
        var user = await App.Get<UserManager<ApplicationUser>>().FindByNameAsync(Name);
        Assert.Equal(["User"], await App.Get<UserManager<ApplicationUser>>().GetRolesAsync(user!));

        var permission = ClaimService.RoleClaims.First();
        page.FindAll("#role-grid tr").First(r => r.TextContent.Trim() == "User").QuerySelector("input")!.Change(true);
        Button(page, "Bearbeiten").Click();
        var box = page.FindAll(".dxbl-listbox label").First(l => l.TextContent.Trim() == permission.LocalizedName).QuerySelector("input")!;
        Assert.False(box.HasAttribute("disabled"));
        var had = box.HasAttribute("checked");
        box.Change(!had);
        Button(page, "Speichern").Click();
        var claims = await App.Get<RoleService>().GetClaimsAsync((await App.Get<RoleService>().GetByNameAsync("User"))!);
        Assert.Equal(!had, claims.Any(c => c.Value == permission.Value));
    }
}
