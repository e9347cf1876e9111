/*
 * Company row that adds only a name to BaseDto.
 */
namespace SyveTor.Shared.TransferObjects.Activity;

public class ActivityCompanyDto : BaseDto
{
    public string Name { get; set; }
}
