/*
 * Validates an EditCompanyDto: the name must be non-empty and unique, and each of the ten free
 * fields gets rules from the Company field definitions. Uniqueness is asked of
 * ValidateCompanyName, while the required flag and checkbox type come from
 * FieldDefinitionStateProvider.
 */
using System.Linq.Expressions;
using FluentValidation;
using SyveTor.Shared.Entities;
using SyveTor.Shared.States;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Services.Validation;

public class CompanyValidator : AbstractValidator<EditCompanyDto>
{
    /// <summary>
    /// Maps each two-digit free-field identifier to its property, so one loop builds rules for all
    /// ten fields.
    /// </summary>
    private static readonly Dictionary<string, Expression<Func<EditCompanyDto, string?>>> FreeFields =
        new() { ["01"] = p => p.FreeField1, ["02"] = p => p.FreeField2, ["03"] = p => p.FreeField3, ["04"] = p => p.FreeField4, ["05"] = p => p.FreeField5, ["06"] = p => p.FreeField6, ["07"] = p => p.FreeField7, ["08"] = p => p.FreeField8, ["09"] = p => p.FreeField9, ["10"] = p => p.FreeField10 };

    private readonly ValidateCompanyName _validateCompanyName;

    public CompanyValidator(ValidateCompanyName validateCompanyName, FieldDefinitionStateProvider fieldDefinition)
    {
        _validateCompanyName = validateCompanyName;
        RuleFor(p => p.Name).NotEmpty().WithMessage("Der Firmenname darf nicht leer sein.").Must((c, _) => CompanyNameIsUnique(c)).WithMessage("Eine Firma mit diesem Namen existiert bereits.");
        BuildFreeFieldRules(fieldDefinition, FieldTarget.Company);
    }

    private void BuildFreeFieldRules(FieldDefinitionStateProvider fieldDefinition, FieldTarget target)
    {
        foreach (var (identifier, expr) in FreeFields)
        {
            // IsRequired runs on each validation, and ApplyConditionTo.CurrentValidator limits
            // that condition to this NotEmpty check alone.
            RuleFor(expr)
            .NotEmpty()
            .When(_ => fieldDefinition.IsRequired(identifier, target), ApplyConditionTo.CurrentValidator)
            .WithMessage($"Das Freifeld{identifier} darf nicht leer sein.");

            // The field type is read once while the validator is built, and the checkbox rule then
            // applies whether or not the field is required.
            if (fieldDefinition.FieldType(identifier, target) == FieldType.Checkbox)
            {
                RuleFor(expr)
                   .Must(x => fieldDefinition.CheckboxValidValues.Contains(x))
                    .WithMessage($"Das Freifeld{identifier} darf nicht 'undefiniert' sein.");
            }
        }
    }

    private bool CompanyNameIsUnique(EditCompanyDto c)
    {
        // Runs the async uniqueness check on the thread pool and blocks on Result, because this
        // Must rule is synchronous.
        return Task.Run(async () => await _validateCompanyName.CompanyNameIsUnique(c.Id, c.Name)).Result;
    }
}
