using SyveTor.Shared.Entities;

namespace SyveTor.Shared.TransferObjects;

/// <summary>
/// A queued badge print: the job's SourceId is the badge, TargetId the layout and EntityTarget the
/// printer name.
/// </summary>
public class PrintJobDto : BaseDto
{
    public int SourceId { get; set; }
    public int LayoutId { get; set; }
    public string PrinterName { get; set; } = "";

    public PrintJobDto() { }
    public PrintJobDto(Job value) => CopyTo(value, this);

    public static void CopyTo(Job source, PrintJobDto target)
    {
        target.Id = source.Id;
        target.SourceId = source.SourceId;
        target.LayoutId = source.TargetId;
        target.PrinterName = source.EntityTarget;
    }
}
