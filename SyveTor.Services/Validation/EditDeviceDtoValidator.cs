/*
 * Applies the Device location and language rules to an EditDeviceDto, testing Languages with Any()
 * instead of Count.
 */
using FluentValidation;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Services.Validation;

public class EditDeviceDtoValidator : AbstractValidator<EditDeviceDto>
{
    public EditDeviceDtoValidator()
    {
        RuleFor(p => p.LocationId).NotEmpty().WithMessage("Der Standort darf nicht leer sein.");
        RuleFor(p => p.Languages).Must(p => p.Any()).WithMessage("Es muss mindestens eine Sprache definiert sein.");
    }
}
