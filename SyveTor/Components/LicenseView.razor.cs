/*
 * Shows its content only when the current license includes Module: Licensed, or else ChildContent,
 * when licensed, and NotLicensed otherwise. The license check runs in OnParametersSet, so it
 * repeats whenever parameters are set, and the render uses that stored result.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.License;
using SyveTor.Shared.States;

namespace SyveTor.Components;

public class LicenseView : ComponentBase
{
    private bool _isLicensed;

    [Inject]
    public LicenseStateProvider LicenseStateProvider { get; set; }
    
    [Parameter]
    public ApplicationModule Module { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; }
    
    [Parameter]
    public RenderFragment? NotLicensed { get; set; }
    
    [Parameter]
    public RenderFragment? Licensed { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_isLicensed)
        {
            var contentToRender = Licensed ?? ChildContent;
            builder.AddContent(0, contentToRender);
            return;
        }

        builder.AddContent(0, NotLicensed);
    }

    protected override void OnParametersSet()
    {
        // ChildContent and Licensed fill the same slot, so setting both is rejected before the
        // license is checked.
        if (ChildContent is not null && Licensed is not null)
            throw new InvalidOperationException("Do not specify both 'Licensed' and 'ChildContent'.");
        
        _isLicensed = LicenseStateProvider.License.HasModule(Module);
    }
}
