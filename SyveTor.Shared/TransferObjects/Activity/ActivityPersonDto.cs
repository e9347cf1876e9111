/*
 * Person row carrying the full name and the company name.
 */
namespace SyveTor.Shared.TransferObjects.Activity;

public class ActivityPersonDto : BaseDto
{
    public string FullName { get; set; }
    public string CompanyName { get; set; }
}
