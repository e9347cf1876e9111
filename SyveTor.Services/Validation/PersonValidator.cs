/*
 * Validates a PersonEditDto: a non-blank e-mail address must be unique, and each of the ten free
 * fields is checked against the Person field definitions. The rule kind per field is chosen when
 * the validator is built, while ValidateFreeField decides at validation time whether the field is
 * required.
 */
using System.Linq.Expressions;
using FluentValidation;
using SyveTor.Shared.Entities;
using SyveTor.Shared.States;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Services.Validation;

public class PersonValidator : AbstractValidator<PersonEditDto>
{
    private readonly FieldDefinitionStateProvider _fieldDefinition;
    private readonly ValidateEmail _validateEmail;
    private readonly ValidateFreeField _validateFreeField;

    private static readonly Dictionary<string, Expression<Func<PersonEditDto, string?>>> FreeFields =
        new() { ["01"] = p => p.FreeField1, ["02"] = p => p.FreeField2, ["03"] = p => p.FreeField3, ["04"] = p => p.FreeField4, ["05"] = p => p.FreeField5, ["06"] = p => p.FreeField6, ["07"] = p => p.FreeField7, ["08"] = p => p.FreeField8, ["09"] = p => p.FreeField9, ["10"] = p => p.FreeField10 };

    public PersonValidator(ValidateEmail validateEmail, FieldDefinitionStateProvider fieldDefinition, ValidateFreeField validateFreeField)
    {
        _validateEmail = validateEmail;
        _fieldDefinition = fieldDefinition;
        _validateFreeField = validateFreeField;
        RuleFor(p => p.EmailAddress).Must((c, _) => MailIsUnique(c)).WithMessage("Die E-Mail Adresse ist schon vergeben.");
        BuildFreeFieldRules(FieldTarget.Person);
    }

    private void BuildFreeFieldRules(FieldTarget target)
    {
        foreach (var (identifier, expr) in FreeFields)
        {
            // The display name is resolved at construction and baked into the message, falling
            // back to the identifier such as "03".
            var fieldName = _validateFreeField.GetFieldName(identifier, target);

            // Checkbox fields must hold a valid checkbox value when required; other fields must be
            // non-blank when required.
            if (_fieldDefinition.FieldType(identifier, target) == FieldType.Checkbox)
            {
                RuleFor(expr)
                    .Must(p => _validateFreeField.IsNotUndefined(identifier, target, p))
                    .WithMessage($"Das Feld '{fieldName}' darf nicht 'undefiniert' sein.");
            }
            else
            {
                RuleFor(expr)
                    .Must(p => _validateFreeField.IsNotEmpty(identifier, target, p))
                    .WithMessage($"Das Feld '{fieldName}' darf nicht leer sein.");
            }
        }
    }

    private bool MailIsUnique(PersonEditDto p)
    {
        // A blank address skips the uniqueness check, so several persons may leave it empty.
        if (string.IsNullOrWhiteSpace(p.EmailAddress))
        {
            return true;
        }

        return _validateEmail.CheckIfUnique(p.Id, p.EmailAddress);
    }
}
