using System.Globalization;

namespace SyveTor.Shared.TransferObjects;

/// <summary>
/// Active language for pick lists. Culture and DisplayName are derived from Locale.
/// </summary>
public class ListLanguageDto : BaseDto
{
    public string Locale { get; set; } = "";

    /// <summary>
    /// Locale under the entity's name, so Mapster carries it between Language and this DTO in both
    /// directions (device language lists).
    /// </summary>
    public string LocaleName
    {
        get => Locale;
        set => Locale = value;
    }

    public CultureInfo Culture => CultureInfo.GetCultureInfo(Locale);

    public string DisplayName => Culture.DisplayName;
}
