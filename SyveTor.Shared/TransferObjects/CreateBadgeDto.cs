/*
 * Badge creation input whose two external reference setters store null for null, empty or
 * whitespace-only text; IsReusable defaults to true.
 */
namespace SyveTor.Shared.TransferObjects;

public class CreateBadgeDto
{
    private string _extBadgeRef;
    private string _extPersonRef;

    public string ExternalBadgeRef
    {
        get => _extBadgeRef;
        set => _extBadgeRef = string.IsNullOrWhiteSpace(value) ? null : value;
    }

    public string ExternalPersonRef
    {
        get => _extPersonRef;
        set => _extPersonRef = string.IsNullOrWhiteSpace(value) ? null : value;
    }

    public bool IsReusable { get; set; } = true;
}
