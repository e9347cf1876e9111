/*
 * Reads attributes placed on enum members and builds a display name from them.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace SyveTor.Shared.Helpers;

public static class EnumHelper
{
    public static TAttribute? GetAttribute<TAttribute>(Enum value) where TAttribute : Attribute =>
        value.GetType().GetField(value.ToString())?.GetCustomAttribute<TAttribute>();

    public static bool HasAttribute<TAttribute>(Enum value) where TAttribute : Attribute =>
        GetAttribute<TAttribute>(value) is not null;

    /// <summary>
    /// The Display name, else the Description, else the member's name.
    /// </summary>
    public static string GetDisplayName(this Enum value) =>
        GetAttribute<DisplayAttribute>(value)?.GetName()
        ?? GetAttribute<DescriptionAttribute>(value)?.Description
        ?? value.ToString();
}
