using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using SyveTor.Shared.Attributes;
using SyveTor.Shared.Helpers;

namespace SyveTor.Shared.Entities;

/// <summary>
/// Time window during which access is granted for an event on the given days.
/// </summary>
public class EventAccessPlan : Entity
{
    [Required]
    [Description("Ein Besuchsvorgang.")]
    [ForeignKey("EventId")]
    public Event? Event { get; set; }
    public int EventId { get; set; }

    /// <summary>
    /// Days is stored as a plain int rather than a date entity.
    /// </summary>
    [Required]
    [Description("The week days on which the time constrains are active.")]
    public int Days { get; set; } // no date entity for flexibility reasons

    /// <summary>
    /// The Range of 00:00 to 23:59 is applied to a TimeSpan, while the message describes a value in HHMM
    /// form.
    /// </summary>
    [Required]
    [Range(typeof(TimeSpan), "00:00", "23:59", ErrorMessage = "The time has to be between 0 and 2359")]
    [Description("The time after which the access is granted.")]
    public TimeSpan StartTime { get; set; }

    [Required]
    [Range(typeof(TimeSpan), "00:00", "23:59", ErrorMessage = "The time has to be between 0 and 2359")]
    [Description("The time until the access is granted.")]
    public TimeSpan EndTime { get; set; }
}
