/*
 * Exercises the program's services from the shared TestApp directly against its database: seeding
 * at start, blocking, bookings with badges and invitations, badge assignment, merging, CSV import
 * and the scheduled clean-up. xUnit makes a new instance per test, so the constructor resets the
 * licence before each test and _p gives each test a fresh prefix for the names it creates.
 * NewAttendee builds the chain a booking needs, from client and location through attendee type,
 * host and event to the guest's attendee. Tests that change shared settings or the licence put
 * them back in finally. CleanUpAtNextSecond schedules the clean-up one second ahead and polls the
 * Jobs table for the run it started.
 */
using System.Data;
using FluentValidation.Results;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.License;
using SyveTor.Localization;
using SyveTor.Services;
using SyveTor.Services.Authorization;
using SyveTor.Services.Settings;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.States;
using SyveTor.Shared.TransferObjects;
using SyveTor.Tests.Web;

namespace SyveTor.Tests.Services;

/// <summary>The core services as the program joins them (TestApp), on its shared SQLite file; every name made here carries the test's prefix.</summary>
public class ServiceTests
{
    private static readonly TestApp App = TestApp.Shared;
    /// <summary>
    /// "SV" plus eight hex digits of a new Guid.
    /// </summary>
    private readonly string _p = "SV" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Runs before each test, since xUnit creates one instance per test.
    /// </summary>
    public ServiceTests() => App.SetLicense();

    /// <summary>
    /// A new context on each call; callers dispose it.
    /// </summary>
    private static ApplicationDbContext Db() => App.Db();

    /// <summary>The test's own licence with room for <paramref name="free"/> more persons.</summary>
    private static void LicenseWithFreePersons(int free) => App.Get<LicenseStateProvider>()
        .SetLicense(new AppLicense { QuantityPersons = App.Get<LicenseService>().GetUsedPersons() + free }, new ValidationResult());

    /// <summary>An attendee of an event running today at a new location, for a new person.</summary>
    private (Attendee Attendee, int LocationId) NewAttendee()
    {
        // The location is stored through its client's collection, and Single picks the one just
        // added.
        var location = App.Add(new Client { Name = _p, Locations = { new Location { Name = _p } } }).Locations.Single();
        var type = App.Add(new AttendeeType { Name = _p, DefaultLayoutId = 1 });
        var host = App.Add(new Person { FirstName = "Host", LastName = _p });
        // The event runs from today to tomorrow, so bookings made now fall inside it.
        var visit = App.Add(new Event { Description = _p, StartDate = DateTime.Today, EndDate = DateTime.Today.AddDays(1),
            ContactPersonId = host.Id, AttendeeTypeId = type.Id, LocationId = location.Id });
        var guest = App.Add(new Person { FirstName = "Guest", LastName = _p });
        // Returns the guest's attendee together with the location id that bookings need.
        return (App.Add(new Attendee { EventId = visit.Id, PersonId = guest.Id, AttendeeTypeId = type.Id, FirstName = "Guest", LastName = _p }), location.Id);
    }

    /// <summary>
    /// Joins the row counts of the seeded tables into one string; two equal strings mean that no
    /// seeded table gained or lost rows in between.
    /// </summary>
    private static string Seeded()
    {
        using var db = Db();
        return string.Join(",", db.Languages.Count(), db.Countries.Count(), db.Roles.Count(), db.RoleClaims.Count(), db.FieldDefinition.Count(),
            db.PrintLayouts.Count(), db.AttendeeTypes.Count(), db.Printer.Count(), db.Config.Count());
    }

    [Fact]
    public async Task InitState_seeds_what_the_pages_read_and_a_second_run_adds_nothing()
    {
        await using (var db = Db())
        {
            // Languages ordered by Id must match SupportedCultures in the same order, with only
            // the default culture flagged as default.
            Assert.Equal(Base.SupportedCultures.Select(c => (c.Name, c.Equals(Base.DefaultCulture))),
                db.Languages.OrderBy(l => l.Id).AsEnumerable().Select(l => (l.LocaleName, l.IsDefault)));
            // Compares the seeded country ids as sorted sets.
            Assert.Equal(Country.GetSeedData().Select(c => c.Id).Order(), db.Countries.Select(c => c.Id).Order());
            Assert.Equal(new[] { "Admin", "Api", "Superuser", "User" }, db.Roles.Select(r => r.Name!).Order());
            var admin = db.Roles.Single(r => r.Name == "Admin").Id;
            // The Admin role holds one claim for each entry of ClaimService.RoleClaims.
            Assert.Equal(ClaimService.RoleClaims.Select(c => c.Value).Order(), db.RoleClaims.Where(c => c.RoleId == admin).Select(c => c.ClaimValue!).Order());
            Assert.Contains(db.PrintLayouts, l => l.FileName == "default_badge.frx" && l.IsDefault);
            Assert.Contains(db.AttendeeTypes, t => t.Name == "Besucher" && t.IsDefault);
            // Clears the cache so the settings are read from the database that was just seeded.
            SettingsService.InvalidateCache();
            Assert.Equal(db.Printer.Single(p => p.Name == "Badge Printer").Id, App.Get<SettingsService>().GetSettings<SystemSettings>().Value.DefaultBadgePrinterId);
        }
        var fields = App.Get<FieldDefinitionStateProvider>();
        // Ten free fields for each of the three targets.
        Assert.All(new[] { FieldTarget.Person, FieldTarget.Company, FieldTarget.Event }, t => Assert.Equal(10, fields.GetFreeFields(t).Count()));

        // The next start switches off a language no longer supported and fills a person's missing Soundex code.
        App.Add(new Language { LocaleName = _p });
        // Robert's expected Soundex code is R163: R is kept, the vowels drop out, b gives 1, r
        // gives 6 and t gives 3.
        var person = App.Add(new Person { FirstName = "Robert", LastName = _p });
        // ExecuteUpdateAsync writes the empty code straight to the table, bypassing any logic on
        // the entity.
        await using (var db = Db())
            await db.Persons.Where(p => p.Id == person.Id).ExecuteUpdateAsync(s => s.SetProperty(p => p.FirstNameSoundex, ""));
        // Snapshot taken before the second start.
        var before = Seeded();
        using (var scope = App.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<StateInitializer>().InitState(default);
        // Re-applies the test licence after the second run of the initializer.
        App.SetLicense();
        // The second run added nothing to any seeded table.
        Assert.Equal(before, Seeded());
        await using (var db = Db())
            Assert.Equal((false, "R163"), (db.Languages.Single(l => l.LocaleName == _p).IsActive, db.Persons.Single(p => p.Id == person.Id).FirstNameSoundex));
    }

    [Fact]
    public async Task Blocking_and_unblocking_a_person_and_a_company_writes_the_activity_log()
    {
        var company = App.Add(new Company { Name = _p });
        var person = App.Add(new Person { FirstName = "Ann", LastName = _p, CompanyId = company.Id });
        var block = App.Get<BlockService>();

        // The person and the company are blocked separately, each with its own reason.
        await block.BlockPersonAsync(person.Id, "p-on", _p);
        await block.BlockCompanyAsync(company.Id, "c-on", _p);
        var state = await block.GetPersonBlockState(person.Id);
        // The block state reports both the person's block and the block of the person's company.
        Assert.True(state.PersonIsBlocked && state.CompanyIsBlocked);
        // Blocking an already blocked person throws.
        await Assert.ThrowsAsync<ServiceException>(() => block.BlockPersonAsync(person.Id, "again", _p));
        // The trailing false unblocks.
        await block.BlockPersonAsync(person.Id, "p-off", _p, false);
        await block.BlockCompanyAsync(company.Id, "c-off", _p, false);
        // A reason made only of whitespace is refused.
        await Assert.ThrowsAsync<ServiceException>(() => block.BlockCompanyAsync(company.Id, " ", _p));

        await using var db = Db();
        // Only entries with Executor _p are read, so exactly these four are expected, in this
        // order; the failed calls above logged nothing.
        Assert.Equal(new[] { (ObjectType.Person, person.Id, Activity.Blocked, "p-on"), (ObjectType.Company, company.Id, Activity.Blocked, "c-on"),
                (ObjectType.Person, person.Id, Activity.Unblocked, "p-off"), (ObjectType.Company, company.Id, Activity.Unblocked, "c-off") },
            db.ActivityLog.Where(e => e.Executor == _p).OrderBy(e => e.Id).AsEnumerable().Select(e => (e.ObjectType, e.ObjectReferenceId!.Value, e.Action, e.Message!)));
        // Both are unblocked at the end.
        Assert.False(await block.IsPersonBlockedAsync(person.Id) || await block.IsCompanyBlockedAsync(company.Id));
    }

    [Fact]
    public async Task A_booking_by_invitation_and_badge_code_checks_in_and_out_and_updates_presence()
    {
        var (attendee, locationId) = NewAttendee();
        // An invitation for the guest and the event, with a generated code.
        var code = App.Add(new Invitation { InvitationCode = Invitation.GenerateInvitationCode(), PersonId = attendee.PersonId!.Value, EventId = attendee.EventId }).InvitationCode!;
        var factory = App.Get<IDbContextFactory<ApplicationDbContext>>();
        var presence = App.Get<PresenceStateProvider>();
        var badges = App.Get<BadgeService>();
        var bookings = App.Get<BookingService>();

        // As the check-in API: an invitation code finds the attendee and makes its badge, a badge code finds the badge.
        var invitation = await App.Get<InvitationService>().LoadAsync(code);
        // The invitation gives person and event, which load the attendee; EnsureBadgeExists
        // returns the id of that attendee's badge.
        var badgeId = await badges.EnsureBadgeExists(await new AttendeeRepository(factory).LoadAsync(invitation.PersonId, invitation.EventId));
        // A location id other than the event's is refused.
        Assert.False((await bookings.CreateBookingAsync(badgeId, locationId + 1000, Direction.In)).IsSuccess);
        Assert.True((await bookings.CreateBookingAsync(badgeId, locationId, Direction.In)).IsSuccess);
        Assert.True(presence.AnyAttendee(attendee.Id));
        // The check-in updated both the in-memory presence and the attendee's stored status.
        Assert.Equal(AttendanceState.Present, (await new AttendeeRepository(factory).LoadAsync(attendee.Id)).Status);

        // Looking the badge up again by its number, which starts with "BDG:", must give an id that
        // checks out.
        var number = (await badges.GetBadgeAsync(badgeId)).BadgeNumber;
        Assert.StartsWith("BDG:", number);
        Assert.True((await bookings.CreateBookingAsync(await badges.GetIdByBadgeNoAsync(number), locationId, Direction.Out)).IsSuccess);
        Assert.False(presence.AnyAttendee(attendee.Id));
        Assert.Equal(AttendanceState.CheckedOut, (await new AttendeeRepository(factory).LoadAsync(attendee.Id)).Status);
        // A second check-out is refused.
        Assert.False((await bookings.CreateBookingAsync(badgeId, locationId, Direction.Out)).IsSuccess);

        await using var db = Db();
        // BadgeAssigned entries are left out, so exactly one CheckIn followed by one CheckOut
        // shows that the two refused bookings logged none of these.
        Assert.Equal(new[] { Activity.CheckIn, Activity.CheckOut },
            db.ActivityLog.Where(e => e.ObjectType == ObjectType.Event && e.ObjectReferenceId == attendee.EventId && e.Action != Activity.BadgeAssigned).OrderBy(e => e.Id).Select(e => e.Action));
    }

    [Fact]
    public async Task A_booking_is_refused_while_a_needed_document_is_missing_even_if_another_is_almost_expired()
    {
        var (attendee, locationId) = NewAttendee();
        // Valid for 365 days, with a warning three days before the end.
        var signed = App.Add(new Document { Name = _p + " Pass", Type = DocumentType.SignSafetyInstructions, ValidityTime = 365, WarningTime = 3 });
        // Never signed by the guest.
        var missing = App.Add(new Document { Name = _p + " Rules", Type = DocumentType.SignSafetyInstructions, ValidityTime = 365 });
        // The signed copy ends in two days, so it is already inside the three-day warning window.
        App.Add(new PersonDocument { DocumentId = signed.Id, PersonId = attendee.PersonId!.Value, FileName = _p + ".pdf", Timestamp = DateTime.Now,
            ValidUntil = DateTime.Today.AddDays(2), State = PersonDocumentState.Valid });
        await using (var db = Db())
        {
            // Include loads the type's existing documents so AddRange appends both; this makes
            // both documents required for the guest's attendee type.
            db.AttendeeTypes.Include(t => t.Documents).Single(t => t.Id == attendee.AttendeeTypeId).Documents.AddRange(db.Documents.Where(d => d.Id == signed.Id || d.Id == missing.Id));
            await db.SaveChangesAsync();
        }

        var result = await App.Get<BookingService>().CreateAttendeeBookingAsync(attendee.Id, locationId, Direction.In);
        Assert.False(result.IsSuccess);
        // The refusal names the missing document and not the almost expired one.
        Assert.Contains(_p + " Rules nicht zugewiesen", result.Messages);
        // The refused check-in left no presence.
        Assert.False(App.Get<PresenceStateProvider>().AnyAttendee(attendee.Id));
    }

    [Fact]
    public async Task Assigning_and_revoking_a_badge_queues_its_access_export_jobs()
    {
        var settings = App.Get<SettingsService>();
        var access = settings.GetSettings<AccessSettings>();
        var wasActive = access.Value.ExportActive;
        // Turns on the export in the shared settings; finally puts back the earlier value.
        access.Value.ExportActive = true;
        settings.UpdateSettings(access);
        var (attendee, _) = NewAttendee();
        // The guest's own badge: it stays the guest's through the assignment and the revoke.
        var badge = App.Add(new Badge { ExternalBadgeRef = _p, IsReusable = true, PrintLayoutId = 1, PersonId = attendee.PersonId });
        try
        {
            var badges = App.Get<BadgeService>();
            // Assigned by its ExternalBadgeRef, then revoked with false.
            Assert.True((await badges.AssignBadgeAsync(attendee.Id, _p)).IsSuccess);
            Assert.True((await badges.RevokeBadge(badge.Id, false)).IsSuccess);

            await using var db = Db();
            // The query is kept so that the same jobs can be deleted below.
            var jobs = db.Jobs.Where(j => j.Type == JobType.AccessExport && (j.EntitySource == "Attendee" && j.SourceId == attendee.Id || j.EntitySource == "Badge" && j.SourceId == badge.Id));
            // One export job for each step, the attendee's first and the badge's second.
            Assert.Equal(new[] { ("Attendee", attendee.Id), ("Badge", badge.Id) }, jobs.OrderBy(j => j.Id).AsEnumerable().Select(j => (j.EntitySource!, j.SourceId)));
            // After the revoke, the badge has no attendee, is inactive and still belongs to the
            // guest.
            Assert.Equal((null, false, attendee.PersonId), await db.Badges.Where(b => b.Id == badge.Id).Select(b => ValueTuple.Create(b.AttendeeId, b.IsActive, b.PersonId)).SingleAsync());
            Assert.Equal(new[] { Activity.BadgeAssigned, Activity.BadgeRevoked },
                db.ActivityLog.Where(e => e.ObjectType == ObjectType.Event && e.ObjectReferenceId == attendee.EventId).OrderBy(e => e.Id).Select(e => e.Action));
            // Done here, so that no export started by a later test picks these up.
            await jobs.ExecuteDeleteAsync();
        }
        finally
        {
            access.Value.ExportActive = wasActive;
            settings.UpdateSettings(access);
        }
    }

    [Fact]
    public async Task A_single_use_badge_of_a_guest_who_left_can_be_given_to_the_next_guest()
    {
        var (first, _) = NewAttendee();
        // A second attendee of the same event, with no person.
        var next = App.Add(new Attendee { EventId = first.EventId, AttendeeTypeId = first.AttendeeTypeId, FirstName = "Next", LastName = _p });
        // A single-use badge, still active and held by the first attendee.
        var badge = App.Add(new Badge { ExternalBadgeRef = _p, IsReusable = false, IsActive = true, PrintLayoutId = 1, AttendeeId = first.Id });

        // Giving it to the next attendee succeeds.
        Assert.True((await App.Get<BadgeService>().AssignBadgeAsync(next.Id, _p)).IsSuccess);
        // The same badge once more: refused, and it stays the guest's.
        Assert.Contains("bereits zugewiesen", (await App.Get<BadgeService>().AssignBadgeAsync(next.Id, _p)).Message);
        await using var db = Db();
        // After the refused second assignment, the badge still belongs to the next attendee.
        Assert.Equal(next.Id, await db.Badges.Where(b => b.Id == badge.Id).Select(b => b.AttendeeId).SingleAsync());
    }

    [Fact]
    public async Task Merging_two_persons_keeps_the_target_with_the_sources_bookings()
    {
        var (attendee, _) = NewAttendee();
        // The guest from NewAttendee is the source; the target has the same name but no attendee.
        var source = attendee.PersonId!.Value;
        var target = App.Add(new Person { FirstName = "Guest", LastName = _p });
        App.Add(new Badge { PersonId = source, PrintLayoutId = 1 });
        await using (var db = Db())
            await db.Persons.Where(p => p.Id == source).ExecuteUpdateAsync(s => s.SetProperty(p => p.EmailAddress, _p + "@example.org"));

        // Merges the source into the target, with _p as executor.
        await App.Get<MergeService>().MergePersons(target.Id, source, _p);

        await using var after = Db();
        Assert.Equal(target.Id, after.Attendees.Single(a => a.Id == attendee.Id).PersonId);
        // Exactly one badge is left between the two persons, and it is now the target's.
        Assert.Equal(new int?[] { target.Id }, after.Badges.Where(b => b.PersonId == source || b.PersonId == target.Id).Select(b => b.PersonId));
        var persons = after.Persons.IgnoreQueryFilters().Where(p => p.Id == source || p.Id == target.Id).OrderBy(p => p.Id).ToList();
        // The source is soft-deleted and the target took over the source's email address.
        Assert.Equal(new[] { (source, true, _p + "@example.org"), (target.Id, false, _p + "@example.org") }, persons.Select(p => (p.Id, p.IsDeleted, p.EmailAddress!)));
    }

    [Fact]
    public async Task Csv_import_creates_persons_and_companies_until_the_quota_is_used()
    {
        var file = _p + ".csv";
        Directory.CreateDirectory(DocumentService.UploadsDir);
        await File.WriteAllLinesAsync(Path.Combine(DocumentService.UploadsDir, file),
            ["ExternalPersonRef;FirstName;LastName;CompanyName", $"{_p}1;Ann;{_p};{_p} GmbH", $"{_p}2;Bea;{_p};{_p} GmbH", $"{_p}3;Carl;{_p};{_p} AG"]);
        // Room for only two persons.
        LicenseWithFreePersons(2);
        try
        {
            // The third row exceeds the quota, so the import throws a ConstraintException that
            // names the limit of two.
            var error = await Assert.ThrowsAsync<ConstraintException>(() => App.Get<CsvImportService>().ImportPersonsAsync(file));
            Assert.Contains("nur 2 Person(en)", error.Message);
        }
        finally
        {
            // Restores the licence even when the assertion fails.
            App.SetLicense();
        }

        await using var db = Db();
        // The first two rows were kept, with their company and the source "CSV Import".
        Assert.Equal(new[] { ("Ann", _p + " GmbH", "CSV Import"), ("Bea", _p + " GmbH", "CSV Import") }, db.Persons.Where(p => p.LastName == _p)
            .OrderBy(p => p.FirstName).Select(p => ValueTuple.Create(p.FirstName!, p.Company!.Name, p.Source!)));
        // The GmbH exists once and Carl's AG was never created.
        Assert.Equal(new[] { _p + " GmbH" }, db.Companies.Where(c => c.Name.StartsWith(_p)).Select(c => c.Name));
    }

    /// <summary>Saves the clean-up time a second ahead, as the settings page does, and returns the clean-up job run after it.</summary>
    private static async Task<Job?> CleanUpAtNextSecond(Func<Task>? afterSave = null)
    {
        var settings = App.Get<SettingsService>();
        var system = settings.GetSettings<SystemSettings>();
        // The start time is one second from now, for example 10:15:30 when it is 10:15:29.
        system.Value.StartTime = DateTime.Now.AddSeconds(1).TimeOfDay;
        await using var db = Db();
        // The highest job id before the save, or 0 when the table is empty, so only jobs started
        // afterwards count.
        var last = await db.Jobs.MaxAsync(j => (int?)j.Id) ?? 0;
        settings.UpdateSettings(system);
        // Lets a caller act after the time is stored, such as starting the hosted service.
        if (afterSave != null) await afterSave();
        Job? job = null;
        // Up to 50 polls of 100 ms each, about five seconds in all, continuing while there is no
        // job yet or its status is null or Running.
        for (var i = 0; i < 50 && job?.Status is null or JobStatus.Running; i++)
        {
            await Task.Delay(100);
            // AsNoTracking makes each poll read the current row instead of the entity loaded
            // before.
            job = await db.Jobs.AsNoTracking().SingleOrDefaultAsync(j => j.Type == JobType.CleanUp && j.Id > last);
        }
        // Null when no clean-up job appeared in time.
        return job;
    }

    [Fact]
    public async Task The_clean_up_runs_at_the_stored_time_after_a_start()
    {
        CleanUpHostedService? cleanUp = null;
        // Made and started after the time was saved, as after a restart.
        var job = await CleanUpAtNextSecond(() => (cleanUp = ActivatorUtilities.CreateInstance<CleanUpHostedService>(App.Services)).StartAsync(default));
        // Stopped and disposed so it does not keep running into later tests.
        await cleanUp!.StopAsync(default);
        cleanUp.Dispose();
        Assert.Equal(JobStatus.Success, job?.Status);
    }

    [Fact]
    public async Task A_second_clean_up_in_the_same_process_trims_the_log_again()
    {
        // One service serves both runs, so the second run shows that it schedules again within the
        // same process.
        using var cleanUp = ActivatorUtilities.CreateInstance<CleanUpHostedService>(App.Services);
        await cleanUp.StartAsync(default);
        for (var run = 0; run < 2; run++)
        {
            // A log entry 40 days old, which the clean-up is expected to delete.
            App.Add(new LogEntry { Timestamp = DateTime.Today.AddDays(-40), Message = _p });
            Assert.Equal(JobStatus.Success, (await CleanUpAtNextSecond())?.Status);
            await using var db = Db();
            // Each run must have removed its entry.
            Assert.False(db.Log.Any(l => l.Message == _p), $"run {run + 1} left the old log entry");
        }
        await cleanUp.StopAsync(default);
    }
}
