/*
 * Validates a Workplace by requiring both a default badge printer id and a default report printer
 * id.
 */
using FluentValidation;
using SyveTor.Shared.Entities;

namespace SyveTor.Services.Validation;

public class WorkplaceValidator : AbstractValidator<Workplace>
{
    public WorkplaceValidator()
    {
        RuleFor(p => p.DefaultBadgePrinterId).NotEmpty().WithMessage("Der Ausweisdrucker darf nicht leer sein.");
        RuleFor(p => p.DefaultReportPrinterId).NotEmpty().WithMessage("Der Dokumentendrucker darf nicht leer sein.");
    }
}
