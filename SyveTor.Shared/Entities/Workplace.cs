/*
 * Describes a stored workstation record identified by its host name, which tracks the last user
 * and login time, a blocked flag, and optional default badge and report printers.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SyveTor.Shared.Entities;

public class Workplace : Entity
{
    [Required]
    public string HostName { get; set; }
    public string LastUser { get; set; }
    public DateTime? LastLogin { get; set; }
    public bool IsBlocked { get; set; }
    
    /// <summary>
    /// The printer object is excluded from mapping, so only the nullable id below is stored.
    /// </summary>
    [NotMapped]
    [ForeignKey("DefaultBadgePrinterId")]
    public Printer DefaultBadgePrinter{ get; set; }
    public int? DefaultBadgePrinterId { get; set; }

    [NotMapped]
    [ForeignKey("DefaultReportPrinterId")]
    public Printer DefaultReportPrinter { get; set; }
    public int? DefaultReportPrinterId { get; set; }
}
