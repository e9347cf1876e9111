/*
 * Validates an EditEventDto: contact person, attendee type and location must be set, and a saved
 * event may not become completed or cancelled while persons are still counted as present. The
 * count comes from an EventRepository built on the injected context factory.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Services.Validation;

public class EventValidator : AbstractValidator<EditEventDto>
{
    private readonly EventRepository _eventRepository;

    public EventValidator(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _eventRepository = new EventRepository(contextFactory);
        RuleFor(p => p.ContactPersonId).NotEmpty().WithMessage("Der Ansprechpartner darf nicht leer sein.");
        RuleFor(p => p.AttendeeTypeId).NotEmpty().WithMessage("Der Besuchertyp darf nicht leer sein.");
        RuleFor(p => p.LocationId).NotEmpty().WithMessage("Der Standort darf nicht leer sein.");
        RuleFor(p => p.Status).MustAsync(CheckState).WithMessage((_, status) => $"Der Status kann nicht auf {EnumHelper.GetDisplayName(status)} gesetzt werden, da noch Teilnehmer anwesend sind.");
    }

    async private Task<bool> CheckState(EditEventDto data, EventStatus status, CancellationToken ct)
    {
        // An id below 1 is treated as a new event and passes without a database query.
        if (data.Id < 1)
        {
            return true;
        }

        var presentPersons = await _eventRepository.CountPresentPersonsAsync(data.Id, ct);

        // For example, Completed with 2 present persons fails and Completed with 0 passes.
        if ((data.Status == EventStatus.Completed || data.Status == EventStatus.Cancelled) && presentPersons > 0)
        {
            return false;
        }

        return true;
    }
}
