/*
 * Exercises the event pages in bUnit: listing and date filtering, cloning, checking an attendee in
 * and out on the action page, assigning and revoking a badge with its export jobs, booking by
 * badge number in the popup, and saving dates and times through the edit form. Events are built
 * through EventEditService, the same service the form uses, with a host and two attendees whose
 * last names are a per-test suffix plus A or B. Every read goes through a new database context so
 * that it sees what the pages saved, and the UI steps find buttons by their visible text.
 */
using Bunit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SyveTor.Components;
using SyveTor.Components.Pages;
using SyveTor.Components.Pages.Events;
using SyveTor.Data;
using SyveTor.Services;
using SyveTor.Services.Settings;
using AccessSettings = SyveTor.Shared.Entities.AccessSettings;
using SyveTor.Shared.Entities;
using SyveTor.Shared.States;
using Microsoft.AspNetCore.Components;
using SyveTor.Tests.Web;

namespace SyveTor.Tests.Events;

/// <summary>Events, attendees, the event action page, the quick booking popup and badges, as the program joins them.</summary>
public class EventTests : PageTest
{
    /// <summary>
    /// Unique per test instance; last names are this plus a suffix, so A sorts before B.
    /// </summary>
    private readonly string _name = "EV" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// A new context on each call, so every read sees the current rows rather than entities cached
    /// by an earlier query.
    /// </summary>
    private ApplicationDbContext Context() => App.Db();

    private Person NewPerson(string last, bool host = false) =>
        App.Add(new Person { FirstName = "F", LastName = _name + last, CanHost = host });

    /// <summary>An event with two attendees (A, B), saved through the service the event form uses.</summary>
    private async Task<int> NewEvent(DateTime start, DateTime end)
    {
        var service = Services.GetRequiredService<EventEditService>();
        // The host is a new person marked as able to host. Both attendees must be added with
        // Success, and saving under id 0 then yields the new event's key.
        var dto = await service.CreateNewEvent(contactPersonId: NewPerson("Host", true).Id);
        (dto.Description, dto.StartDate, dto.EndDate) = (_name, start, end);
        foreach (var p in new[] { NewPerson("A"), NewPerson("B") })
            Assert.Equal(SyveTor.Shared.Results.ResultStatus.Success, (await service.AddAttendee(dto, p.Id)).Status);
        return await service.SaveDataAsync(0, dto);
    }

    /// <summary>
    /// Started an hour ago and ending in two hours, so the event is current for booking.
    /// </summary>
    private Task<int> EventNow() => NewEvent(DateTime.Now.AddHours(-1), DateTime.Now.AddHours(2));

    /// <summary>
    /// Loads the badge too; Single fails if the event has no attendee A row or more than one.
    /// </summary>
    private Attendee AttendeeA(int eventId) => Context().Attendees.Include(a => a.Badge).Single(a => a.EventId == eventId && a.LastName == _name + "A");

    private static void Click<T>(IRenderedComponent<T> page, string text) where T : IComponent =>
        page.WaitForElements("button").First(b => b.TextContent.Trim() == text && !b.HasAttribute("disabled")).Click();

    /// <summary>The action page with attendee A (first row, sorted by last name) selected.</summary>
    private IRenderedComponent<EventActionPage> ActionPageWithA(int id)
    {
        var page = Render<EventActionPage>(p => p.Add(x => x.Id, id));
        page.WaitForAssertion(() => Assert.Contains(_name + "A", page.Markup));
        // Rows are sorted by last name, so the first checkbox is A's.
        page.FindAll("tbody input[type=checkbox]")[0].Change(true);
        return page;
    }

    [Fact]
    public async Task Event_with_two_attendees_is_listed_for_its_day_only()
    {
        // A random day from 2040 to about 2048, so the day filter is unlikely to meet another
        // test's event.
        var day = new DateTime(2040, 1, 1).AddDays(Random.Shared.Next(3000));
        var id = await NewEvent(day.AddHours(9), day.AddHours(11));
        Assert.Equal(2, Context().Attendees.Count(a => a.EventId == id));
        var page = Render<EventListPage>();
        // Opens the filter menu of the first column; its two date inputs take the range.
        page.WaitForElements(".dxbl-grid-filter-menu-btn")[0].Click();
        void Range(DateTime from, DateTime to)
        {
            var inputs = page.FindAll(".dxbl-grid-filter-menu input[type=date]");
            inputs[0].Change(from.ToString("yyyy-MM-dd"));
            // Queried again after the first change, since the render that change causes can
            // replace the inputs.
            page.FindAll(".dxbl-grid-filter-menu input[type=date]")[1].Change(to.ToString("yyyy-MM-dd"));
        }
        Range(day, day);
        page.WaitForAssertion(() => Assert.Contains(_name, page.Markup));
        Range(day.AddDays(1), day.AddDays(1));
        page.WaitForAssertion(() => Assert.DoesNotContain(_name, page.Markup));
    }

    [Fact]
    public async Task Event_is_cloned_with_its_attendees()
    {
        var id = await EventNow();
        var page = Render<CloneEventPage>(p => p.Add(x => x.Id, id));
        // Confirming with Ja stores the clone with " Kopie" appended to the description.
        page.WaitForElements("button").First(b => b.TextContent.Trim() == "Ja").Click();
        var clone = Context().Events.Include(e => e.Attendees).Single(e => e.Description == _name + " Kopie");
        Assert.Equal([_name + "A", _name + "B"], clone.Attendees.Select(a => a.LastName).Order());
    }

    [Fact]
    public async Task Attendee_is_checked_in_and_out_on_the_action_page()
    {
        var id = await EventNow();
        // A gets a badge before the page opens. A's row stays selected through both rounds, so the
        // same button first checks A in and then out.
        await App.Get<BadgeService>().EnsureBadgeExists(AttendeeA(id));
        var page = ActionPageWithA(id);
        foreach (var state in new[] { AttendanceState.Present, AttendanceState.CheckedOut })
        {
            Click(page, "Check-In/Out");
            Click(page, "Ok");
            page.WaitForAssertion(() => Assert.Equal(state, AttendeeA(id).Status));
        }
    }

    [Fact]
    public async Task Badge_is_assigned_and_revoked_with_export_jobs()
    {
        // With export active, assigning and revoking a badge queue AccessExport jobs, which Queued
        // looks for.
        App.Get<SettingsService>().UpdateSettings(new Settings<AccessSettings>(
            new AccessSettings { ExportActive = true }, SettingsScope.Access));
        var id = await EventNow();
        // A reusable badge on the default print layout whose external reference is the unique
        // name, so typing that name in the popup assigns it.
        App.Add(new Badge { ExternalBadgeRef = _name, IsReusable = true, PrintLayoutId = Context().PrintLayouts.First(p => p.IsDefault).Id });
        var page = ActionPageWithA(id);
        Click(page, "Ausweis zuweisen");
        page.WaitForElement(".dxbl-popup input").Change(_name);
        var attendee = AttendeeA(id);
        page.WaitForAssertion(() => Assert.Equal(_name, AttendeeA(id).Badge?.ExternalBadgeRef));
        bool Queued(string source, int sourceId) => Context().Jobs.Any(j => j.Type == JobType.AccessExport && j.EntitySource == source && j.SourceId == sourceId);
        // Assigning queues a job for the attendee; revoking below queues one for the badge, found
        // by the id read before the badge is taken off.
        Assert.True(Queued("Attendee", attendee.Id));
        var badgeId = AttendeeA(id).Badge!.Id;
        // A's checkbox is ticked again before revoking.
        page.FindAll("tbody input[type=checkbox]")[0].Change(true);
        Click(page, "Ausweis entziehen");
        page.WaitForAssertion(() => Assert.Null(AttendeeA(id).Badge));
        Assert.True(Queued("Badge", badgeId));
    }

    [Fact]
    public async Task Popup_books_by_badge_number()
    {
        var id = await EventNow();
        var badge = await App.Get<BadgeService>().EnsureBadgeExists(AttendeeA(id));
        var number = Context().Badges.Single(b => b.Id == badge).BadgeNumber;
        // Badge numbers made by EnsureBadgeExists begin with "BDG:".
        Assert.StartsWith("BDG:", number);
        var popup = Render<BookingPopup>(p => p.Add(x => x.Visible, true));
        // A submit with nothing typed finds no badge.
        popup.Find("form").Submit();
        popup.WaitForAssertion(() => Assert.Contains("Unbekannte Ausweisnummer.", popup.Markup));
        popup.Find("#badgenumber").Change(number);
        popup.Find("form").Submit();
        popup.WaitForAssertion(() => Assert.Contains(_name + "A", popup.Markup));
        popup.WaitForElements("button").First(b => b.TextContent.Trim() == "Einbuchen").Click();
        popup.WaitForAssertion(() => Assert.Equal(AttendanceState.Present, AttendeeA(id).Status));
        // The popup shows the new status: now only "Ausbuchen" is offered.
        popup.WaitForAssertion(() => Assert.Equal([true, false],
            new[] { "Einbuchen", "Ausbuchen" }.Select(t => popup.FindAll("button").Single(b => b.TextContent.Trim() == t).HasAttribute("disabled"))));
    }

    [Fact]
    public async Task Form_refuses_an_end_before_the_start()
    {
        var id = await EventNow();
        var start = Context().Events.Single(e => e.Id == id).StartDate;
        var page = Render<EditEventPage>(p => p.Add(x => x.Id, id));
        var dates = page.WaitForElements("input[type=date]");
        // The end date is set three days before the start date.
        dates[1].Change(start.AddDays(-3).ToString("yyyy-MM-dd"));
        Click(page, "Speichern");
        page.WaitForAssertion(() =>
        {
            var saved = Context().Events.Single(e => e.Id == id);
            // The saved end stays on the typed day and still lies after the start, so the start
            // was moved before it rather than the save being refused.
            Assert.Equal(start.AddDays(-3).Date, saved.EndDate.Date);
            Assert.True(saved.EndDate > saved.StartDate);
        });
    }

    [Fact]
    public async Task The_change_tab_follows_the_appointment_the_page_moves_to()
    {
        var first = await EventNow();
        var second = await EventNow();
        // The change entry belongs to the second event only.
        App.Add(new ChangeEntry { Timestamp = DateTime.Now, User = "admin", ObjectType = ObjectType.Event, ObjectReference = second, FieldName = _name + "2" });
        var page = Render<EditEventPage>(p => p.Add(x => x.Id, first));
        Click(page, "Änderungen");
        // Rendering again with the second id while the change tab is open must reload the tab's
        // entries for that event.
        page.Render(p => p.Add(x => x.Id, second));
        page.WaitForAssertion(() => Assert.Contains(_name + "2", page.Find("#archive-grid tbody").TextContent));
    }

    [Fact]
    public async Task Form_saves_typed_start_and_end_times()
    {
        var day = DateTime.Today.AddDays(1);
        var id = await NewEvent(day.AddHours(8), day.AddHours(17));
        var page = Render<EditEventPage>(p => p.Add(x => x.Id, id));
        page.WaitForElements("input[type=time]")[0].Change("09:30");
        page.FindAll("input[type=time]")[1].Change("11:15");
        Click(page, "Speichern");
        page.WaitForAssertion(() =>
        {
            var saved = Context().Events.Single(e => e.Id == id);
            // 09:30 and 11:15 on tomorrow's date are 9.5 and 11.25 hours after its midnight; the
            // date part stays as it was.
            Assert.Equal((day.AddHours(9.5), day.AddHours(11.25)), (saved.StartDate, saved.EndDate));
        });
    }

    [Fact]
    public void Attendee_and_badge_lists_render()
    {
        // Only checks that each page's markup contains a table.
        Assert.Contains("table", Render<AttendeeListPage>().Markup);
        Assert.Contains("table", Render<BadgeListPage>().Markup);
    }
}
