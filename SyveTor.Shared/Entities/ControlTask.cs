/*
 * Defines a stored task entity linked to an attendee type and a direction, with validation
 * attributes that limit its name length and trigger frequency.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.Entities;



public class ControlTask : Entity
{
    
    [Display(Name = "Teilnehmertyp")]
    public AttendeeType AttendeeType { get; set; }
    public Int32? AttendeeTypeId { get; set; }
    [Required]
    [MinLength(4, ErrorMessage = "Name muss mindestens 4 Zeichen lang sein.")]
    public string Name { get; set; }
    /// <summary>
    /// The range check accepts 0 through 100 inclusive, so a value such as 101 fails with the given
    /// message.
    /// </summary>
    [Required]
    [Range(0, 100, ErrorMessage = "Frequency has to be between 0 and 100.")]
    [Description("The propaibilty of the task to trigger, for each person.")]
    public int Frequency { get; set; }
    
    [Required]
    [Display(Name = "Richtung")]
    public Direction Direction { get; set; }
}
