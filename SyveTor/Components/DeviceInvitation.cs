/*
 * Lets the user scan an invitation code on a device and validates it. The component renders a logo
 * and a DeviceCodeScan inside a DeviceViewContainer, passing the process item on as a cascading
 * value. Each scanned code goes to CheckInvitation, which loads the invitation synchronously
 * through the InvitationService parameter. A missing or already used invitation sets Error, which
 * triggers a re-render and is shown by the scanner. A valid invitation is handed to the parent
 * through ProcessFinished.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using SyveTor.Data;
using SyveTor.Localization;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components
{
    public class DeviceInvitation : ComponentBase
    {
        #region Logging

        [Inject]
        private ILogger<DeviceInvitation> Logger { get; set; }

        #endregion Logging


        [CascadingParameter]
        private DeviceProcessItem ProcessItem { get; set; }


        #region Parameters

        /// <summary>
        /// Must be set by the parent before a code is scanned, because CheckInvitation uses it
        /// without a null check.
        /// </summary>
        [Parameter]
        public InvitationService InvitationService { get; set; }

        [Parameter]
        public EventCallback Abort { get; set; }

        [Parameter]
        public EventCallback<Invitation> ProcessFinished { get; set; }

        #endregion Parameters

        #region Inject

        [Inject]
        private ICulturedStringLocalizer<App> Locale { get; set; }

        #endregion Inject

        #region Methods

        /// <summary>
        /// Returns true only for an invitation that exists and is unused. It blocks until LoadAsync
        /// completes. An InvalidOperationException becomes the shown error and is logged, while any
        /// other exception propagates. The CodeScanned action discards the return value.
        /// </summary>
        private bool CheckInvitation(string inviteCode)
        {
            try
            {
                var invitation = InvitationService.LoadAsync(inviteCode).ConfigureAwait(false).GetAwaiter().GetResult();

                if (invitation == null)
                {
                    Error = "Die Einladung is ungültig.";
                    return false;
                }

                if (invitation.IsUsed)
                {
                    Error = "Die Einladung wurde bereits verwendet.";
                    Logger.LogWarning($"Invitation Id: '{invitation.Id}', Code: '{inviteCode}' is already used.");
                    return false;
                }

                // Not awaited, so the method returns true without waiting for the parent's
                // handling.
                ProcessFinished.InvokeAsync(invitation);

                return true;
            }
            catch (InvalidOperationException ex)
            {
                Error = ex.Message;
                Logger.LogWarning(ex, "No invitation was found for Code: '" + inviteCode + "'");
                return false;
            }
        }

        #endregion Methods


        private string _error;
        /// <summary>
        /// The setter schedules StateHasChanged through InvokeAsync, so the new message reaches
        /// DeviceCodeScan's Error parameter on the next render even when it is set outside the
        /// renderer's context.
        /// </summary>
        private string Error
        {
            get => _error;
            set
            {
                _error = value;
                InvokeAsync(StateHasChanged);
            }
        }


        #region Render

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "p-3");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "text-center");
            builder.OpenComponent<SyveTor.Components.Logo>(4);
            builder.AddComponentParameter(5, "Style", "max-width: 400px");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(6, "\r\n\r\n");

            builder.OpenComponent<DeviceViewContainer>(7);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(container =>
            {
                // Cascades ProcessItem again so that DeviceCodeScan and its children receive it.
                container.OpenComponent<CascadingValue<DeviceProcessItem>>(9);
                container.AddComponentParameter(10, "Value", ProcessItem);
                container.AddComponentParameter(11, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<DeviceCodeScan>(12);
                    content.AddComponentParameter(13, "Title", (string)Locale["invitation", ProcessItem.UiCulture]);
                    content.AddComponentParameter(14, "Text", (string)Locale["device_register_invitation_subtitle", ProcessItem.UiCulture]);
                    content.AddComponentParameter(15, "NullText", (string)Locale["device_register_invitation_scan_code", ProcessItem.UiCulture]);
                    // Plain actions wrap the EventCallbacks, and the returned tasks are discarded.
                    content.AddComponentParameter(16, "Abort", new Action(() => Abort.InvokeAsync()));
                    content.AddComponentParameter(17, "CodeScanned", new Action<string>(code => CheckInvitation(code)));
                    content.AddComponentParameter(18, "Error", Error);
                    content.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        #endregion Render
    }
}
