/*
 * Print layout edit form copied both ways with PrintLayout, field for field, plus a bare
 * Id-and-name DTO for picking a layout.
 */
using SyveTor.Shared.Entities;
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.TransferObjects;

public class PrintLayoutEditDto : BaseDto
{
    [Required]
    public string Name { get; set; } = string.Empty;
    [Required]
    public PrintLayoutType Type { get; set; }
    [Required]
    public string FileName { get; set; } = string.Empty;
    public bool IsDefault { get; set; }

    public PrintLayoutEditDto() { }
    public PrintLayoutEditDto(PrintLayout value) => CopyTo(value, this);

    public static void CopyTo(PrintLayout source, PrintLayoutEditDto target)
    {
        target.Id = source.Id;
        target.Name = source.Name;
        target.Type = source.Type;
        target.FileName = source.FileName;
        target.IsDefault = source.IsDefault;
    }
    /// <summary>
    /// Also copies Id, so mapping onto a loaded entity replaces its key with the DTO's; a new DTO
    /// carries 0.
    /// </summary>
    public static void CopyTo(PrintLayoutEditDto source, PrintLayout target)
    {
        target.Id = source.Id;
        target.Name = source.Name;
        target.Type = source.Type;
        target.FileName = source.FileName;
        target.IsDefault = source.IsDefault;
    }
}
/// <summary>
/// Carries only Id and Name and has no copy methods.
/// </summary>
public class SelectPrintLayoutDto : BaseDto
{
    public string Name { get; set; }
}
