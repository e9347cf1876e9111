/*
 * Answers per-field validation questions from FieldDefinitionStateProvider; a field that is not
 * required passes either check whatever its value.
 */
using SyveTor.Shared.Entities;
using SyveTor.Shared.States;

namespace SyveTor.Services.Validation;

public class ValidateFreeField(FieldDefinitionStateProvider state)
{
    public bool IsNotEmpty(string identifier, FieldTarget target, string? value)
    {
        return !state.IsRequired(identifier, target) || !string.IsNullOrWhiteSpace(value);
    }

    public bool IsNotUndefined(string identifier, FieldTarget target, string? value)
    {
        return !state.IsRequired(identifier, target) || state.CheckboxValidValues.Contains(value);
    }

    public string GetFieldName(string identifier, FieldTarget target)
    {
        // Falls back to the raw identifier when the state holds no name for the field.
        return state.GetFieldName(identifier, target) ?? identifier;
    }
}
