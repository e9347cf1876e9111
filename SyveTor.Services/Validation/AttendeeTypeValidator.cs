/*
 * Validates an AttendeeType: a default layout must be set, and a type may not be blocked and
 * default at once.
 */
using FluentValidation;
using SyveTor.Shared.Entities;

namespace SyveTor.Services.Validation;

public class AttendeeTypeValidator : AbstractValidator<AttendeeType>
{
    public AttendeeTypeValidator()
    {
        RuleFor(p => p.DefaultLayoutId).NotEmpty().WithMessage("Das Standard-Ausweislayout darf nicht leer sein.");
        // The two mirrored rules report the blocked-and-default conflict on both properties.
        RuleFor(p => p.IsBlocked).NotEqual(true).When(t => t.IsDefault).WithMessage("Ein Besuchertyp kann nicht gleichzeitig gesperrt und der Standard sein.");
        RuleFor(p => p.IsDefault).NotEqual(true).When(t => t.IsBlocked).WithMessage("Ein Besuchertyp kann nicht gleichzeitig gesperrt und der Standard sein.");
    }
}
