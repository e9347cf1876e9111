/*
 * Edit form model for a printer. It is copied to and from the Printer entity, with the same six
 * fields in both directions, Id included.
 */
using System.ComponentModel.DataAnnotations;
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

public class EditPrinterDto : BaseDto
{
    [Required]
    public string? Name { get; set; }

    [Required]
    public string? PrinterName { get; set; }

    [Required]
    public PrinterType Type { get; set; }

    [Required]
    public bool IsDeactivated { get; set; }

    [Required]
    public bool IsBlocked { get; set; }

    public EditPrinterDto()
    {
    }

    public EditPrinterDto(Printer value) => CopyTo(value, this);

    public static void CopyTo(Printer source, EditPrinterDto target)
    {
        target.Id = source.Id;
        target.Name = source.Name;
        target.PrinterName = source.PrinterName;
        target.Type = source.Type;
        target.IsBlocked = source.IsBlocked;
        target.IsDeactivated = source.IsDeactivated;
    }

    /// <summary>
    /// Also overwrites the entity's Id with the form's Id.
    /// </summary>
    public static void CopyTo(EditPrinterDto source, Printer target)
    {
        target.Id = source.Id;
        target.Name = source.Name;
        target.PrinterName = source.PrinterName;
        target.Type = source.Type;
        target.IsBlocked = source.IsBlocked;
        target.IsDeactivated = source.IsDeactivated;
    }
}
