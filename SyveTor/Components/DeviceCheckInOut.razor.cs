/*
 * Runs the check-in or check-out scan step of a device workflow. It reads the shared
 * DeviceProcessItem from a cascading parameter, renders a DeviceCodeScan inside a
 * DeviceViewContainer, and cascades the same item on to it. A scanned INV: code is checked as an
 * invitation and a BDG: code as a badge, and the code is then reported through ProcessFinished. A
 * failed check sets Error instead, which re-renders the scan view with the message. StartRegister
 * switches the shared item to registration and reports finish without a code.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SyveTor.Localization;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components;

public class DeviceCheckInOut : ComponentBase
{
    [CascadingParameter]
    private DeviceProcessItem ProcessItem { get; set; } = default!;
        
    private string _error = default!;
    /// <summary>
    /// Set once in OnInitializedAsync from the target action and the item's UI culture; CheckOut
    /// gives the check-out text, and any other action, Registration included, gives the check-in
    /// text.
    /// </summary>
    private string _directionText = default!;

    [Parameter] public BadgeService BadgeService { get; set; } = default!;
    [Parameter] public InvitationService InvitationService { get; set; } = default!;

    /// <summary>
    /// Callback when the scan process is aborted by the user.
    /// </summary>
    [Parameter] public EventCallback Abort { get; set; }
    /// <summary>
    /// Callback when the scan process is successfully finished.
    /// </summary>
    [Parameter] public EventCallback<string> ProcessFinished { get; set; }

    [Inject] 
    public ICulturedStringLocalizer<App> Locale { get; set; } = default!;

    private string? Error
    {
        get => _error;
        // Re-renders through InvokeAsync because the setter can run after an await inside the
        // discarded OnScanned task, off the renderer's dispatcher; the new value reaches
        // DeviceCodeScan through its Error attribute in BuildRenderTree.
        set
        {
            _error = value!;
            InvokeAsync(StateHasChanged);
        }
    }

    protected override async Task OnInitializedAsync()
    {
        _directionText = ProcessItem.TargetAction == DeviceTargetAction.CheckOut
            ? Locale["check_out", ProcessItem.UiCulture]
            : Locale["check_in", ProcessItem.UiCulture];
        await base.OnInitializedAsync();
    }
        
    /// <summary>
    /// Returns false without reporting anything when the code is blank or its INV: or BDG: check
    /// fails; otherwise it passes the raw code, prefix included, to ProcessFinished and returns
    /// true.
    /// </summary>
    private async Task<bool> OnScanned(string code)
    {
        if (string.IsNullOrWhiteSpace(code)) return false;

        if (code.StartsWith("INV:"))
        {
            if (!await OnInvite(code)) return false;
        }
        else if (code.StartsWith("BDG:"))
        {
            if (!await OnBadge(code)) return false;
        }
        // Any other code goes on to the container, which shows it as invalid on the error step.
        
        await ProcessFinished.InvokeAsync(code);

        return true;
    }

    private async Task<bool> OnBadge(string code)
    {
        if (!await BadgeService.AnyAsync(code))
        {
            Error = "Die Ausweisnummer ist ungültig";
            return false;
        }

        return true;
    }

    private async Task<bool> OnInvite(string code)
    {
        try
        {
            var invitation = await InvitationService.LoadAsync(code);
            if (invitation == null)
            {
                Error = "Die Einladung ist ungültig.";
                return false;
            }

            // A used invitation is rejected only when booking inward; for any other direction the
            // same invitation passes.
            if (invitation.IsUsed && ProcessItem.BookingDirection == Direction.In)
            {
                Error = "Die Einladung wurde bereits verwendet.";
                return false;
            }
        }
        catch (InvalidOperationException ex)
        {
            // Only InvalidOperationException from the lookup becomes a shown message; other
            // exceptions propagate out of the method.
            Error = ex.Message;
            return false;
        }
            
        return true;
    }

    private void StartRegister()
    {
        // Both fields change before ProcessFinished fires, so its handler sees the item already at
        // the Badge step of the registration flow.
        ProcessItem.TargetAction = DeviceTargetAction.Registration;
        ProcessItem.CurrentStep = DeviceProcessState.Badge;
        ProcessFinished.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers 0 to 12 are constant literals so the renderer can diff this tree across
        // renders; keep them fixed when editing.
        builder.OpenComponent<DeviceViewContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(container =>
        {
            container.OpenComponent<CascadingValue<DeviceProcessItem>>(2);
            container.AddAttribute(3, "Value", ProcessItem);
            container.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<DeviceCodeScan>(5);
                content.AddAttribute(6, "Title", _directionText);
                content.AddAttribute(7, "Text", (string)Locale["device_register_please_scan_code", ProcessItem.UiCulture]);
                content.AddAttribute(8, "NullText", (string)Locale["device_register_scan_code", ProcessItem.UiCulture]);
                content.AddAttribute(9, "Abort", new Action(() => { Abort.InvokeAsync(); }));
                content.AddAttribute(10, "CodeScanned", new Action<string>(code => { _ = OnScanned(code); }));
                content.AddAttribute(11, "CheckInClick", new Action(StartRegister));
                content.AddAttribute(12, "Error", Error);
                content.CloseComponent();
            }));
            container.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
