/*
 * Keeps an in-memory record of who is currently present, held in the shared PresenceStateProvider,
 * and serves counts, filtered lists and PDF reports from it. InitState rebuilds the record from
 * present persons and present attendees. An attendee booking is merged into its person's entry,
 * keyed by attendee id, and the remove methods drop an entry once its last booking is gone. When
 * an event, person or company is edited, the matching entries are patched in place. Queries are
 * limited to the locations the signed-in user may select, and reports turn the state into DataSets
 * for a FastReport template.
 */
using FastReport.Export;
using FastReport.Export.Pdf;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.Filter;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.States;
using SyveTor.Shared.TransferObjects;
using System.Data;
using System.Reflection;
using System.Security.Claims;

namespace SyveTor.Services
{

    /// <summary>
    /// One presence entry per person, holding one event DTO per attendee booking, lives in State;
    /// this class is the only shown writer of that state.
    /// </summary>
    public class PresenceService : IDisposable
    {
        private readonly ILogger<PresenceService> _logger;

        private readonly AttendeeRepository _attendeeRepository;

        private readonly AuthenticationStateProvider _authState;

        private readonly IConfiguration _conf;

        /// <summary>
        /// Used directly for company and location lookups and for raw SQL, while the repositories
        /// each open contexts through the factory.
        /// </summary>
        private readonly ApplicationDbContext _context;

        private readonly EventRepository _eventRepository;

        private readonly LocationService _locationService;

        private readonly MailSender.MailSenderService _mailService;

        private readonly PersonControlService _personControlService;

        private readonly PersonRepository _personRepository;

        /// <summary>
        /// Resolved from the service provider, so every service instance that resolves the same
        /// provider instance reads and writes the same presence entries.
        /// </summary>
        public PresenceStateProvider State { get; }

        /// <summary>
        /// Repositories and PersonControlService are built here from the context factory;
        /// everything else comes from the service provider, so all of those registrations must
        /// exist or GetRequiredService throws.
        /// </summary>
        public PresenceService(
            IServiceProvider serviceProvider,
            IDbContextFactory<ApplicationDbContext> contextFactory, 
            ILogger<PresenceService> logger)
        {
            _logger = logger;
            _context = serviceProvider.GetRequiredService<ApplicationDbContext>();
            _attendeeRepository = new AttendeeRepository(contextFactory);
            _personRepository = new PersonRepository(contextFactory);
            _eventRepository = new EventRepository(contextFactory);

            _locationService = serviceProvider.GetRequiredService<LocationService>();
            _personControlService = new PersonControlService(serviceProvider, contextFactory);

            State = serviceProvider.GetRequiredService<PresenceStateProvider>();
            _conf = serviceProvider.GetRequiredService<IConfiguration>();
            _mailService = serviceProvider.GetRequiredService<MailSender.MailSenderService>();
            _authState = serviceProvider.GetRequiredService<AuthenticationStateProvider>();
        }

        #region Public Methods
        /// <summary>
        /// Loads the attendee and hands it to the private overload, which throws
        /// ArgumentNullException when no attendee is found.
        /// </summary>
        public async Task AddAttendeeEntry(int attendeeId)
        {
            var a = await _attendeeRepository.LoadAsync(attendeeId);

            await AddAttendeeEntry(a);
        }

        /// <summary>
        /// Adds a person as present without an event booking; when the repository returns null,
        /// nothing is added and no error is raised.
        /// </summary>
        public async Task AddPersonEntry(int personId)
        {
            var dto= await _personRepository.GetPresenceDtoAsync(personId);
            if (dto != null)
            {
                AddToState(dto);
            }
        }

        /// <summary>
        /// The entry's Events are keyed by attendee id: with two bookings only this attendee's key
        /// is removed and the person stays present; with one booking the whole entry is dropped. No
        /// entry throws ServiceException.
        /// </summary>
        public void RemoveAttendeeEntry(int attendeeId)
        {
            var entry = State.GetEntryByAttendee(attendeeId);

            if (entry == null)
            {
                throw new ServiceException($"Missing presence entry for Attendee {{Id: {attendeeId}}}!");
            }

            if (entry.Events.Count > 1)
            {
                entry.Events.Remove(attendeeId);
            }
            else
            {
                State.RemoveEntry(entry);
            }
        }

        /// <summary>
        /// Removes the person only while the entry has at most one event, so a person who still has
        /// two or more bookings stays present and no event is removed.
        /// </summary>
        public void RemovePersonEntry(int personId)
        {
            var entry = State.GetEntryByPerson(personId);

            if (entry == null)
            {
                throw new ServiceException($"Missing presence entry for Person {{Id: {personId}}}!");
            }

            if (entry.Events.Count <= 1)
            {
                State.RemoveEntry(entry);
            }
        }

        /// <summary>
        /// Counts only entries at locations the current user may select; any failure, including
        /// loading the authentication state, is logged and reported as 0.
        /// </summary>
        public async Task<int> CountPresent()
        {
            try
            {
                var state = await _authState.GetAuthenticationStateAsync();
                var user = state.User;

                var loc= await _locationService.LoadSelectAsync(user);
                var locations= loc.Select(a=>a.Id);

                return State.GetEntries(null).Count(a=>locations.Contains(a.LocationId));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "CountPresent");
                return 0;
            }
        }

        /// <summary>
        /// Clearing first makes a repeated call rebuild the state instead of adding to it. Persons
        /// are added before attendees so that the attendee overload can find an existing person
        /// entry and join its bookings to it.
        /// </summary>
        public async Task InitState()
        {
            State.Clear();
            var attendees = await _attendeeRepository.LoadAllAsync(AttendanceState.Present);
            var persons = await _personRepository.GetAllPresentAsync();
            AddToState(persons);
            foreach (var a in attendees)
            {
                await AddAttendeeEntry(a);
            }
        }

        /// <summary>
        /// Patches every event DTO for this event in place; the contact name is queried once per
        /// matching DTO, so an event booked by three present people causes three queries.
        /// </summary>
        public async Task UpdateStateViaEvent(int eventId, EditEventDto data, CancellationToken ct = default)
        {
            var entries = State.GetEntriesByEvent(eventId);
            foreach (var entry in entries)
            {
                foreach (var item in entry.Events)
                {
                    if (item.Value.EventId == eventId)
                    {
                        item.Value.Description = data.Description;
                        item.Value.EndDate = data.EndDate;
                        item.Value.StartDate = data.StartDate;
                        item.Value.LocationId = data.LocationId;
                        item.Value.ContactPerson = await _eventRepository.GetContactNameAsync(eventId, ct);
                    }
                }
            }
        }

        /// <summary>
        /// For a positive CompanyId the company is loaded from the database and stored in
        /// data.Company, changing the caller's DTO even when the person is not present. Otherwise
        /// data.Company is used as passed, and a null company clears CompanyName.
        /// </summary>
        public void UpdateStateViaPerson(int personId, PersonEditDto data)
        {
            if (data.CompanyId > 0)
            {
                data.Company = _context.Companies.FirstOrDefault(p => p.Id == data.CompanyId);
            }

            var entry = State.GetEntryByPerson(personId);

            if (entry == null)
            {
                return;
            }

            entry.FirstName = data.FirstName;
            entry.LastName = data.LastName;
            entry.CompanyName = data.Company?.Name;
        }

        /// <summary>
        /// The repository yields person ids; people from the company who are not present are
        /// skipped.
        /// </summary>
        public async Task UpdateStateViaCompany(int companyId, EditCompanyDto data, CancellationToken ct = default)
        {
            var persons = await _personRepository.GetAllByCompanyAsync(companyId, ct);
            foreach (var id in persons)
            {
                var entry = State.GetEntryByPerson(id);
                if (entry != null)
                {
                    entry.CompanyName = data.Name;
                }
            }
        }

        /// <summary>
        /// Builds a PDF from an internal .frx template and returns its client-side path; with
        /// sendMail the server-side file is also mailed. The finally block disposes the report on
        /// success and on any exception.
        /// </summary>
        public async Task<string> GenerateReport(string reportName, bool sendMail, int locationId = 0)
        {
            var report = new FastReport.Report();

            try
            {
                // A name without the extension gets it appended, so "Evacuation" becomes
                // "Evacuation.frx"; a name already ending in ".frx" is used unchanged.
                var rn = reportName;
                if (!reportName.EndsWith(".frx"))
                {
                    rn += ".frx";
                }

                var reportFile = Path.Combine(AppHelpers.GetDataPath(false), "Files", "Reports", "Internal", rn);
                if (!File.Exists(reportFile))
                {
                    throw new ServiceException("Reportfile " + reportFile + " dosen´t exist.");
                }

                var connectionString = _conf.GetConnectionString("DefaultConnection");
                report.Load(reportFile);
                // Both parameters are set to 0 before preparing, so the template always has values
                // for them.
                report.SetParameterValue("ID", 0);
                report.SetParameterValue("ID2", 0);
                // Only the report's first connection is redirected, and only when a connection
                // string is configured and the template defines a connection.
                if (!string.IsNullOrWhiteSpace(connectionString) && report.Dictionary.Connections.Count > 0)
                {
                    report.Dictionary.Connections[0].ConnectionString = connectionString;
                }

                report.RegisterData(await GetLocationData(locationId), "location");
                report.RegisterData(GetPresenceData(locationId), "data");

                if (!Directory.Exists(AppHelpers.ServerTempPath))
                {
                    Directory.CreateDirectory(AppHelpers.ServerTempPath);
                }

                // The timestamp in the form yyMMdd_HHmmss is appended directly to the template
                // name, so repeated runs within the same second produce the same file name.
                var fileName = Path.GetFileNameWithoutExtension(reportFile) + DateTime.Now.ToString("yyMMdd_HHmmss") + ".pdf";
                var exportPath = Path.Combine(AppHelpers.ServerTempPath, fileName);
                await report.PrepareAsync();
                report.Export(new PDFExport(), exportPath);

                var url = Path.Combine(AppHelpers.ClientTempPath, Path.GetFileName(fileName));
                if (sendMail)
                {
                    _mailService.SendEvacuationMail(exportPath);
                }

                return url;
            }
            finally
            {
                report?.Dispose();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The filter is applied by State first, then entries outside the user's selectable
        /// locations are removed.
        /// </summary>
        public async Task<IEnumerable<PresenceDto>> GetEntriesFromStateAsync(PresenceFilter filter)
        {
            var state = await _authState.GetAuthenticationStateAsync();
            var user = state.User;

            var loc = await _locationService.LoadSelectAsync(user);
            var locations = loc.Select(a => a.Id);

            return State.GetEntries(filter).Where(a => locations.Contains(a.LocationId));
        }

        /// <summary>
        /// Same as the async version, but the caller supplies the allowed locations. A positive
        /// AttendeeTypeId keeps only entries with at least one booking of that type.
        /// </summary>
        public IEnumerable<PresenceDto> GetEntriesFromState(PresenceFilter filter, IEnumerable<int> locations)
        {
            var result= State.GetEntries(filter).Where(a => locations.Contains(a.LocationId));
            if (filter.AttendeeTypeId > 0)
            {
                result = result.Where(a => a.Events.Any(e => e.Value.AttendeeTypeId == filter.AttendeeTypeId));
            }

            return result;
        }

        /// <summary>
        /// Returns one row per location the user may select, combining live presence from State
        /// with expected attendee counts from the database.
        /// </summary>
        public async Task<IList<PresenceCountLocationDto>> CountPresenceByLocation()
        {
            var presenceByLocation = new List<PresenceCountLocationDto>();

            var state = await _authState.GetAuthenticationStateAsync();
            var user = state.User;

            var loc = await _locationService.LoadSelectAsync(user);
            var locations = loc.Select(a => a.Id);

            // The LEFT JOIN with COUNT(A.Id) counts attendees, so an event without attendees adds
            // 0. Today and tomorrow count events whose date range covers that day; the week query
            // counts only events starting today or later and ending within seven days. Only events
            // with Status below 2 are counted, and the date functions are SQL Server syntax.
            var expectedToday = await _context.Database.SqlQueryRaw<EventExpectedDto>(@"SELECT LocationId, COUNT(A.Id) As Count
FROM Events AS E
LEFT JOIN Attendees AS A ON A.EventId = E.Id
WHERE CONVERT(Date, StartDate) <= CONVERT(Date, GETDATE()) AND 
    CONVERT(Date, EndDate) >= CONVERT(Date, GETDATE()) AND 
    E.Status < 2
GROUP BY LocationId")
            .ToDictionaryAsync(p => p.LocationId, p => p.Count);

            var expectedTomorrow = await _context.Database.SqlQueryRaw<EventExpectedDto>(@"SELECT LocationId, COUNT(A.Id) As Count
FROM Events AS E
LEFT JOIN Attendees AS A ON A.EventId = E.Id
WHERE CONVERT(Date, StartDate) <= CONVERT(Date, DATEADD(day, 1, GETDATE())) AND 
    CONVERT(Date, EndDate) >= CONVERT(Date, DATEADD(day, 1, GETDATE())) AND 
    E.Status < 2
GROUP BY LocationId")
            .ToDictionaryAsync(p => p.LocationId, p => p.Count);

            var expectedWeek = await _context.Database.SqlQueryRaw<EventExpectedDto>(@"SELECT LocationId, COUNT(A.Id) As Count
FROM Events AS E
LEFT JOIN Attendees AS A ON A.EventId = E.Id 
WHERE CONVERT(Date, StartDate) >= CONVERT(Date, GETDATE()) AND
    CONVERT(Date, EndDate) <= CONVERT(Date, DATEADD(day, 7, GETDATE())) AND
    E.Status < 2
GROUP BY LocationId")
            .ToDictionaryAsync(p => p.LocationId, p => p.Count);

            // Locations missing from a query result get 0 through GetValueOrDefault. Each location
            // row also triggers its own Locations lookup and a full pass over State.
            foreach (var locationId in locations)
            {
                presenceByLocation.Add(new PresenceCountLocationDto
                {
                    LocationId = locationId,
                    Location = _context.Locations.FirstOrDefault(a => a.Id == locationId),
                    PresentCount = State.GetEntries(null).Count(a => a.LocationId == locationId),
                    ExpectedCount = expectedToday.GetValueOrDefault(locationId),
                    ExpectedTomorrowCount = expectedTomorrow.GetValueOrDefault(locationId),
                    ExpectedWeekCount = expectedWeek.GetValueOrDefault(locationId)
                });
            }

            return presenceByLocation;
        }
        #endregion

        #region Private Methods
        private void AddToState(PresenceDto entry)
        {
            State.AddEntry(entry);
        }

        /// <summary>
        /// Requires an attendee with a positive EventId and a PersonId; without a LastBooking the
        /// current time is used.
        /// </summary>
        private async Task AddAttendeeEntry(Attendee attendee)
        {
            if (attendee == null)
            {
                throw new ArgumentNullException(nameof(attendee));
            }

            if (attendee.EventId <= 0)
            {
                throw new ServiceException($"No Event was given for Attendee {attendee.Id}");
            }

            var alreadyInState = false;
            PresenceDto entry;
            var bookingDate = attendee.LastBooking ?? DateTime.Now;

            if (attendee.PersonId.HasValue)
            {
                // Reuse the entry already in State so a second booking joins it instead of
                // creating a duplicate. alreadyInState records that it must not be added again.
                entry = State.GetEntryByPerson(attendee.PersonId.Value);
                if (entry == null)
                {
                    entry = await _personRepository.GetPresenceDtoAsync(attendee.PersonId.Value);
                }
                else
                {
                    alreadyInState = true;
                }
            }
            else
            {
                throw new ArgumentNullException("PersonId");
            }

            // These fields are overwritten on each booking merged into the entry, so the last
            // processed attendee's booking date and document check win.
            entry.LastBooking = bookingDate;
            entry.DocumentStatus= await _personControlService.CheckDocuments(attendee);
            var ev = await _eventRepository.GetPresenceDtoAsync(attendee.EventId);
            entry.Events.Add(attendee.Id, ev);
            // An entry has a single location, taken from the most recently added event, so a
            // person booked at two locations counts only at the latest one.
            entry.LocationId = ev.LocationId;

            if (!alreadyInState)
            {
                AddToState(entry);
            }
        }

        private void AddToState(ICollection<PresenceDto> persons)
        {
            foreach (var p in persons)
            {
                State.AddEntry(p);
            }
        }

        /// <summary>
        /// Builds a one-row "Location" table for the report. A locationId of 0 or less uses a
        /// placeholder with Id 0 and a fixed name instead of a database lookup.
        /// </summary>
        private async Task<DataSet> GetLocationData(int locationId)
        {
            var dataSet = new DataSet("SMARTentry");
            var locationTable = dataSet.Tables.Add("Location");

            Location location;
            if (locationId > 0)
            {
                location = await _locationService.GetLocationAsync(locationId);
            }
            else
            {
                location = new Location
                {
                    Id = 0,
                    Name = "Alle Standorte"
                };
            }

            // Columns and values are read by reflection in the same order from these four property
            // names, so the row values line up with the columns.
            var properties = new[] { "Name", "ShortName", "Address", "City" }.Select(p => typeof(Location).GetProperty(p)).ToList();
            foreach (var propertyInfo in properties)
            {
                locationTable.Columns.Add(new DataColumn(propertyInfo.Name, propertyInfo.PropertyType.BaseType));
            }

            var values = new object[properties.Count];
            for (var i = 0; i < properties.Count; i++)
            {
                values[i] = properties[i].GetValue(location);
            }

            locationTable.Rows.Add(values);
            locationTable.AcceptChanges();
            return dataSet;
        }

        /// <summary>
        /// Builds a "PresenceDto" table with one column per public instance property and one row
        /// per state entry at the given location.
        /// </summary>
        private DataSet GetPresenceData(int locationId = 0)
        {
            var dataSet = new DataSet("SMARTentry");
            var tablePerson = dataSet.Tables.Add("PresenceDto");

            var filter = new PresenceFilter
            {
                LocationId = locationId
            };
            var persons = State.GetEntries(filter);
            var count = 0;
            var propertyInfos = typeof(PresenceDto).GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var propertyInfo in propertyInfos)
            {
                tablePerson.Columns.Add(new DataColumn(propertyInfo.Name, propertyInfo.PropertyType.BaseType));
                // count ends as the number of columns and is then reused as the write index for
                // each row. With 5 properties it is 5 after this loop; each row allocates 5 slots,
                // resets to 0 and ends at 5 again.
                count++;
            }

            foreach (var person in persons)
            {
                var values = new object[count];
                count = 0;
                foreach (var propertyInfo in propertyInfos)
                {
                    values[count++] = propertyInfo.GetValue(person);
                }

                tablePerson.Rows.Add(values);
            }

            tablePerson.AcceptChanges();
            return dataSet;
        }

        /// <summary>
        /// Only the public Dispose passes true; it then disposes the context taken from the service
        /// provider.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _context.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// Property names match the SQL result columns LocationId and Count, which SqlQueryRaw maps
        /// by name.
        /// </summary>
        private class EventExpectedDto
        {
            public int LocationId { get; set; }

            public int Count { get; set; }
        }
    }
}
