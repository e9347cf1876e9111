/*
 * Checks repositories and the context factory directly against a SQLite database made fresh for
 * each test instance and disposed with it; no pages are involved. Helpers add people, an attendee
 * type with its own print layout, and events that share one client location created on first use.
 * The tests cover derived person fields, the users' location column, soft delete, the event date
 * filters, the choice of events for clean-up and the refusal of provider names.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Data.Helpers;
using SyveTor.Data.Repositories;
using SyveTor.Shared.AppSettings;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Tests.Data;

public class DataTests : IDisposable
{
    /// <summary>
    /// xUnit creates one instance per test, so every test starts on its own database, which Dispose
    /// releases.
    /// </summary>
    private readonly SqliteDb _db = new();

    public void Dispose() => _db.Dispose();

    private Person NewPerson(string first, string last) => _db.Add(new Person { FirstName = first, LastName = last });

    /// <summary>
    /// Created by the first NewEvent call and reused after it, so all events of a test sit at one
    /// location.
    /// </summary>
    private Location? _location;

    private AttendeeType NewType() =>
        _db.Add(new AttendeeType { Name = "Guest", DefaultLayout = new PrintLayout { Name = "Badge", FileName = "default_badge.frx" } });

    private Event NewEvent(DateTime start, DateTime end, Person contact, AttendeeType type) =>
        _db.Add(new Event { Description = "Visit", StartDate = start, EndDate = end, ContactPersonId = contact.Id, AttendeeTypeId = type.Id,
            LocationId = (_location ??= _db.Add(new Client { Name = "Site", Locations = { new Location { Name = "Main" } } }).Locations.Single()).Id });

    [Fact]
    public async Task Saving_a_person_fills_its_search_field_and_soundex()
    {
        var repository = new PersonRepository(_db.Factory);
        // Id 0 saves a new person and returns its key.
        var id = await repository.SaveEditDto(0, new PersonEditDto { FirstName = " Robert ", LastName = "Tymczak" }, "test");

        await using var context = _db.Factory.CreateDbContext();
        var person = await context.Persons.SingleAsync(p => p.Id == id);
        // The search field keeps the leading space of " Robert " and joins the two names with one
        // space. Soundex gives R163 for Robert (b=1, r=6, t=3) and T522 for Tymczak (m=5, c and z
        // both 2 and merged, k=2).
        Assert.Equal(" Robert Tymczak", person.SearchField);
        Assert.Equal(("R163", "T522"), (person.FirstNameSoundex, person.LastNameSoundex));
    }

    [Fact]
    public void Two_users_can_have_the_same_current_location()
    {
        var location = _db.Add(new Client { Name = "Site", Locations = { new Location { Name = "Main" } } }).Locations.Single();
        _db.Add(new ApplicationUser { UserName = "ann", CurrentLocationId = location.Id });
        _db.Add(new ApplicationUser { UserName = "bob", CurrentLocationId = location.Id });

        using var context = _db.Factory.CreateDbContext();
        // Both saves succeed and both users keep the same location.
        Assert.Equal(2, context.Users.Count(u => u.CurrentLocationId == location.Id));
    }

    [Fact]
    public async Task A_soft_deleted_company_leaves_the_lists()
    {
        var kept = _db.Add(new Company { Name = "Kept" });
        var gone = _db.Add(new Company { Name = "Gone" });
        var repository = new CompanyRepository(_db.Factory);

        // SoftDeleteAsync returns the number of companies it marked, which is one here.
        Assert.Equal(1, await repository.SoftDeleteAsync(gone.Id));

        await using var context = _db.Factory.CreateDbContext();
        // The default filter leaves the soft-deleted company out; the database holds only these
        // two.
        var names = repository.ApplyFilter(context.Companies, new CompanyFilter()).Select(c => c.Name).ToList();
        Assert.Equal(new[] { kept.Name }, names);
    }

    [Theory]
    [InlineData(DateFilterMode.Day, "2024-03-05", null, "span")]
    [InlineData(DateFilterMode.Week, null, null, "span,monday")]
    [InlineData(DateFilterMode.TimeSpan, "2024-03-04", "2024-03-06", "monday")]
    [InlineData(DateFilterMode.All, null, null, "span,monday,later")]
    public async Task The_event_list_filters_by_each_date_mode(DateFilterMode mode, string? start, string? end, string expected)
    {
        var contact = NewPerson("Ann", "Host");
        var type = NewType();
        // Labels by id: span runs from Sunday 3 to Tuesday 5 March, monday lies on the 4th and
        // later on the 20th, all in 2024.
        var events = new Dictionary<int, string>
        {
            [NewEvent(new(2024, 3, 3, 8, 0, 0), new(2024, 3, 5, 17, 0, 0), contact, type).Id] = "span",
            [NewEvent(new(2024, 3, 4, 8, 0, 0), new(2024, 3, 4, 17, 0, 0), contact, type).Id] = "monday",
            [NewEvent(new(2024, 3, 20, 8, 0, 0), new(2024, 3, 20, 9, 0, 0), contact, type).Id] = "later",
        };
        // Week 10 of 2024 runs from Monday 4 to Sunday 10 March.
        var filter = new EventFilter { DateFilterMode = mode, Year = 2024, WeekNumber = 10 };
        // Day on the 5th finds only span; Week 10 finds span and monday, with span counted
        // although it starts on Sunday the 3rd; TimeSpan from the 4th to the 6th finds only monday
        // and leaves span out although span runs into the range; All finds all three.
        if (start != null) filter.StartDate = DateTime.Parse(start);
        if (end != null) filter.EndDate = DateTime.Parse(end);

        await using var context = _db.Factory.CreateDbContext();
        // Ids map back to labels and both sides are sorted, so the order the filter returns does
        // not matter.
        var found = EventRepository.ApplyFilter(context, context.Events, filter).Select(e => e.Id).ToList()
            .Select(id => events[id]).Order();
        Assert.Equal(expected.Split(',').Order(), found);
    }

    [Fact]
    public async Task Clean_up_picks_events_ended_enough_days_ago_without_present_attendees()
    {
        var contact = NewPerson("Ann", "Host");
        var type = NewType();
        var old = NewEvent(DateTime.Today.AddDays(-10), DateTime.Today.AddDays(-10).AddHours(1), contact, type);
        var oldWithPresent = NewEvent(DateTime.Today.AddDays(-10), DateTime.Today.AddDays(-10).AddHours(1), contact, type);
        // This event ended just as long ago but has a present attendee, and neither call picks it.
        _db.Add(new Attendee { EventId = oldWithPresent.Id, PersonId = contact.Id, FirstName = "Ann", LastName = "Host", AttendeeTypeId = type.Id, Status = AttendanceState.Present });
        // Ended late yesterday: one day boundary back, although less than 24 hours ago.
        var yesterday = NewEvent(DateTime.Today.AddDays(-1), DateTime.Today.AddMinutes(-1), contact, type);
        // Today's event, ending tonight, is picked by neither call.
        NewEvent(DateTime.Today, DateTime.Today.AddHours(23), contact, type);

        var repository = new EventRepository(_db.Factory);
        // Five days back only the event from ten days ago qualifies, and one day back adds
        // yesterday's. The second list is sorted and compared with old before yesterday, which
        // relies on ids growing in the order the events were added.
        Assert.Equal(new[] { old.Id }, (await repository.LoadOlderThanAsync(5)).Select(e => e.Id));
        Assert.Equal(new[] { old.Id, yesterday.Id }, (await repository.LoadOlderThanAsync(1)).Select(e => e.Id).Order());
    }

    [Theory]
    [InlineData("oracle")]
    [InlineData("SQLite")]
    public void An_unknown_provider_name_is_refused(string provider) =>
        Assert.Throws<InvalidOperationException>(() => ContextFactory.BuildContext(new DbConfig { Provider = provider, DefaultConnection = "Data Source=x.db" }));
}
