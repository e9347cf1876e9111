/*
 * Exercises the web program end to end against the one shared TestApp, over HTTP and through its
 * services. Every test builds its own users and records with Guid-based names, because all tests
 * share one database and one running server. ClientWithToken sets a valid licence, starts the
 * server and returns a separate client carrying a bearer token for a fresh admin; Data checks that
 * a response succeeded and unwraps its "data" field. The licence the app holds is shared as well,
 * so each test that needs one sets it first rather than relying on test order.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using FluentValidation.Results;
using IdentityManagement.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using SyveTor.Controllers;
using SyveTor.License;
using SyveTor.Middlewares;
using SyveTor.Models;
using SyveTor.Services;
using SyveTor.Services.LdapAuthentication;
using SyveTor.Shared.Entities;
using SyveTor.Shared.States;

namespace SyveTor.Tests.Web;

/// <summary>The web program's pipeline and API, as Startup joins them.</summary>
public class WebAppTests
{
    private readonly TestApp _app = TestApp.Shared;

    /// <summary>
    /// Builds an admin client: sets a valid licence, creates a fresh admin user and exchanges its
    /// credentials at /api/token for a bearer token.
    /// </summary>
    private async Task<HttpClient> ClientWithToken()
    {
        _app.SetLicense();
        var client = await _app.Serve();
        // "api" plus 32 hex digits, cut to 12 characters, leaves "api" and 9 hex digits, e.g.
        // "api3f9a0c2b1".
        var name = $"api{Guid.NewGuid():N}"[..12];
        var users = _app.Get<UserManager<ApplicationUser>>();
        var user = new ApplicationUser { UserName = name };
        Assert.True((await users.CreateAsync(user, "Secret-123")).Succeeded);
        await users.AddToRoleAsync(user, ApplicationRole.ADMIN);

        // A wrong password must give 400 before the real request is tried.
        var wrong = await client.PostAsJsonAsync("/api/token", new { UserName = name, Password = "wrong", TokenName = "t" });
        Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);

        var response = await client.PostAsJsonAsync("/api/token", new { UserName = name, Password = "Secret-123", TokenName = "t" });
        // The token response has the form {"data": "<token>"}.
        var token = (string)(await response.Content.ReadFromJsonAsync<JsonObject>())!["data"]!;
        // A new client, so the token never reaches the shared one from Serve, which other checks
        // use without authorisation.
        return new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
        {
            BaseAddress = client.BaseAddress, DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", token) }
        };
    }

    private static async Task<JsonNode?> Data(HttpResponseMessage response)
    {
        // The message carries status and body, so a failed call shows why.
        Assert.True(response.IsSuccessStatusCode, $"{response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return (await response.Content.ReadFromJsonAsync<JsonObject>())!["data"];
    }

    [Fact]
    public async Task A_name_ending_with_the_directory_domain_signs_in_against_the_directory_only()
    {
        // "ldap" plus 8 hex digits, then the directory domain, so the name ends with
        // "@syvetor.test".
        var name = $"ldap{Guid.NewGuid():N}"[..12] + "@syvetor.test";
        var users = _app.Get<UserManager<ApplicationUser>>();
        var user = new ApplicationUser { UserName = name };
        Assert.True((await users.CreateAsync(user, "Secret-123")).Succeeded);
        await users.AddToRoleAsync(user, ApplicationRole.ADMIN);
        // No directory listens on port 1 of the loopback address.
        LoginService Login(string domain)
        {
            var services = _app.Services.CreateScope().ServiceProvider;
            var ldap = Options.Create(new LdapConfiguration { Path = "127.0.0.1:1", UserDomainName = domain });
            // ActivatorUtilities takes the given options and LDAP service in place of registered
            // ones and fills the other constructor arguments from the scope.
            return ActivatorUtilities.CreateInstance<LoginService>(services, ldap, ActivatorUtilities.CreateInstance<LdapAuthenticationService>(services, ldap));
        }

        // The name does not end with "@other.test", so the local password store decides and
        // accepts the password.
        Assert.True((await Login("@other.test").LogInAsync(new LoginModel { Username = name, Password = "Secret-123" })).Succeeded);
        var model = new LoginModel { Username = name, Password = "Secret-123" };
        // The name ends with the configured domain, so only the unreachable directory is asked,
        // and the login fails although the local password is right.
        Assert.False((await Login("@syvetor.test").LogInAsync(model)).Succeeded);
        // The error is written onto the model passed in, which is why the model is kept in a
        // variable.
        Assert.Equal("Der Benutzername oder das Password ist falsch.", model.Error);
    }

    [Fact]
    public async Task Without_a_licence_pages_go_to_the_licence_page_and_the_api_refuses()
    {
        var client = await _app.Serve();
        // A validation result holding a failure makes the licence invalid for every following
        // request.
        _app.Get<LicenseStateProvider>().SetLicense(new AppLicense(), new ValidationResult([new ValidationFailure("", "Lizenzdatei nicht gefunden.")]));

        var page = await client.GetAsync("/persons");
        // Redirects are not followed by the shared client, so the Location header can be checked
        // directly.
        Assert.Equal((HttpStatusCode.Redirect, "/LicenseError"), (page.StatusCode, page.Headers.Location?.OriginalString));
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/api/application/getversion")).StatusCode);
        // The licence page itself must stay reachable, or the redirect would loop.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/LicenseError")).StatusCode);
    }

    [Fact]
    public async Task A_token_lets_a_client_keep_persons_and_companies_and_check_in()
    {
        var api = await ClientWithToken();

        // Creating a company returns its new Id in "data".
        var companyId = (int)(await Data(await api.PostAsJsonAsync("/api/company", new { Name = $"Acme {Guid.NewGuid():N}" })))!;
        Assert.NotNull(await Data(await api.GetAsync($"/api/company/{companyId}")));
        // The route names the company to update: a body without an Id renames it, it adds none.
        var renamed = $"Acme {Guid.NewGuid():N}";
        await Data(await api.PutAsJsonAsync($"/api/company/{companyId}", new { Name = renamed }));
        Assert.Equal(renamed, (string)(await Data(await api.GetAsync($"/api/company/{companyId}")))!["name"]!);
        // Exactly one company carries the new name, and it is the original Id, so the PUT added no
        // row.
        Assert.Equal([companyId], _app.Db().Companies.Where(c => c.Name == renamed).Select(c => c.Id).ToList());

        var personId = (int)(await Data(await api.PostAsJsonAsync("/api/person", new { FirstName = "Ann", LastName = "Api", CompanyId = companyId })))!;
        Assert.Equal("Api", (string)(await Data(await api.GetAsync($"/api/person/{personId}")))!["lastName"]!);
        // Block and unblock must each succeed on their own.
        await Data(await api.PostAsJsonAsync($"/api/person/block/{personId}", new { Reason = "audit" }));
        await Data(await api.PostAsJsonAsync($"/api/person/unblock/{personId}", new { Reason = "done" }));

        var badge = CheckInData(personId);
        var checkIn = await api.PostAsJsonAsync("/api/checkin", new { ExternalBadgeRef = badge.BadgeNumber, LocationId = badge.LocationId });
        var answer = await checkIn.Content.ReadAsStringAsync();
        // Check-in success is judged by the response text, not only by the status code.
        Assert.True(answer.Contains(": Checkin"), answer);

        await Data(await api.PostAsJsonAsync($"/api/company/block/{companyId}", new { Reason = "audit" }));
        await Data(await api.DeleteAsync($"/api/person/{personId}"));
        await Data(await api.DeleteAsync($"/api/company/{companyId}"));
        // The shared client sends no token, so the API answers 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await (await _app.Serve()).GetAsync($"/api/person/{personId}")).StatusCode);
    }

    [Fact]
    public async Task A_superuser_sees_the_tools_and_opens_the_jobs()
    {
        // Sets a valid licence because the licence test may have left an invalid one.
        _app.SetLicense();
        var name = $"su{Guid.NewGuid():N}"[..12];
        var users = _app.Get<UserManager<ApplicationUser>>();
        var user = new ApplicationUser { UserName = name };
        Assert.True((await users.CreateAsync(user, "Secret-123")).Succeeded);
        await users.AddToRoleAsync(user, Roles.Superuser);

        // A default handler follows redirects and keeps cookies, so the sign-in cookie reaches the
        // redirected request.
        var browser = new HttpClient { BaseAddress = (await _app.Serve()).BaseAddress };
        // The returned key lets GET /login sign the user in without a password and redirect to
        // ReturnUrl.
        var key = LoginMiddleware<ApplicationUser>.AnnounceLogin(new LoginModel { Username = name, ReturnUrl = "/jobs" });
        var jobs = await browser.GetAsync($"/login?key={key}");
        // RequestMessage belongs to the last request after redirects, so its path shows where the
        // sign-in ended.
        Assert.Equal("/jobs", jobs.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains("Tools", await jobs.Content.ReadAsStringAsync());
    }

    [Fact]
    public void A_report_template_the_program_copied_is_downloaded()
    {
        // Calls the controller directly; the template must exist on disk at this relative path.
        var file = Assert.IsType<FileStreamResult>(new DownloadController().DownloadFile("Reports/Invite/default_invitation.frx"));
        using var reader = new StreamReader(file.FileStream);
        Assert.Contains("<Report", reader.ReadToEnd());
    }

    [Fact]
    public async Task The_welcome_screen_feed_names_the_event_its_contact_and_participants()
    {
        var api = await ClientWithToken();
        // Adds the module to the licence that ClientWithToken set.
        _app.Get<LicenseStateProvider>().License.AddModule(ApplicationModule.WelcomeScreen);
        // "T" plus 19 hex digits makes a 20-character name.
        var type = _app.Add(new AttendeeType { Name = $"T{Guid.NewGuid():N}"[..20], DefaultLayoutId = 1 });
        // After SaveChanges the nested location carries its generated Id.
        var location = _app.Add(new Client { Name = $"C{Guid.NewGuid():N}", Locations = { new Location { Name = "Main" } } }).Locations.Single();
        var host = _app.Add(new Person { FirstName = "Eva", LastName = "Host" });
        var guest = _app.Add(new Person { FirstName = "Tom", LastName = "Guest", Company = new Company { Name = $"Acme {type.Name}" } });
        var visit = _app.Add(new Event { Description = $"Feed {type.Name}", ContactPersonId = host.Id, AttendeeTypeId = type.Id, LocationId = location.Id,
            StartDate = DateTime.Now, EndDate = DateTime.Now.AddHours(1), Attendees = { new Attendee { PersonId = guest.Id, AttendeeTypeId = type.Id, LastName = "Guest" } } });

        // The database holds events from other tests too, so the event is found by its Id.
        var feed = (await Data(await api.GetAsync("/api/wesual/15")))!["events"]!.AsArray().Single(e => (int)e!["id"]! == visit.Id)!;
        // The contact's name reads as first name, space, last name.
        Assert.Equal((visit.Description, "Eva Host"), ((string)feed["name"]!, (string)feed["contact"]!["name"]!));
        var participant = feed["participants"]!.AsArray().Single()!;
        Assert.Equal(("Tom Guest", $"Acme {type.Name}"), ((string)participant["name"]!, (string)participant["company"]!["name"]!));
    }

    /// <summary>An event of today with the person as attendee holding a badge.</summary>
    private (string BadgeNumber, int LocationId) CheckInData(int personId)
    {
        var type = _app.Add(new AttendeeType { Name = $"T{Guid.NewGuid():N}"[..20], DefaultLayoutId = 1 });
        var location = _app.Add(new Client { Name = $"C{Guid.NewGuid():N}", Locations = { new Location { Name = "Main" } } }).Locations.Single();
        var host = _app.Add(new Person { FirstName = "Host", LastName = "Api" });
        // Today until tomorrow spans the current time, so the event counts as an event of today.
        var visit = _app.Add(new Event { Description = "Visit", ContactPersonId = host.Id, AttendeeTypeId = type.Id, LocationId = location.Id,
            StartDate = DateTime.Today, EndDate = DateTime.Today.AddDays(1) });
        var attendee = _app.Add(new Attendee { EventId = visit.Id, PersonId = personId, AttendeeTypeId = type.Id, FirstName = "Ann", LastName = "Api" });
        var badge = _app.Add(new Badge { AttendeeId = attendee.Id, PersonId = personId, IsActive = true, PrintLayoutId = 1 });
        // The badge number is read back from the saved entity, as the test never sets it.
        return (badge.BadgeNumber, location.Id);
    }
}
