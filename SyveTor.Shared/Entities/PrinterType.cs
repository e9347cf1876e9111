/*
 * Printer kinds for documents and badges, with German display names. ReportPrinter has the value 0
 * and is the default.
 */
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

namespace SyveTor.Shared.Entities
{
    [PublicAPI]
    public enum PrinterType
    {
        [Display(Name = "Dokument-Drucker")]
        ReportPrinter,

        [Display(Name = "Ausweis-Drucker")]
        BadgePrinter
    }
}
