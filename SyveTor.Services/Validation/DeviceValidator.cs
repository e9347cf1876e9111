/*
 * Validates a Device: a location id must be set and the Languages collection must hold at least
 * one entry, checked by Count.
 */
using FluentValidation;
using SyveTor.Shared.Entities;

namespace SyveTor.Services.Validation;

public class DeviceValidator : AbstractValidator<Device>
{
    public DeviceValidator()
    {
        RuleFor(p => p.LocationId).NotEmpty().WithMessage("Der Standort darf nicht leer sein.");
        RuleFor(p => p.Languages).Must(p => p.Count > 0).WithMessage("Es muss mindestens eine Sprache definiert sein.");
    }
}
