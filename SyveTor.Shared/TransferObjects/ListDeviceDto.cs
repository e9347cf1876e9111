/*
 * List row for a device: name, location name and id, token and role.
 */
using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

public class ListDeviceDto() : BaseDto
{
    public string? Name { get; set; }
    public string? Location { get; set; }
    public string? Token { get; set; }
    public DeviceRole Role { get; set; }
    public int LocationId { get; set; }
}
