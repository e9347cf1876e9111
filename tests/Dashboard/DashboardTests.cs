/*
 * Drives the presence, evacuation, archive, change log, person control and log pages through bUnit
 * against the app's services and database. Data is set up directly or through the booking, block
 * and person control services, and each test then checks what the page shows or prints. Every test
 * tags its rows with a name unique to the test instance, so assertions find only their own rows
 * among whatever else the database holds. Waits retry an assertion because the pages load their
 * data asynchronously. The person control test also serves the app over HTTP and posts a door
 * event with a bearer token before it opens the console page.
 */
using Bunit;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using SyveTor.Components;
using SyveTor.Components.Pages;
using SyveTor.Components.Pages.PersonControl;
using SyveTor.Data;
using SyveTor.License;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.States;
using SyveTor.Shared.TransferObjects;
using SyveTor.Tests.Web;

using SyveTor.Tests.Reports;

namespace SyveTor.Tests.Dashboard;

/// <summary>Presence, evacuation, archive, person control and log pages, as the program joins them.</summary>
public class DashboardTests : PageTest
{
    /// <summary>
    /// Upper bound for every WaitForAssertion here; the assertion is retried on each render until
    /// it passes or this time runs out.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own suffix of eight hex
    /// digits, such as "Dash1a2b3c4d", and markup and queries match on it.
    /// </summary>
    private readonly string _name = "Dash" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>A person with a badge, checked in at the first location.</summary>
    private async Task CheckedIn()
    {
        // PrintLayoutId 1 and location 1 are relied on to exist already; App.Add returns the saved
        // badge, so its PersonId carries the new person's key.
        var badge = App.Add(new Badge { IsActive = true, PrintLayoutId = 1, Person = new Person { FirstName = "Ida", LastName = _name } });
        var result = await App.Get<BookingService>().CreatePersonBookingAsync(badge.PersonId!.Value, 1, Direction.In);
        // On failure the booking's messages, joined with ";", become the assert message.
        Assert.True(result.IsSuccess, string.Join(";", result.Messages));
    }

    [Fact]
    public async Task Dashboard_counts_present_and_expected_attendees_per_location()
    {
        // Client and location both carry the unique name, so the dashboard row can be found by it
        // whichever of the two the row shows.
        var location = App.Add(new Client { Name = _name, Locations = { new Location { Name = _name } } }).Locations.Single();
        var type = App.Add(new AttendeeType { Name = _name, DefaultLayoutId = 1 });
        // The event spans all of today, from midnight to 23:59:59, so it counts for today whatever
        // time the test runs.
        var visit = App.Add(new Event { Description = _name, AttendeeTypeId = type.Id, LocationId = location.Id, StartDate = DateTime.Today,
            EndDate = DateTime.Today.AddDays(1).AddSeconds(-1), ContactPerson = new Person { FirstName = "Host", LastName = _name } });
        var attendees = new[] { "A", "B" }.Select(n => App.Add(new Attendee { EventId = visit.Id, AttendeeTypeId = type.Id, FirstName = n, LastName = _name,
            Person = new Person { FirstName = n, LastName = _name } })).ToList();
        // Only attendee A is booked in at the event's location; B is not.
        Assert.True((await App.Get<BookingService>().CreateAttendeeBookingAsync(attendees[0].Id, location.Id, Direction.In)).IsSuccess);
        var page = Render<Home>();
        // The row is the single one containing the name; the four cells after its first must read
        // 1, 2, 0, 2 once one of the two attendees is present.
        page.WaitForAssertion(() => Assert.Equal(["1", "2", "0", "2"],
            page.FindAll("tr").Single(r => r.TextContent.Contains(_name)).QuerySelectorAll("td").Skip(1).Take(4).Select(c => c.TextContent.Trim())), Wait);
        // The greeting names the signed-in user by name, else by login name (other page tests may give "admin" a name).
        Assert.Contains($"Hallo, {App.Db().Users.SingleOrDefault(u => u.UserName == "admin")?.Name ?? "admin"}!", page.Markup);
    }

    [Fact]
    public async Task Presence_shows_checked_in_person_until_checked_out()
    {
        await CheckedIn();
        var page = Render<PresencePage>();
        page.WaitForAssertion(() => Assert.Contains(_name, page.Markup), Wait);
        // Selects the person's row, checks out through the page's button and confirms in the popup
        // footer; after that the name must vanish from the markup.
        page.FindAll("tr").First(r => r.TextContent.Contains(_name)).QuerySelector("input[type=checkbox]")!.Change(true);
        page.FindAll("button").First(b => b.TextContent.Contains("Check-Out")).Click();
        page.FindAll(".dxbl-popup-footer button").First(b => b.TextContent.Contains("Ok")).Click();
        page.WaitForAssertion(() => Assert.DoesNotContain(_name, page.Markup), Wait);
    }

    [Theory]
    [InlineData(typeof(EvacuationPage))]
    [InlineData(typeof(EvacuationListPopup))]
    public async Task Evacuation_pdf_lists_the_present_person(Type component)
    {
        await CheckedIn();
        // The popup is given Visible = true and the page gets no parameters; 0 and 1 are the
        // render tree's sequence numbers.
        var page = Render(b => { b.OpenComponent(0, component); if (component == typeof(EvacuationListPopup)) b.AddAttribute(1, "Visible", true); b.CloseComponent(); });
        // Kept inside WaitForAssertion so the change is retried until the select has rendered; the
        // option with value 0 is chosen.
        page.WaitForAssertion(() => page.Find("select").Change("0"), Wait);
        page.FindAll("button").First(b => b.TextContent.Trim() == "Drucken").Click();
        // Printing opens the PDF through the JavaScript open call that bUnit's JSInterop records,
        // and exactly one such call is expected.
        page.WaitForAssertion(() => Assert.Single(JSInterop.Invocations["open"]), Wait);
        var url = (string)JSInterop.Invocations["open"][0].Arguments[0]!;
        // The URL's file name is looked up in the server's temp folder, and the PDF text must list
        // the person as last name, comma, first name.
        Assert.Contains($"{_name}, Ida", Pdf.Text(Path.Combine(AppHelpers.ServerTempPath, Path.GetFileName(url))));
    }

    [Fact]
    public async Task Archive_shows_a_block_entry_under_its_filter()
    {
        var person = App.Add(new Person { FirstName = "Ida", LastName = _name });
        // Blocking writes the archive entry this test looks for, with user admin and a reason
        // containing the name.
        await App.Get<BlockService>().BlockPersonAsync(person.Id, "reason " + _name, "admin");
        var page = Render<ActivityLogPage>();
        page.Find(".card input[type=text]").Change(_name);
        // Picks an option of the first select by its visible text and sets the select to that
        // option's value attribute.
        void Action(string text) => page.FindAll("select")[0].Change(page.FindAll("select")[0].QuerySelectorAll("option").First(o => o.TextContent == text).GetAttribute("value"));
        Action("Gesperrt");
        page.WaitForAssertion(() => Assert.Contains("reason " + _name, page.Find("#archive-grid tbody").TextContent), Wait);
        // Under this other option the same search must find nothing with the name.
        Action("Eingang");
        page.WaitForAssertion(() => Assert.DoesNotContain(_name, page.Find("#archive-grid tbody").TextContent), Wait);
    }

    [Fact]
    public void Change_log_search_text_leaves_only_the_matching_entry()
    {
        // Two entries whose field names differ only in the last letter, so a search for the A one
        // must drop the B one.
        foreach (var field in new[] { "A", "B" })
            App.Add(new ChangeEntry { Timestamp = DateTime.Now, User = "admin", FieldName = _name + field });
        var page = Render<ChangeLogPage>();
        page.WaitForAssertion(() => Assert.Contains(_name + "B", page.Find("#archive-grid tbody").TextContent), Wait);
        page.Find(".card input[type=text]").Change(_name + "A");
        page.WaitForAssertion(() => Assert.DoesNotContain(_name + "B", page.Find("#archive-grid tbody").TextContent), Wait);
        Assert.Contains(_name + "A", page.Find("#archive-grid tbody").TextContent);
    }

    [Fact]
    public async Task Change_log_keeps_the_users_sort_when_shown_again()
    {
        // B is a minute newer than A: before any sort B is the first row, and after sorting by the
        // Feld column A is.
        App.Add(new ChangeEntry { Timestamp = DateTime.Now, User = "admin", FieldName = _name + "B" });
        App.Add(new ChangeEntry { Timestamp = DateTime.Now.AddMinutes(-1), User = "admin", FieldName = _name + "A" });
        var page = Render<ChangeLogPage>();
        page.Find(".card input[type=text]").Change(_name);
        page.WaitForAssertion(() => Assert.Contains(_name + "B", page.Find("#archive-grid tbody tr").TextContent), Wait);
        page.FindAll("#archive-grid th").First(th => th.TextContent.Trim() == "Feld").Click();
        page.WaitForAssertion(() => Assert.Contains(_name + "A", page.Find("#archive-grid tbody tr").TextContent), Wait);
        // The components are disposed and the page is rendered anew; A is still first, so the
        // chosen sort outlives the component.
        await DisposeComponentsAsync();

        var again = Render<ChangeLogPage>();
        again.WaitForAssertion(() => Assert.Contains(_name + "A", again.Find("#archive-grid tbody tr").TextContent), Wait);
    }

    [Fact]
    public async Task A_posted_door_event_shows_on_the_person_control_console()
    {
        // An earlier entry that fails (blocked person), before the posted one that books.
        App.Add(new Badge { IsActive = true, PrintLayoutId = 1, ExternalBadgeRef = "B" + _name, Person = new Person { FirstName = "Barred", LastName = _name, IsBlocked = true } });
        // The entry for the blocked person goes in through the service first, before any HTTP
        // call.
        await App.Get<PersonControlService>().AddEntryAsync(new ExternalBookingDto { Direction = Direction.In, ExternalBadgeRef = "B" + _name, Sender = "door", CreateDate = DateTime.Now, LocationId = 1 });
        App.Add(new Badge { IsActive = true, PrintLayoutId = 1, ExternalBadgeRef = _name, Person = new Person { FirstName = "Ida", LastName = _name } });
        var users = App.Get<UserManager<ApplicationUser>>();
        var user = new ApplicationUser { UserName = _name };
        // A new user in the Admin role, whose name and password get a token from /api/token; the
        // token is the Data of the response.
        Assert.True((await users.CreateAsync(user, "Pa$$w0rd-" + _name)).Succeeded);
        await users.AddToRoleAsync(user, "Admin");
        var client = await App.Serve();
        var token = await client.PostAsJsonAsync("/api/token", new GenerateTokenApiDto { UserName = _name, Password = "Pa$$w0rd-" + _name, TokenName = "door" });
        var body = await token.Content.ReadFromJsonAsync<ApiResponse<string>>();
        var doorEvent = new ExternalBookingDto { Direction = Direction.In, ExternalBadgeRef = _name, Sender = "door", CreateDate = DateTime.Now, LocationId = 1 };
        // Without the bearer header the same post is answered with 401.
        Assert.Equal(System.Net.HttpStatusCode.Unauthorized, (await client.PostAsJsonAsync("/api/personcontrol", doorEvent)).StatusCode);
        using var post = new HttpRequestMessage(HttpMethod.Post, "/api/personcontrol")
        {
            Headers = { Authorization = new AuthenticationHeaderValue("Bearer", body!.Data) },
            Content = JsonContent.Create(doorEvent),
        };
        var response = await client.SendAsync(post);
        // The response body serves as the failure message.
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        // The console is shown under a full licence with the person control module; the licence is
        // reset in finally, so it does not outlive the test even when an assertion fails.
        var license = new AppLicense { Edition = LicenseEdition.Full };
        license.AddModule(ApplicationModule.PersonControl);
        App.Get<LicenseStateProvider>().SetLicense(license, new FluentValidation.Results.ValidationResult());
        try
        {
            // The toast container is rendered alongside the page so that toasts the page raises
            // show up in its markup.
            var toasts = Render<ToastContainer>();
            // Id 1 matches the LocationId of both posted entries.
            var page = Render<PersonControlPage>(p => p.Add(c => c.Id, 1));
            page.WaitForAssertion(() => Assert.Contains(_name, page.Markup), Wait);
            // Checking all entries reports the failed one although the last one was booked.
            page.FindAll("button").First(b => b.TextContent.Trim() == "Bestätigen").Click();
            toasts.WaitForAssertion(() => Assert.Contains("Die Person ist gesperrt", toasts.Markup), Wait);
        }
        finally
        {
            App.SetLicense();
        }
    }

    [Fact]
    public void Log_trims_entries_older_than_30_days()
    {
        // One entry just past the 30-day limit and one just inside it.
        foreach (var days in new[] { 31, 29 })
            App.Add(new LogEntry { Timestamp = DateTime.Now.AddDays(-days), Message = $"{_name} {days}", Level = "Information" });
        var page = Render<Log>();
        page.FindAll("button").First(b => b.TextContent.Contains("Aufräumen")).Click();
        // The context is made once and queried anew on each retry; comparing only messages that
        // start with the name keeps other rows out.
        using var context = App.Db();
        page.WaitForAssertion(() => Assert.Equal([$"{_name} 29"], context.Log.Where(l => l.Message.StartsWith(_name)).Select(l => l.Message).ToList()), Wait);
    }
}
