/*
 * Builds, loads, saves and clones event edit DTOs, and manages each DTO's attendee list before
 * anything is written to the database. CreateNewEvent and GetEventViaIdAsync share the lazily
 * loaded _accesses selection list, which is cached for the life of the service instance.
 * AddAttendee and RemoveAttendee change only the in-memory DTO: removals are queued in
 * AttendeesToRemove and applied by SaveDataAsync just before the repository persists the event.
 * After saving, SaveDataAsync updates presence, writes the activity log, queues an access export
 * and sends invitations. The static Set* methods keep the end of an event at least five minutes
 * after its start.
 */
using Mapster;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.Results;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Services;

public class EventEditService
{
    private readonly ActivityLogService              _activityLogService;
    private readonly AttendeeRepository              _attendeeRepository;
    private readonly AuthenticationStateProvider     _auth;
    private readonly BlockService                    _blockService;
    private readonly EventEditRepository             _eventEditRepository;
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;
    private readonly HttpContextService              _httpContextService;
    private readonly InvitationService               _invitationService;
    private readonly JobService                      _jobService;
    private readonly LocationService                 _locationService;
    private readonly PersonRepository                _personRepository;
    private readonly PresenceService                 _presenceService;
    private readonly AttendeeTypeRepository          _typeRepository;
    private readonly ILogger                         _logger;
    
    /// <summary>
    /// A null value means the selection list has not been loaded yet, which is different from a
    /// loaded but empty list. It is loaded at most once per service instance.
    /// </summary>
    private List<SelectAccessDto>? _accesses;

    public List<SelectAccessDto> Accesses
    {
        // When nothing is loaded yet, the getter returns a fresh empty list, so callers never get
        // null. Items added to that empty list are not kept.
        get => _accesses ?? [];
        private set => _accesses = value;
    }
    
    public EventEditService(
        IDbContextFactory<ApplicationDbContext> contextFactory,
        AuthenticationStateProvider auth,
        HttpContextService httpContextService,
        LocationService locationService,
        JobService jobService,
        ActivityLogService activityLogService,
        PresenceService presenceService,
        InvitationService invitationService,
        BlockService blockService,
        ILogger<EventEditService> logger)
    {
        _contextFactory    = contextFactory;
        _httpContextService  = httpContextService;
        _jobService        = jobService;
        _activityLogService= activityLogService;
        _presenceService   = presenceService;
        _invitationService = invitationService;
        _blockService      = blockService;
        _logger            = logger;
        _locationService   = locationService;
        _auth              = auth;

        // The repositories are created here from the injected context factory rather than being
        // injected themselves.
        _typeRepository        = new(contextFactory);
        _personRepository      = new(contextFactory);
        _eventEditRepository   = new(contextFactory);
        _attendeeRepository    = new(contextFactory);
    }

    /// <summary>
    /// Returns an unsaved DTO for a new event, in which a zero argument means "choose
    /// automatically". For example, locationId 0 resolves to the user's default location,
    /// attendeeTypeId 0 resolves to a type in that location, and contactPersonId 0 resolves to the
    /// type's configured or sole available host.
    /// </summary>
    public async Task<EditEventDto> CreateNewEvent(int locationId = 0, int attendeeTypeId = 0, int contactPersonId = 0, CancellationToken ct = new())
    {
        // One context serves every helper query below and is disposed when the method returns.
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        
        if (locationId <= 0)
        {
            var user = (await _auth.GetAuthenticationStateAsync()).User;
            locationId = await _locationService.GetDefaultLocationIdAsync(user, ct);
        }
        var attendeeType = await GetAttendeeType(attendeeTypeId, locationId, context, ct);

        var dto = new EditEventDto
                  {
                      AttendeeTypeId = attendeeType.Id,
                      LocationId     = locationId,
                  };
        
        SetEventDates(dto, attendeeType);
        
        await SetEventAccess(attendeeType.Id, context, dto, ct);
        
        if (contactPersonId > 0)
            dto.ContactPersonId = contactPersonId;
        else
            dto.ContactPersonId = await GetDefaultContactPersonId(attendeeType, context, ct);
        
        return dto;
    }

    /// <summary>
    /// Chooses the type by priority: the explicit id first, then any type of the location or
    /// without a location, then the type flagged IsDefault. FirstAsync throws
    /// InvalidOperationException when no row matches. Without an ordering, the database decides
    /// which of several matching types is returned.
    /// </summary>
    private static async Task<AttendeeType> GetAttendeeType(int attendeeTypeId, int locationId, ApplicationDbContext context, CancellationToken ct)
    {
        if (attendeeTypeId > 0)
            return await context.AttendeeTypes
                                .Where(p => p.Id == attendeeTypeId)
                                .FirstAsync(ct);
        
        if (locationId > 0)
            return await context.AttendeeTypes
                                .Where(p => p.LocationId == locationId || p.LocationId == null)
                                .FirstAsync(ct);
        
        return await context.AttendeeTypes
                            .Where(p => p.IsDefault)
                            .FirstAsync(ct);

    }

    /// <summary>
    /// Returns 0 when no contact person can be chosen, which leaves the field for the user to fill
    /// in.
    /// </summary>
    private async Task<int> GetDefaultContactPersonId(AttendeeType attendeeType, ApplicationDbContext context, CancellationToken ct)
    {
        var contactPersonId = 0;
        
        // The pattern matches only a non-null value that is greater than zero.
        if (attendeeType.DefaultContactPersonId is > 0)
        {
            // Only the three fields needed for the checks below are read.
            var person = await context.Persons
                                      .Where(p => p.Id == attendeeType.DefaultContactPersonId)
                                      .Select(p => new PersonEditDto
                                                   {
                                                       Id               = p.Id,
                                                       IsDeleted        = p.IsDeleted,
                                                       CanHost          = p.CanHost,
                                                   })
                                      .FirstOrDefaultAsync(ct);
            // A missing person and a deleted person both give 0.
            contactPersonId = person?.Id ?? 0;
            if (person == null)
                _logger.LogWarning("ContactPerson with ID '{id}' could not be found. Check your AttendeeType settings.", attendeeType.DefaultContactPersonId);
            else if (person.IsDeleted)
            {
                _logger.LogWarning("ContactPerson with ID '{id}' is deleted. Check your AttendeeType settings.", attendeeType.DefaultContactPersonId);
                contactPersonId = 0;
            }
            else if (!person.CanHost)
            {
                // A person who cannot host is still returned; only a warning is logged.
                _logger.LogWarning("ContactPerson with ID '{id}' has flag '{flag}' not set. Check your Person settings.", attendeeType.DefaultContactPersonId, nameof(person.CanHost));
            }
        }
        else if (await context.Persons
                              .Where(p => p.IsDeleted == false
                                       && p.CanHost   == true
                                       && p.InvisibleInSelfRegister == false)
                              .CountAsync(ct) == 1)
        {
            
            // This is reached only when no default is configured and exactly one non-deleted host
            // exists who is visible in self registration. With zero such persons, or two or more,
            // the id stays 0. The same filter is repeated here to fetch that single id.
            var personId = await context.Persons
                                        .Where(p => p.IsDeleted == false 
                                                 && p.CanHost   == true
                                                 && p.InvisibleInSelfRegister == false)
                                        .Select(p => p.Id)
                                        .FirstOrDefaultAsync(ct);
            contactPersonId = personId;
        }

        return contactPersonId;
    }

    /// <summary>
    /// Fills the shared selection cache if it is empty. It then sets the DTO's accesses to those
    /// linked to the attendee type, marking each one IsLocked. When the selection list is empty,
    /// the DTO's accesses are left unchanged.
    /// </summary>
    private async Task SetEventAccess(int attendeeTypeId, ApplicationDbContext context, EditEventDto dto, CancellationToken ct)
    {
        if (_accesses == null)
            Accesses = await context.Access.GetSelectionListAsync(ct);

        if (Accesses.Count <= 0)
            return;
        
        var dtoEvent = dto;
        // A null LocationId is mapped to 0, and RefNo becomes ShortName.
        var defAccess = await context.AttendeeTypes
                                     .Include(p => p.Accesses)
                                     .Where(p => p.Id == attendeeTypeId)
                                     .SelectMany(p => p.Accesses)
                                     .Select(p => new SelectAccessDto
                                                  {
                                                      Id      = p.Id,
                                                      Name    = p.Name,
                                                      LocationId= p.LocationId ?? 0,
                                                      ShortName= p.RefNo,
                                                      IsLocked  = true
                                                  })
                                     .ToListAsync(ct);
        dtoEvent.Accesses = defAccess;
    }

    /// <summary>
    /// The defaults are one minute before now for the start and 23:00 today for the end. The type's
    /// DefaultStartDate and DefaultEndDate are time-of-day offsets added to today's midnight. For
    /// example, at 23:30 with no type defaults the start is 23:29, and the end (23:00) is not after
    /// it, so the end becomes 00:29 the next day.
    /// </summary>
    private static void SetEventDates(EditEventDto dto, AttendeeType? attendeeType)
    {
        dto.StartDate = DateTime.Now.AddMinutes(-1);
        dto.EndDate   = DateTime.Today.AddHours(23);

        if (attendeeType != null)
        {
            if (attendeeType.DefaultStartDate.HasValue)
                dto.StartDate = DateTime.Today.Add(attendeeType.DefaultStartDate.Value);
        }
        if (attendeeType != null)
        {
            if (attendeeType.DefaultEndDate.HasValue)
                dto.EndDate = DateTime.Today.Add(attendeeType.DefaultEndDate.Value);
        }
        
        // Ensures the event ends after it starts, which a late current time or inverted type
        // defaults could otherwise break.
        if (dto.EndDate <= dto.StartDate)
            dto.EndDate = dto.StartDate.AddHours(1);
    }

    /// <summary>
    /// Returns null when no event has the id. AsSplitQuery loads accesses and attendees in separate
    /// SQL queries instead of one joined result.
    /// </summary>
    public async Task<EditEventDto?> GetEventViaIdAsync(int id, CancellationToken ct = new())
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        if (_accesses == null)
            _accesses = await context.Access.GetSelectionListAsync(ct);

        return await context.Events
                            .Include(p => p.Accesses)
                            .Include(p => p.Attendees)
                            .Where(p => p.Id == id)
                            .Select(p => new EditEventDto(p))
                            .AsSplitQuery()
                            .FirstOrDefaultAsync(ct);
    }
    
    /// <summary>
    /// An id of 0 creates the event; any other id edits it. The new or existing id is returned. The
    /// order matters: queued removals are applied first, then the event is persisted, then the side
    /// effects run on the repository's change flags.
    /// </summary>
    public async Task<int> SaveDataAsync(int id, EditEventDto data, CancellationToken ct = new())
    {
        var userName = _httpContextService.GetCurrentUser();

        // Removing queued attendees here means the repository sees the final attendee list.
        if (data.AttendeesToRemove.Any())
            foreach (var item in data.AttendeesToRemove)
                data.Attendees.Remove(item);
        
        (data.Id, var changes) = await _eventEditRepository.SaveEditDto(id, data, userName, ct);

        // Presence states exist only for events that were already stored.
        if (id > 0)
            await _presenceService.UpdateStateViaEvent(id, data, ct);

        // The activity is logged as Create for id 0 and as Edit otherwise.
        await _activityLogService.AddEventEntryAsync(
                                                    data.Id,
                                                    id == 0 ? Activity.Create : Activity.Edit,
                                                    userName,
                                                    "Termin gespeichert",
                                                    ct
                                                   );

        // An export job is queued only for an existing event that the repository did not report as
        // new.
        if (id > 0 && !changes.IsNewEvent)
            await _jobService.AddEventAccessExportJob(id, ct);
        
        // Invitations go out only when the flag is set and the event is new, or its attendees,
        // time or state changed. Errors are logged and not rethrown, so the saved id is still
        // returned. Because the try block covers the whole loop, one failure stops the remaining
        // attendees from being invited.
        if (data.SendInvitationsToAttendees)
        {
            if (changes.IsNewEvent
             || changes.IsAttendeeChanged
             || changes.IsTimeChanged
             || changes.IsStateChanged)
            {
                try
                {
                    foreach (var attendee in data.Attendees)
                    {
                        await SendInvitation(data, attendee);
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Errow while sending invitation.");
                }
            }
        }
        // The contact invitation has its own try block, so a failed attendee invitation does not
        // prevent it from being sent.
        if (data.SendInvitationToContactPerson)
        {
            if (changes.IsNewEvent
             || changes.IsAttendeeChanged
             || changes.IsTimeChanged
             || changes.IsStateChanged)
            {
                try
                {
                    await SendInvitation(data, data.ContactPerson, forContact: true);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Errow while sending invitation.");
                }
            }
        }

        return data.Id;
    }

    /// <summary>
    /// Attendees without a Person, such as name-only dummy records, are skipped. After the send
    /// call, the invitation date is stamped both on the DTO and in the database.
    /// </summary>
    private async Task SendInvitation(EditEventDto eventEntity, Attendee attendee)
    {
        if (attendee.Person == null)
            return ;

        await SendInvitation(eventEntity, attendee.Person);
        attendee.InvitationDate = DateTime.Now;
        await _attendeeRepository.SetInviteDateAsync(attendee.Id, DateTime.Now);

    }
    /// <summary>
    /// For the contact, the work is handed to SendContactInvitation with the whole event, and the
    /// person argument is not used. Attendees whose block state is set get no invitation.
    /// ContactPerson is dereferenced with the null-forgiving operator, so the event must carry one.
    /// </summary>
    private async Task SendInvitation(EditEventDto eventEntity, Person person, bool forContact = false)
    {
        if (forContact)
        {
            _invitationService.SendContactInvitation(eventEntity);
            return;
        }

        if (await _blockService.GetPersonBlockState(person.Id))
            return;
        
        // ExtUid and IcsSequence are passed through so the invitation carries the event's calendar
        // identity and revision.
        var invite = new InviteDto
                     {
                         PersonId           = person.Id,
                         Person             = new PersonListDto(person),
                         EventId            = eventEntity.Id,
                         Comment            = eventEntity.Comment,
                         ExtUid             = eventEntity.ExtUid,
                         Sequence           = eventEntity.IcsSequence,
                         Description        = eventEntity.Description,
                         StartDate          = eventEntity.StartDate,
                         EndDate            = eventEntity.EndDate,
                         Status             = eventEntity.Status,
                         ContactPersonId    = eventEntity.ContactPersonId,
                         Contact            = new PersonListDto(eventEntity.ContactPerson!)
                     };
        await _invitationService.SendAttendeeInvitationAsync(invite);
    }

    /// <summary>
    /// Stores the person and the event of a device registration only when their ids are 0, using
    /// "Device" as the user name. The new ids are written into the attendee, which is not saved
    /// here. The person is handled before the event, and both ids are set on the attendee.
    /// </summary>
    public async Task SaveRegistration(DevicePersonModel personModel)
    {
        var person = personModel.Person;
        if (person.Id == 0)
        {
            var personId = await _personRepository.SaveEditDto(person.Id, person, "Device");
            personModel.PersonId = personId;
            
            personModel.Attendee.PersonId = personId;
        }

        var e = personModel.Event;
        if (e.Id == 0)
        {
            (e.Id, _) = await _eventEditRepository.SaveEditDto(e.Id, e, "Device");
            personModel.Attendee.EventId = e.Id;
        }
    }

    /// <summary>
    /// Copies an event into a new one. Attendees with a person are added again through AddAttendee,
    /// so the block and deletion checks run once more. A failed add turns the result into a
    /// Warning, and only the last such message is kept. An exception during saving becomes a Fail
    /// with value 0.
    /// </summary>
    public async Task<ValueResult<int>> CloneEventAsync(int eventId, CancellationToken ct = new ())
    {
        // The result starts as Success with value 0; the value is replaced by the new id after
        // saving.
        ValueResult<int> result = ValueResult<int>.Success(0);
        
        var oldValue = await _eventEditRepository.CreateEditDto(eventId, ct);
        if (oldValue == null)
            return ValueResult<int>.Fail(0, $"Der Termin mit der Id: '{eventId}' konnte nicht gefunden werden");

        // Mapster creates a separate DTO. Setting Id to 0 below makes SaveDataAsync take its
        // create path.
        var newValue = oldValue.Adapt<EditEventDto>();
        newValue.Id          = 0;
        newValue.Description += " Kopie";
        newValue.Attendees   = [];
        
        foreach (var attendee in oldValue.Attendees)
        {
            if (attendee.PersonId.HasValue)
            {
                var addResult = await AddAttendee(newValue, attendee.PersonId.Value);
                if (addResult.Status != ResultStatus.Success)
                    result = ValueResult<int>.Warning(0, addResult.Message);
                
            }
            else // copy the dummy record 
            {
                newValue.Attendees.Add(new()
                                       {
                                           AttendeeTypeId = oldValue.AttendeeTypeId,
                                           FirstName      = attendee.FirstName,
                                           LastName       = attendee.LastName,
                                           CompanyName    = attendee.CompanyName
                                       });
            }
        }
        
        // save new event to db
        try
        {
            result.Value = await SaveDataAsync(0, newValue, ct);
        }
        catch (Exception e)
        {
            return ValueResult<int>.Fail(0, e.Message);
        }

        return result;
    }

    /// <summary>
    /// Changes only the DTO; nothing is stored until SaveDataAsync runs. The checks run in order:
    /// undoing a queued removal, a duplicate, a blocked person or company, and a true result from
    /// AnyAsync(personId, true). Each check except the first returns a Warning and adds nothing.
    /// </summary>
    public async Task<Result> AddAttendee(EditEventDto @event, int personId)
    {
        if (@event.Attendees == null)
            throw new ArgumentNullException("Attendees");

        // This must come before the duplicate check. RemoveAttendee only queues an attendee, so a
        // removed person is still in Attendees and would otherwise be rejected as a duplicate.
        if (ReAddIfAlreadyExists(@event, personId))
            return Result.Success();
        
        if (@event.Attendees.Any(p => p.PersonId == personId))
            return Result.Warning("Die Person ist schon Teilnehmer des Termins.");

        var blockStatus = await _personRepository.GetBlockStatusAsync(personId);
        if (blockStatus.PersonIsBlocked || blockStatus.CompanyIsBlocked)
            return Result.Warning("Die Person ist gesperrt und kann nicht hinzugefügt werden.");

        if (await _personRepository.AnyAsync(personId, true))
            return Result.Warning("Die Person ist gelöscht und kann nicht hinzugefügt werden.");

        var attendee = await _personRepository.CreateAttendeeAsync(personId, @event.Id, @event.AttendeeTypeId);
        @event.Attendees.Add(attendee);
        
        return Result.Success();
    }

    private bool ReAddIfAlreadyExists(EditEventDto @event, int personId)
    {
        // if the person was removed again, this method removes it from RemoveList and returns true
        var attendee = @event.AttendeesToRemove.FirstOrDefault(p => p.PersonId == personId);
        if (attendee != null)
            @event.AttendeesToRemove.Remove(attendee);

        // Only the first queued entry for the person is taken off the removal list.
        return attendee != null;
    }

    /// <summary>
    /// Only queues the attendee in AttendeesToRemove; Attendees stays unchanged until
    /// SaveDataAsync. It throws ServiceException when the attendee is still present or is not in
    /// the event's list.
    /// </summary>
    public void RemoveAttendee(EditEventDto @event, Attendee attendee)
    {
        if (@event == null)
            throw new ArgumentNullException(nameof(@event));
        
        if (attendee == null)
            throw new ArgumentNullException(nameof(attendee));
        
        if (@event.Attendees == null)
            throw new ArgumentNullException("Attendees");
        
        if (attendee.Status == AttendanceState.Present)
            throw new ServiceException($"Der Teilnehmer '{attendee.FullName}' ist noch answesend.");
        
        if (@event.Attendees.Count == 0 || !@event.Attendees.Contains(attendee))
            throw new ServiceException($"Der Teilnehmer '{attendee.FullName}' ist nicht Teil des Termins.");
        
        @event.AttendeesToRemove.Add(attendee);
    }
    
    /// <summary>
    /// A synchronous wrapper that runs the async repository call on the thread pool and blocks on
    /// Result. Errors therefore surface as AggregateException.
    /// </summary>
    public bool AttendeeTypeIsInLocation(int attendeeTypeId, int locationId)
        => Task.Run(async () =>
                    {
                        return await _typeRepository.IsInLocationAsync(
                            attendeeTypeId,
                            locationId,
                            default
                        );
                    }).Result;

    /// <summary>
    /// Blocks on the async lookup in the same way as AttendeeTypeIsInLocation.
    /// </summary>
    public int GetDefaultAttendeeTypeId(int locationId)
        => Task.Run(async () =>
                    {
                        return await _typeRepository.GetDefaultIdAsync(locationId);
                    }).Result;

    /// <summary>
    /// Returns false when the end is still after the new start and nothing else changed. Otherwise
    /// the end is moved onto the start's date and pushed forward minute by minute to at least five
    /// minutes after the start. For example, with a start of 10:00 and an end of 09:58, seven steps
    /// give 10:05.
    /// </summary>
    public static bool SetStartDate(EditEventDto value, DateTime startDate)
    {
        value.StartDate = value.StartDate.SetDate(startDate);
        if (value.EndDate > value.StartDate)
            return false;
        
        value.EndDate = value.EndDate.SetDate(value.StartDate);
        while (value.EndDate.Subtract(value.StartDate) < new TimeSpan(0, 5, 0))
            value.EndDate = value.EndDate.AddMinutes(1);

        return true;
    }
    /// <summary>
    /// Works like SetStartDate, but the start's time is changed instead of its date.
    /// </summary>
    public static bool SetStartTime(EditEventDto value, DateTime startTime)
    {
        value.StartDate = value.StartDate.SetTime(startTime);
        if (value.EndDate > value.StartDate)
            return false;
        
        value.EndDate = value.EndDate.SetDate(value.StartDate);
        while (value.EndDate.Subtract(value.StartDate) < new TimeSpan(0, 5, 0))
            value.EndDate = value.EndDate.AddMinutes(1);

        return true;
    }
    
    /// <summary>
    /// This mirrors SetStartDate: if the end is no longer after the start, the start moves onto the
    /// end's date and is pulled back one minute at a time. For example, with an end of 10:00 and a
    /// start of 10:03, eight steps give a start of 09:55.
    /// </summary>
    public static bool SetEndDate(EditEventDto value, DateTime endDate)
    {
        value.EndDate = value.EndDate.SetDate(endDate);

        if (value.EndDate > value.StartDate)
            return false;
        
        value.StartDate = value.StartDate.SetDate(value.EndDate);
        while (value.EndDate.Subtract(value.StartDate) < new TimeSpan(0, 5, 0))
            value.StartDate = value.StartDate.AddMinutes(-1);

        return true;
    }
    /// <summary>
    /// Works like SetEndDate, but the end's time is changed instead of its date.
    /// </summary>
    public static bool SetEndTime(EditEventDto value, DateTime endTime)
    {
        value.EndDate = value.EndDate.SetTime(endTime);

        if (value.EndDate > value.StartDate)
            return false;

        value.StartDate = value.StartDate.SetDate(value.EndDate);
        while (value.EndDate.Subtract(value.StartDate) < new TimeSpan(0, 5, 0))
            value.StartDate = value.StartDate.AddMinutes(-1);

        return true;
    }

    /// <summary>
    /// Reads only the configured id, without the deleted and host checks of
    /// GetDefaultContactPersonId. A missing type or an unset default yields 0.
    /// </summary>
    public async Task<int> GetDefaultContactPersonIdAsync(int attendeeTypeId, CancellationToken ct)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        return await context.AttendeeTypes
                      .Where(p => p.Id == attendeeTypeId)
                      .Select(p => p.DefaultContactPersonId)
                      .FirstOrDefaultAsync(ct) ?? 0;
    }
}
