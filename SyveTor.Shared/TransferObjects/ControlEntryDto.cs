/*
 * Describes one access control entry: when it happened, who it concerns (name, company, external
 * reference), which badge and event, direction and status, and the source that recorded it.
 * Display names label these for forms. Event dates, contact person and location add context.
 */
using System.ComponentModel.DataAnnotations;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Results;

namespace SyveTor.Shared.TransferObjects;

public class ControlEntryDto() : BaseDto
{
    public DateTime? DateTime { get; set; }

    [Display(Name = "Vorname")]
    public string? FirstName { get; set; }

    [Display(Name = "Nachname")]
    public string? LastName { get; set; }

    [Display(Name = "Firma")]
    public string? CompanyName { get; set; }

    [Display(Name = "Ausweis")]
    public int? BadgeId { get; set; }

    [Display(Name = "Termin")]
    public int? EventId { get; set; }

    [Display(Name = "Richtung")]
    public Direction Direction { get; set; }

    [Display(Name = "Status")]
    public ControlEntryStatus Status { get; set; }

    [Display(Name = "Ext. Referenz")]
    public string? ExternalPersonRef { get; set; }

    [Display(Name = "Quelle")]
    [MaxLength(40)]
    public string? Sender { get; set; }

    public DateTime? EventStartDate { get; set; }
    public DateTime? EventEndDate { get; set; }
    public string? EventContactPerson { get; set; }
    public int? LocationId { get; set; }

    /// <summary>
    /// Get-only and initialised empty, so callers add results to it but cannot replace it.
    /// </summary>
    public ResultCollection ResultCollection { get; } = [];
}
