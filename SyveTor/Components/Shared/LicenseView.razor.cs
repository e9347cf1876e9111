/*
 * Shows one of two fragments depending on whether the license from the injected
 * LicenseStateProvider includes the given Module. The check is repeated every time parameters are
 * set, before rendering.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.License;
using SyveTor.Shared.States;

namespace SyveTor.Components.Shared;

public class LicenseView : ComponentBase
{
    private bool _isLicensed;

    [Inject]
    public LicenseStateProvider LicenseStateProvider { get; set; } = default!;

    [Parameter]
    public ApplicationModule Module { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public RenderFragment? NotLicensed { get; set; }

    [Parameter]
    public RenderFragment? Licensed { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_isLicensed)
        {
            // Licensed wins if present, otherwise ChildContent is used; OnParametersSet has
            // already rejected supplying both.
            RenderFragment? content = Licensed ?? ChildContent;
            builder.AddContent(0, content);
        } else
        {
            // If no NotLicensed fragment is given, an unlicensed view renders nothing.
            builder.AddContent(0, NotLicensed);
        }
    }

    protected override void OnParametersSet()
    {
        if (ChildContent != null && Licensed != null)
        {
            throw new InvalidOperationException("Do not specify both 'Licensed' and 'ChildContent'.");
        }
        _isLicensed = LicenseStateProvider.License.HasModule(Module);
    }
}
