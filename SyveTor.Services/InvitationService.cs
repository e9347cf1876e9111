/*
 * Sends event invitations by mail and imports events from iCalendar text. On the sending side,
 * attendee invitations are stored or refreshed as Invitation rows before an ICS string is built
 * and passed with them to the mail sender; contact invitations only build and send the ICS. On the
 * import side, each event in a parsed calendar loads an edit DTO by its Uid, has the calendar
 * fields mapped onto it, and matches organizer and attendees to persons by e-mail address. Persons
 * not found are created in memory and stored when the DTO is saved. Each import and host check
 * opens its own DbContext from the factory.
 */
using System.Text.RegularExpressions;
using MapsterMapper;
using Microsoft.EntityFrameworkCore;
using MimeKit;
using Ical.Net;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Ical.Net.Serialization;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Services.MailSender;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.TransferObjects;
using Attendee = Ical.Net.DataTypes.Attendee;
using EventStatus = SyveTor.Shared.Entities.EventStatus;

namespace SyveTor.Services;

public class InvitationService(IDbContextFactory<ApplicationDbContext> contextFactory, MailSenderService mailService, IMapper mapper, Settings<ImapSettings> icsSettings, Settings<SmtpSettings> emailSettings){
  private readonly IDbContextFactory<ApplicationDbContext> _contextFactory=contextFactory;

  private static readonly Regex ClearUriRegex = new("^mailto\\:", RegexOptions.Compiled);
  private readonly EventEditRepository _eventRepository=new(contextFactory);
  private readonly MailSenderService _mailService = mailService;
  private readonly IMapper _mapper = mapper;
  private readonly InvitationRepository _repository = new(contextFactory);

  private readonly Settings<ImapSettings> _icsSettings = icsSettings;
  private readonly Settings<SmtpSettings> _emailSettings = emailSettings;

  /// <summary>
  /// True only when a person who is not deleted, may host and has exactly this address exists.
  /// </summary>
  public async Task<bool> EmailCanCreateEvent(string eMailAddress, CancellationToken ct){
    await using var context = await  _contextFactory.CreateDbContextAsync(ct);
    return await context.Persons .Where(p=>!p.IsDeleted && p.CanHost && p.EmailAddress == eMailAddress).AnyAsync(ct);
  }

  public async Task SendAttendeeInvitationAsync(InviteDto data){
    if (string.IsNullOrWhiteSpace(data.Person.EmailAddress)){
      throw new ServiceException($"Die Person {data.Person.FullName} hat keine E-Mail Adresse, eine Einladung kann nicht gesendet werden.");
    }
    Invitation invite;
    // A used invitation gets a fresh code and its use state reset, so the mail carries a code that
    // works again; an unused one keeps its code and is marked as an update.
    if (await _repository.AnyAsync(data.PersonId, data.EventId)){
      invite=await _repository.LoadAsync(data.PersonId, data.EventId);
      if (invite.IsUsed){
        invite.InvitationCode= Invitation.GenerateInvitationCode();
        invite.IsUsed = false;
        invite.UseDate = null;
      }
      else{
        invite.IsUpdate = true;
      }
    }
    else{
      invite=new (){
        InvitationCode = Invitation.GenerateInvitationCode(),
        PersonId = data.PersonId,
        EventId = data.EventId,
        IsUpdate = false,
        IsUsed = false
      };
    }
    // The invitation is saved before the mail is sent, so a failing mail still leaves the stored
    // code and send date behind.
    invite.SendDate=DateTime.Now;
    await _repository.SaveAsync(invite);
    var icsFile=CreateIcs(data);
    await _mailService.SendInvitationMail(data, invite, icsFile);
  }


  public void SendContactInvitation(EditEventDto data)
  {
    if (string.IsNullOrWhiteSpace(data.ContactPerson.EmailAddress))
    {
      throw new ServiceException($"Die Person {data.ContactPerson.FullName} hat keine E-Mail Adresse, eine Einladung kann nicht gesendet werden.");
    }
    // Nothing is persisted for the contact person, unlike attendee invitations.
    var icsFile = CreateIcs(data);
    _mailService.SendInvitationMailForContact(data, false, icsFile);
  }

  public Task<Invitation> LoadAsync(string invitationCode, CancellationToken ct= new CancellationToken())
  {
    return _repository.LoadAsync(invitationCode, ct);
  }

  public Task SetUsedAsync(string invitationCode, CancellationToken ct = new CancellationToken()) { return _repository.SetUsedAsync(invitationCode, ct); }
  public Task<bool> CodeExistsAsync(string invitationCode, CancellationToken ct = new CancellationToken()) { return _repository.CodeExistsAsync(invitationCode, ct); }

  /// <summary>
  /// Events are processed one after another, each in its own context; a calendar without events
  /// changes nothing.
  /// </summary>
  public async Task CreateOrUpdateEvent(string icsFile, CancellationToken ct=new CancellationToken())
  {
    var c = Calendar.Load(icsFile);
    if (!c.Events.Any()){
      return;
    }
    foreach (var calendarEvent in c.Events){
      await InternalCreateOrUpdateEvent(calendarEvent, ct);
    }
    
  }

  private static string GetEMailFromUri(Uri uri){
    // Only mailto URIs are accepted, so an organizer or attendee given by another scheme aborts
    // the import with InvalidDataException.
    if (uri.Scheme != Uri.UriSchemeMailto){
      throw new InvalidDataException("The supplied URI is no e-mail address.");
    }
    return ClearUriRegex.Replace(uri.AbsoluteUri, "");
  }

  /// <summary>
  /// Resolves an Organizer or Attendee to the first non-deleted person with the same address.
  /// Otherwise a new Person with Id 0 is returned without being added to the context; its whole
  /// common name goes into LastName, and only organizers get CanHost.
  /// </summary>
  private async Task<Person> FindOrCreatePerson(ApplicationDbContext context, EncodableDataType data, CancellationToken ct){
    string name;
    string eMailAddress;
    if (data is Organizer organizer){
      name = organizer.CommonName;
      eMailAddress=GetEMailFromUri(organizer.Value);
    }else
      if (data is Attendee attendee){
        name = attendee.CommonName;
        eMailAddress=GetEMailFromUri(attendee.Value);
      }
      else{
        throw new InvalidDataException("The given Calendar Object is neither an Organizer nor an Attendee.");
      }

      var person= await context.Persons
        .Where(p=>!p.IsDeleted && p.EmailAddress== eMailAddress)
        .FirstOrDefaultAsync(ct);
      if (person== null){
        person=new Person(){
          LastName = name,
          EmailAddress = eMailAddress,
          Source = "ICS",
          ImportDate = DateTime.Now,
          CanHost = data is Organizer
        };
      }

      return person;
  }

  private async Task InternalCreateOrUpdateEvent(CalendarEvent eventEntry, CancellationToken ct){
    await using var context=await _contextFactory.CreateDbContextAsync(ct);
    var dto=await _eventRepository.CreateEditDto(eventEntry.Uid, ct);
    // The mapper overlays the calendar fields onto the loaded DTO.
    _mapper.Map(eventEntry, dto);

    var contactPerson = await FindOrCreatePerson(context, eventEntry.Organizer, ct);
    // For an organizer not yet stored this is 0.
    dto.ContactPersonId=contactPerson.Id;
    // FirstAsync throws when no attendee type is marked as default.
    var defaultAttendeeTypeId = await context
      .AttendeeTypes.Where(p => p.IsDefault)
      .Select(p => p.Id)
      .FirstAsync(ct);
    IList<int> toRemove = new List<int>();

    // Existing attendees whose person's address no longer ends any calendar attendee URI are
    // marked for removal; attendees without a person or address are kept.
    for (var i = 0; i < dto.Attendees.Count; i++){
      var personId = dto.Attendees[i].PersonId.GetValueOrDefault();
      var mail =await context.Persons.Where(p => p.Id == personId).Select(p => p.EmailAddress).FirstOrDefaultAsync(ct);
      if (!string.IsNullOrWhiteSpace(mail) &&
          !eventEntry.Attendees.Any(p => p.Value.AbsoluteUri.EndsWith(mail))){
        toRemove.Add(i);
      }
    }
    // Removing from the highest index down keeps the earlier indices valid: with marks at 1 and 3,
    // entry 3 goes first, then entry 1.
    foreach (var i in toRemove.Reverse()){
      dto.Attendees.RemoveAt(i);
    }

    foreach (var data in eventEntry.Attendees){
      var eMailAddress = GetEMailFromUri(data.Value);
      // The configured mailbox address is itself listed as an attendee and must not become a
      // person.
      if (eMailAddress== _icsSettings.Value.IcsMailAddress){
        continue;
      }

      Person person;
      // Reusing the organizer's instance avoids creating a second new Person when the organizer
      // also appears as an attendee.
      if (contactPerson.EmailAddress== eMailAddress){
        person = contactPerson;
      }
      else{
        person = await FindOrCreatePerson(context, data, ct);
      }

      // Stored persons already attending are skipped; new persons (Id 0) are always added.
      if (person.Id>0 && dto.Attendees.Any(p=>p.PersonId==person.Id)){
        continue;
      }

      var att = new SyveTor.Shared.Entities.Attendee(){
        PersonId = person.Id,
        FirstName = person.FirstName,
        LastName = person.LastName,
        AttendeeTypeId = defaultAttendeeTypeId,
        CompanyName = person.Company?.Name
      };
      // Attaching the unsaved person lets saving the attendee insert it as well.
      if (person.Id < 1){
        att.Person = person;
      }

      dto.Attendees.Add(att);
    }

    // The DTO, including added and removed attendees, is saved under the name "MailService".
    await _eventRepository.SaveEditDto(dto.Id, dto, "MailService", ct);
  }

  /// <summary>
  /// Builds a single-event calendar for one attendee mail, with the event contact as organizer and
  /// as the only attendee, in the CHAIR role and already accepted. A cancelled status yields method
  /// CANCEL and event status CANCELLED, otherwise PUBLISH and CONFIRMED; Uid and Sequence come from
  /// the DTO.
  /// </summary>
  private static string CreateIcs(InviteDto data){
    var tzd = new VTimeZone("Europe/Berlin");
    var c = new Calendar{
      Method = data.Status== EventStatus.Cancelled? "CANCEL":"PUBLISH",
      ProductId = "SmartEntryVisit",
      TimeZones = { tzd },
      Version = "2.0",
    };
    var o = new Organizer{
      CommonName = data.Contact.FullName,
      Value=new Uri($"mailto:{data.Contact.EmailAddress}")
    };

    var ce = new CalendarEvent{
      Summary = data.Description,
      Organizer = o,
      Start = new CalDateTime(data.StartDate.ToUniversalTime()),
      End = new CalDateTime(data.EndDate.ToUniversalTime()),
      DtStart = new CalDateTime(data.StartDate, tzd.TzId),
      DtEnd   = new CalDateTime(data.EndDate,   tzd.TzId),
      DtStamp = new CalDateTime(DateTime.UtcNow),
      Description = data.Comment,
      Uid = data.ExtUid,
      Sequence = data.Sequence,
      Status = data.Status== EventStatus.Cancelled? "CANCELLED": "CONFIRMED"
    };

    // Cancelled events get no reminder; the trigger of minus one day shows a display alarm 24
    // hours before the start.
    if (data.Status!= EventStatus.Cancelled){
      ce.Alarms.Add(new Alarm{
        Trigger = new Trigger(Duration.FromTimeSpanExact(new TimeSpan(-1, 0, 0, 0))),
        Action = "DISPLAY"
      });
    }

    ce.Categories.Add("SMARTentry Visit");

    var att = new Attendee{
      CommonName = data.Contact.FullName,
      ParticipationStatus = "ACCEPTED",
      Rsvp = false,
      Value = new Uri($"mailto:{data.Contact.EmailAddress}"),
      Role = "CHAIR"
    };

    ce.Attendees.Add(att);

    c.Events.Add(ce);

    var serializer = new CalendarSerializer();
    return serializer.SerializeToString(c);
  }

  /// <summary>
  /// Like the attendee variant, but the organizer is the configured sender address, the sequence is
  /// IcsSequence, and every event attendee is listed as a required participant after the contact
  /// person.
  /// </summary>
  private string CreateIcs(EditEventDto data)
  {
    var tzd = new VTimeZone("Europe/Berlin");
    var c = new Calendar{
      Method = data.Status == EventStatus.Cancelled ? "CANCEL" : "PUBLISH",
      ProductId = "SmartEntryVisit",
      TimeZones = { tzd },
      Version = "2.0",
    };
    var o = new Organizer
    {
      CommonName = "SMARTentry Visit",
      Value = new Uri($"mailto:{_emailSettings.Value.From}")
    };

    var ce = new CalendarEvent
    {
      Summary = data.Description,
      Organizer = o,
      Start = new CalDateTime(data.StartDate.ToUniversalTime()),
      End = new CalDateTime(data.EndDate.ToUniversalTime()),
      DtStart = new CalDateTime(data.StartDate, tzd.TzId),
      DtEnd = new CalDateTime(data.EndDate, tzd.TzId),
      DtStamp = new CalDateTime(DateTime.UtcNow),
      Description = data.Comment,
      Uid = data.ExtUid,
      Sequence = data.IcsSequence,
      Status = data.Status == EventStatus.Cancelled ? "CANCELLED" : "CONFIRMED"
    };

    if (data.Status != EventStatus.Cancelled)
    {
      ce.Alarms.Add(new Alarm
      {
        Trigger = new Trigger(Duration.FromTimeSpanExact(new TimeSpan(-1, 0, 0, 0))),
        Action = "DISPLAY"
      });
    }

    ce.Categories.Add("SMARTentry Visit");

    var att = new Attendee
    {
      CommonName = data.ContactPerson.FullName,
      ParticipationStatus = "ACCEPTED",
      Rsvp = false,
      Value = new Uri($"mailto:{data.ContactPerson.EmailAddress}"),
      Role = "CHAIR"
    };

    ce.Attendees.Add(att);

    foreach (var attendee in data.Attendees)
    {
      var eventAttendee = new Attendee
      {
        CommonName = attendee.FullName,
        ParticipationStatus = "ACCEPTED",
        Rsvp = false,
        Role = "REQ-PARTICIPANT"
      };
      // Attendees without a linked Person are listed by name only, with no mail address.
      if (attendee.Person is not null)
      {
        eventAttendee.Value = new Uri($"mailto:{attendee.Person.EmailAddress}");
      }

      ce.Attendees.Add(eventAttendee);
    }


    c.Events.Add(ce);

    var serializer = new CalendarSerializer();
    return serializer.SerializeToString(c);
  }

}
