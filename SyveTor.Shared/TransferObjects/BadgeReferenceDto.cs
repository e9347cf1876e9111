/*
 * Links a badge reference string to a person's name and attendance state.
 */
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

public class BadgeReferenceDto
{
    public string? Reference { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public AttendanceState Status { get; set; }
}
