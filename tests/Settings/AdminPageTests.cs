using DevExpress.Blazor;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Identity;
using FluentValidation.Results;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SyveTor.Components.Pages;
using SyveTor.Data;
using SyveTor.License;
using SyveTor.Shared.States;
using SyveTor.Services.Authorization;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;
using SyveTor.Services;

namespace SyveTor.Tests.Settings;

/// <summary>Users and roles, locations, visitor types and devices through their pages.</summary>
public class AdminPageTests : SettingsTest
{
    /// <summary>
    /// Saves a user through the page, then flips one permission of the "User" role and reads both
    /// results back from the services rather than from the markup.
    /// </summary>
    [Fact]
    public async Task User_is_created_and_its_role_permissions_change()
    {
        var page = Render<UserListPage>();
        // This takes the first "Neu" in markup order, while the Button helper would take the last
        // one.
        page.FindAll("button").First(b => b.TextContent.Trim() == "Neu").Click();
        // Name is unique per test, so it works as a login on the shared database and repeated runs
        // don't clash.
        Field(page, "Login").Change(Name);
        Field(page, "Name").Change(Name);
        Field(page, "Passwort").Change("Secret#123");
        Select(Field(page, "Rolle", "select"), "User");
        Button(page, "Speichern").Click();
        var user = await App.Get<UserManager<ApplicationUser>>().FindByNameAsync(Name);
        Assert.Equal(["User"], await App.Get<UserManager<ApplicationUser>>().GetRolesAsync(user!));

        var permission = ClaimService.RoleClaims.First();
        // The role row has to be ticked before "Bearbeiten" opens its permissions.
        page.FindAll("#role-grid tr").First(r => r.TextContent.Trim() == "User").QuerySelector("input")!.Change(true);
        Button(page, "Bearbeiten").Click();
        // The permission is found by its localized caption, so renaming that text breaks this
        // lookup.
        var box = page.FindAll(".dxbl-listbox label").First(l => l.TextContent.Trim() == permission.LocalizedName).QuerySelector("input")!;
        // The box must be editable for the "User" role, or the change below would prove nothing.
        Assert.False(box.HasAttribute("disabled"));
        // The current state is flipped rather than set to a fixed value, so the test holds
        // whatever an earlier run left behind.
        var had = box.HasAttribute("checked");
        box.Change(!had);
        Button(page, "Speichern").Click();
        var claims = await App.Get<RoleService>().GetClaimsAsync((await App.Get<RoleService>().GetByNameAsync("User"))!);
        // The claim is present exactly when the box was unticked before.
        Assert.Equal(!had, claims.Any(c => c.Value == permission.Value));
    }

    [Fact]
    public void Location_is_added()
    {
        var page = Render<LocationListPage>();
        Button(page, "Neu").Click();
        Field(page, "Name").Change(Name);
        // Name is "S" plus hex digits, so its first five characters form a short code such as
        // "S3fa9".
        Field(page, "Kürzel").Change(Name[..5]);
        // The edit form is submitted directly instead of through its button.
        page.Find(".dxbl-grid-edit-form form").Submit();
        Assert.Contains(App.Get<ApplicationDbContext>().Locations, l => l.Name == Name);
    }

    [Fact]
    public void Visitor_type_is_saved_with_a_document()
    {
        // The document is added before rendering so the page lists it among the documents to
        // choose.
        var document = App.Add(new Document { Name = Name, Type = DocumentType.SignSafetyInstructions, ValidityTime = 365 });
        var page = Render<EditAttendeeTypePage>();
        Field(page, "Name").Change(Name);
        var layout = Field(page, "Ausweislayout", "select");
        // The last layout option is taken, so no layout name is assumed.
        layout.Change(layout.QuerySelectorAll("option").Last().GetAttribute("value"));
        Button(page, "Dokumente").Click();
        page.FindAll("tr").First(r => r.TextContent.Contains(Name)).QuerySelector("input")!.Change(true);
        // Saving must be enabled once a name, a layout and a document are set.
        Assert.False(Button(page, "Speichern").HasAttribute("disabled"));
        page.Find("form").Submit();
        // A context of its own reads what was saved rather than the page's tracked entities.
        using var context = App.Db();
        // Exactly the one chosen document is linked.
        Assert.Equal([document.Id], context.AttendeeTypes.Where(t => t.Name == Name).SelectMany(t => t.Documents).Select(d => d.Id));
    }

    [Fact]
    public void Device_is_saved_within_the_quota_and_refused_past_it()
    {
        using var context = App.Db();
        // The quota leaves room for one device: with 3 devices it is 4, so after one save the
        // count reaches it.
        App.Get<LicenseStateProvider>().SetLicense(new AppLicense { QuantityDevices = context.Devices.Count() + 1 }, new ValidationResult());
        var page = Render<EditDevicePage>();
        Field(page, "Name").Change(Name);
        var location = Field(page, "Standort", "select");
        location.Change(location.QuerySelectorAll("option").Last().GetAttribute("value"));
        page.Find("form").Submit();
        Assert.Contains(context.Devices, d => d.Name == Name);
        // At the quota the page renders no form, which is how a further device is refused.
        Assert.Empty(Render<EditDevicePage>().FindAll("form"));
    }

    [Fact]
    public async Task Uploaded_document_file_is_listed_and_offered_for_download()
    {
        var document = App.Add(new Document { Name = Name, Type = DocumentType.SignSafetyInstructions });
        Directory.CreateDirectory(DocumentService.UploadsDir);
        // The file is already in the uploads folder before the upload event is raised, as if it
        // had just been stored.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Templates", "Documents", "form.frx"), Path.Combine(DocumentService.UploadsDir, Name + ".frx"));
        var page = Render<EditDocumentPage>(p => p.Add(x => x.Id, document.Id));
        // The document loads asynchronously, so the click is retried until the "Dateien" button
        // exists.
        page.WaitForAssertion(() => Button(page, "Dateien").Click());
        var upload = page.FindComponents<DxUpload>().First().Instance;
        // This raises the upload component's completion event by hand; the size given is 1.
        await page.InvokeAsync(() => upload.FileUploaded.InvokeAsync(new FileUploadEventArgs(new UploadFileInfo(Name + ".frx", 1))));
        // Single fails if the uploaded file were listed twice.
        var row = page.FindAll("tr").Single(r => r.TextContent.Contains(Name + ".frx"));
        Assert.False(row.QuerySelectorAll("button").Single(b => b.TextContent.Trim() == "Herunterladen").HasAttribute("disabled"));
    }

    [Fact]
    public void New_print_layout_opens_under_its_route_and_Neu_adds_another_as_the_only_default()
    {
        // Both files in the badge folder let the "Dateiname" select offer them.
        foreach (var file in new[] { Name + ".frx", Name + "b.frx" })
            File.WriteAllText(Path.Combine(AppHelpers.ServerFilesPath, "Reports", "Badges", file), "<Report/>");
        var navigation = Services.GetRequiredService<NavigationManager>();
        // Id 0 opens the page for a new layout.
        var page = Render<EditPrintLayoutPage>(p => p.Add(x => x.Id, 0));
        Field(page, "Name").Change(Name);
        Select(Field(page, "Dateiname", "select"), Name + ".frx");
        page.Find("form").Submit();
        // After the first save the page navigates to the new layout's route, whose last segment is
        // its id.
        var id = int.Parse(navigation.Uri.Split('/').Last());
        // This renders again with that id, so the next save edits the existing layout.
        page.Render(p => p.Add(x => x.Id, id));
        Field(page, "Name").Change(Name + "a");
        page.Find("form").Submit();
        // Saving an existing layout keeps its route.
        Assert.EndsWith($"/edit/printlayout/{id}", navigation.Uri);

        Button(page, "Neu").Click();
        Assert.EndsWith("/edit/printlayout/0", navigation.Uri);
        page.Render(p => p.Add(x => x.Id, 0));
        // A missing value attribute counts as empty.
        Assert.Equal("", Field(page, "Name").GetAttribute("value") ?? "");
        Field(page, "Name").Change(Name + "b");
        Select(Field(page, "Dateiname", "select"), Name + "b.frx");
        Field(page, "Standard").Change(true);
        page.Find("form").Submit();

        using var context = App.Db();
        try
        {
            // The rename changed the first layout rather than adding a third.
            Assert.Equal([Name + "a", Name + "b"], context.PrintLayouts.Where(l => l.Name.StartsWith(Name)).OrderBy(l => l.Id).Select(l => l.Name));
            Assert.Equal(Name + "a", context.PrintLayouts.Find(id)!.Name);
            // Marking the second layout "Standard" leaves it as the only default badge layout.
            Assert.Equal([Name + "b"], context.PrintLayouts.Where(l => l.IsDefault && l.Type == PrintLayoutType.Badge).Select(l => l.Name));
        }
        finally
        {
            // This runs even when an assertion fails and restores the shared database: the test's
            // layouts go, and "default_badge.frx" is the default again.
            context.PrintLayouts.Where(l => l.Name.StartsWith(Name)).ExecuteDelete();
            context.PrintLayouts.Where(l => l.FileName == "default_badge.frx").ExecuteUpdate(s => s.SetProperty(l => l.IsDefault, true));
        }
    }

    [Theory]
    [InlineData(typeof(ProfilePage), "Api-Tokens")]
    [InlineData(typeof(UserProfilePage), "Passwort")]
    [InlineData(typeof(PrinterListPage), "table")]
    [InlineData(typeof(EditPrintLayoutPage), "Layout")]
    [InlineData(typeof(EditDocumentPage), "Typ")]
    [InlineData(typeof(DeviceListPage), "table")]
    public async Task Page_renders(Type type, string expected)
    {
        var admin = await Admin();
        // Only UserProfilePage gets the admin's Id; the others render without parameters.
        var page = Render(builder => { builder.OpenComponent(0, type); if (type == typeof(UserProfilePage)) builder.AddAttribute(1, "Id", admin.Id); builder.CloseComponent(); });
        Assert.Contains(expected, page.Markup);
    }

    [Fact]
    public async Task Profile_shows_the_users_name() =>
        Assert.Equal((await Admin()).Name, Render<ProfilePage>().Find("#NA").GetAttribute("value"));

    [Fact]
    public async Task Profile_shows_the_permissions_by_name()
    {
        await Admin();
        var badges = Render<ProfilePage>().FindAll(".badge").Select(b => b.TextContent.Trim());
        // The admin sees every role permission, in the order RoleClaims lists them.
        Assert.Equal(ClaimService.RoleClaims.Select(c => c.LocalizedName), badges);
    }

    [Fact]
    public void Unknown_user_profile_says_so() =>
        Assert.Contains("Unbekanntes Benutzerprofil!", Render<UserProfilePage>(p => p.Add(x => x.Id, int.MaxValue)).Markup);

    [Fact]
    public async Task Profile_sign_out_loads_the_logout_address()
    {
        await Admin();
        Button(Render<ProfilePage>(), "Abmelden").Click();
        var navigation = Services.GetRequiredService<BunitNavigationManager>().History.Single();
        // ForceLoad makes the browser load the logout address from the server instead of routing
        // inside the app.
        Assert.Equal(("/Account/Logout", true), (navigation.Uri, navigation.Options.ForceLoad));
    }

    /// <summary>The signed-in user "admin" of the page tests, with a name.</summary>
    private async Task<ApplicationUser> Admin()
    {
        var users = App.Get<UserManager<ApplicationUser>>();
        var admin = await users.FindByNameAsync("admin");
        if (admin is null)
        {
            await users.CreateAsync(admin = new ApplicationUser { UserName = "admin", Name = "Anna Admin" }, "Secret#123");
            await users.AddToRoleAsync(admin, "Admin");
        }
        return admin;
    }
}
