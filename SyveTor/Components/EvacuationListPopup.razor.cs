/*
 * Shows a DevExpress popup where the user picks a location and then has the evacuation list report
 * generated, either only for printing or also sent by mail. The body and footer templates both
 * read _busy and _locationId. While _busy is set, the body shows an info alert instead of the
 * selector and both buttons are disabled. GenerateReportAsync sets the flag, asks PresenceService
 * for the report's file path and opens that path in a new browser tab through JS interop.
 */
using DevExpress.Blazor;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using SyveTor.Components.Shared;
using SyveTor.Services;

namespace SyveTor.Components;

public class EvacuationListPopup : ComponentBase
{
    /// <summary>
    /// Used only to call the browser's window.open with the path of the generated report.
    /// </summary>
    [Inject] IJSRuntime Js { get; set; }

    [Inject] PresenceService PresenceService { get; set; }

    [Inject] ToastService ToastService { get; set; }

    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }

	/// <summary>
	/// Stays 0 until the LocationSelector reports a choice; both footer buttons require a value
	/// greater than 0.
	/// </summary>
	private int _locationId;
	/// <summary>
	/// True while a report is being generated; it replaces the body with an alert and disables the
	/// buttons.
	/// </summary>
	private bool _busy;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxPopup>(0);
        builder.AddAttribute(1, "Visible", Visible);
        builder.AddAttribute(2, "VisibleChanged", EventCallback.Factory.Create(this, VisibleChanged));
        builder.AddAttribute(3, "VerticalAlignment", (VerticalAlignment?)VerticalAlignment.Center);
        builder.AddAttribute(4, "HeaderText", "Evakuierungsliste");
        builder.AddAttribute(5, "ShowFooter", true);
        builder.AddAttribute(6, "CloseOnOutsideClick", false);
        builder.AddAttribute(7, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)(context => body =>
        {
            if (_busy)
            {
                body.OpenComponent<Alert>(8);
                body.AddAttribute(9, "Level", Alert.AlertLevel.Info);
                body.AddAttribute(10, "ChildContent", (RenderFragment)(content => content.AddContent(11, "Die Liste wird erzeugt ...")));
                body.CloseComponent();
                return;
            }

            body.AddMarkupContent(12, "<div class=\"mb-2\">\r\n                Für welchen Standort soll die Evakuierungsliste gedruckt werden?\r\n            </div>");
            body.OpenComponent<LocationSelector>(13);
            body.AddAttribute(14, "NullText", "Bitte Auswählen!");
            body.AddAttribute(15, "Value", _locationId);
            // The callback is created with this component as receiver, so the component re-renders
            // after the value is stored and the footer's Enabled checks are evaluated again.
            body.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _locationId = value));
            body.CloseComponent();
        }));
        builder.AddAttribute(17, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(context => footer =>
        {
            footer.OpenElement(18, "div");
            footer.AddAttribute(19, "class", "d-flex gap-1");

            footer.OpenComponent<DxButton>(20);
            // false means print only; the second button passes true so the report is also mailed.
            footer.AddAttribute(21, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, _ => GenerateReportAsync(false)));
            // For example, with _locationId 0 the button is disabled; with 3 and _busy false it is
            // enabled.
            footer.AddAttribute(22, "Enabled", _locationId > 0 && !_busy);
            footer.AddAttribute(23, "Text", "Drucken");
            footer.CloseComponent();

            footer.AddMarkupContent(24, "\r\n            ");

            footer.OpenComponent<DxButton>(25);
            footer.AddAttribute(26, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, _ => GenerateReportAsync(true)));
            footer.AddAttribute(27, "Enabled", _locationId > 0 && !_busy);
            footer.AddAttribute(28, "Text", "Mail senden & Drucken");
            footer.CloseComponent();

            footer.CloseElement();
        }));
        builder.CloseComponent();
    }

	private async Task GenerateReportAsync(bool sendmail = false)
	{
		_busy = true;
		// Renders before the awaited call, so the alert is visible while the report is being
		// generated.
		await InvokeAsync(StateHasChanged);
		try
		{
			var filePath = await PresenceService.GenerateReport("default_evacuation_list", sendmail, _locationId);
			// Only a non-empty path leads to the success toast and to the new tab.
			if (!string.IsNullOrEmpty(filePath))
			{
				ToastService.ShowSuccess("Report wurde erstellt");
				// The flag is cleared and the popup re-rendered before the tab opens, so the form
				// is usable again.
				_busy = false;
				await InvokeAsync(StateHasChanged);
				await Js.InvokeVoidAsync("open", filePath, "_blank");
			}
		}
		catch (Exception x)
		{
			// Cancellation produces no toast, but _busy is reset in every failure case.
			if (x is not TaskCanceledException)
				ToastService.ShowError(x.Message);
			_busy = false;
			await InvokeAsync(StateHasChanged);
		}

	}
}
