using System.Net;
using System.Net.Http.Headers;
using Bunit;
using SyveTor.Components.Pages;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using SyveTor.Data;
using SyveTor.Services;
using SyveTor.Services.Settings;
using SyveTor.Shared.Entities;
using SyveTor.Shared.States;
using SyveTor.Tests.Web;

namespace SyveTor.Tests.Settings;

/// <summary>The settings page's tabs and the token page, as the program joins them.</summary>
public class SettingsPageTests : SettingsTest
{
    /// <summary>
    /// Maps each route index to its tab caption, so reordering the tabs breaks these cases.
    /// </summary>
    [Theory]
    [InlineData(0, "Besuchertypen")]
    [InlineData(1, "Dokumente")]
    [InlineData(2, "Drucklayouts")]
    [InlineData(3, "Felder")]
    [InlineData(4, "Mandant")]
    [InlineData(5, "E-Mail")]
    [InlineData(6, "Microsoft 365")]
    [InlineData(7, "Zutritt")]
    [InlineData(8, "Bereinigung")]
    [InlineData(9, "Api-Tokens")]
    public void Settings_tab_opens_by_route(int tab, string text) =>
        Assert.Equal(text, Render<SettingsPage>(p => p.Add(s => s.Tab, tab)).Find("[role=tab].active").TextContent.Trim());

    [Fact]
    public void Smtp_settings_are_saved_and_read_back()
    {
        var page = Render<SettingsPage>(p => p.Add(s => s.Tab, 5));
        // "SMTP" opens the section that holds the host field.
        Button(page, "SMTP").Click();
        Field(page, "Host").Change(Name);
        Button(page, "Speichern").Click();
        // The "Host" field is stored as SmtpServer.
        Assert.Equal(Name, App.Get<SettingsService>().GetSettings<SmtpSettings>().Value.SmtpServer);
    }

    [Fact]
    public void Free_field_is_renamed_and_activated()
    {
        var page = Render<SettingsPage>(p => p.Add(s => s.Tab, 3));
        // The first row of the free fields grid is selected for editing.
        page.Find("tbody input[type=checkbox]").Change(true);
        page.FindAll("button").First(b => b.TextContent.Trim() == "Bearbeiten").Click();
        Field(page, "Name").Change(Name);
        Field(page, "Aktiv").Change(true);
        page.Find(".dxbl-grid-edit-form form").Submit();
        Assert.True(App.Db().FieldDefinition.Single(f => f.Name == Name).IsActive);
    }

    /// <summary>Calls /api with the bearer token, through the program's pipeline.</summary>
    private async Task<HttpStatusCode> CallApi(string token) =>
        (await (await App.Serve()).SendAsync(new HttpRequestMessage(HttpMethod.Get, "/api/Application/GetHardwareId")
            { Headers = { Authorization = new AuthenticationHeaderValue("Bearer", token) } })).StatusCode;

    [Fact]
    public async Task Api_token_is_created_and_a_revoked_one_is_refused()
    {
        var page = Render<TokensPage>();
        Button(page, "Neu").Click();
        Field(page, "Name").Change(Name);
        page.Find(".dxbl-grid-edit-form form").Submit();
        // The token is shown in the alert after saving, and the wait covers the asynchronous
        // render.
        var token = page.WaitForElement(".alert-info span").TextContent.Trim();
        Assert.Equal(HttpStatusCode.OK, await CallApi(token));

        page.FindAll("tr").First(r => r.TextContent.Contains(Name)).QuerySelector("input[type=checkbox]")!.Change(true);
        Button(page, "Löschen").Click();
        Button(page, "Ja").Click();
        // After deletion the same token is refused.
        Assert.Equal(HttpStatusCode.Unauthorized, await CallApi(token));
    }

    [Fact]
    public async Task Access_tab_import_now_starts_the_import_job()
    {
        // The hosted service is started here so that "import now" has a worker to run the job.
        using var import = new AccessImportHostedService(App.Services, NullLogger<AccessImportHostedService>.Instance);
        await import.StartAsync(default);
        var state = App.Get<AccessImportStateProvider>();
        // Max over nullable ids gives null when no job exists, so that case reads as 0.
        int LastJob() => App.Get<ApplicationDbContext>().Jobs.Where(j => j.Type == JobType.AccessImport).Max(j => (int?)j.Id) ?? 0;
        var before = LastJob();

        Render<SettingsPage>(p => p.Add(s => s.Tab, 7)).Find("#importNowBtn").Click();
        // Polls for up to 250 × 20 ms = 5 s until a new job id exists and the import has stopped
        // running.
        for (var i = 0; (state.IsRunning || LastJob() == before) && i < 250; i++)
            await Task.Delay(20);
        Assert.True(LastJob() > before);
    }
}
