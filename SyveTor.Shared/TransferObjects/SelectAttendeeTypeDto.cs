namespace SyveTor.Shared.TransferObjects;

/// <summary>
/// Attendee type entry for pick lists.
/// </summary>
public class SelectAttendeeTypeDto : BaseDto
{
    public string Name { get; set; } = "";
}
