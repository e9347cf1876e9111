/*
 * Copies free-field values from an entity into a DTO, keyed by each definition's display name; the
 * Identifier picks a FreeFieldN property on IFreeField by reflection, and checkbox values become
 * German labels.
 */
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;
using System.Reflection;
using System.Text.RegularExpressions;

namespace SyveTor.Data.Helpers;

public static class FreeFieldUtils
{
    private static readonly Regex RemoveLeadingZeros = new("^0+", RegexOptions.Compiled);

    public static void PopulateFreeFields<T>(List<T> fields, IFreeField source, IFreeFieldDto target)
        where T : FieldDefinition
    {
        foreach (var field in fields)
        {
            // For example, Identifier "007" becomes "7", giving FreeField7; if no such property
            // exists, the value is empty.
            var fieldIdentifier = RemoveLeadingZeros.Replace(field.Identifier, "");
            var propertyName = $"FreeField{fieldIdentifier}";
            var property = typeof(IFreeField).GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);
            var displayName = field.Name;
            var value = property?.GetValue(source) as string ?? "";

            if (field.Type == FieldType.Checkbox)
            {
                // Any value other than exactly "true" or "false", including an empty one, shows as
                // "Undefiniert".
                value = value switch
                {
                    "true" => "Ja",
                    "false" => "Nein",
                    _ => "Undefiniert"
                };
            }

            target.FreeFields.Add(displayName, value);
        }
    }
}
