/*
 * Shows one large button for each attendee type available at the current device's location and
 * records the choice on the cascaded process item. The types load once during initialization;
 * until the load finishes the list is empty, so only the headings and the abort button render. A
 * click stores the type's Id on the shared DeviceProcessItem and only then raises ProcessFinished,
 * so the parent sees the choice when it reacts; the footer button raises AbortRequested instead.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Localization;
using SyveTor.Services;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components;

public class DeviceAttendeeTypeSelect : ComponentBase
{
	[CascadingParameter] private DeviceProcessItem ProcessItem { get; set; } = default!;
    [Parameter] public EventCallback AbortRequested { get; set; }
    [Parameter] public EventCallback ProcessFinished { get; set; }

    [Inject] private ICulturedStringLocalizer<Localization.App> Locale { get; set; } = default!;
	[Inject] private AttendeeTypeService Service { get; set; } = default!;
	/// <summary>
	/// Starts empty rather than null so the render loop works before OnInitializedAsync has
	/// finished loading.
	/// </summary>
	private List<SelectAttendeeTypeDto> _attendeeTypes = [];

	protected override async Task OnInitializedAsync()
	{
		_attendeeTypes = await Service.GetSelectAsync(ProcessItem.Device.LocationId);
	}

	private async Task ButtonClicked(SelectAttendeeTypeDto type)
	{
		ProcessItem.AttendeeTypeId = type.Id;
		await ProcessFinished.InvokeAsync();
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<DeviceViewContainer>(0);
		builder.AddComponentParameter(1, "BigLogo", false);
		builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildContent);
		builder.CloseComponent();
		builder.AddMarkupContent(19, "\r\n\r\n");

		builder.OpenComponent<DeviceFooter>(20);
		builder.AddAttribute(21, "ChildContent", (RenderFragment)BuildFooter);
		builder.CloseComponent();
	}

	private void BuildContent(RenderTreeBuilder builder)
	{
		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "class", "text-center mt-3");
		builder.OpenElement(5, "h1");
		// Each lookup passes the process item's UiCulture together with the key, so the texts
		// follow the culture held for this process.
		builder.AddContent(6, Locale["device_attendee_type_heading", ProcessItem.UiCulture]);
		builder.CloseElement();
		builder.AddMarkupContent(7, "\r\n        ");
		builder.OpenElement(8, "h2");
		builder.AddAttribute(9, "class", "mt-2");
		builder.AddContent(10, Locale["device_attendee_type_subheading", ProcessItem.UiCulture]);
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(11, "\r\n\r\n    \r\n    <div class=\"flex-break\"></div>\r\n\r\n    ");

		builder.OpenElement(12, "div");
		builder.AddAttribute(13, "class", "d-flex flex-wrap justify-content-center align-content-center");
		// All buttons share sequence 14, so the renderer matches them by position; the foreach
		// variable is fresh on each iteration, so each click lambda captures its own type.
		foreach (var type in _attendeeTypes) {
			builder.OpenComponent<DxButton>(14);
			builder.AddComponentParameter(15, "CssClass", "p-5 fs-2 touch-none m-4");
			builder.AddComponentParameter(16, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ButtonClicked(type)));
			builder.AddComponentParameter(17, "Text", type.Name);
			builder.AddComponentParameter(18, "SizeMode", (SizeMode?)SizeMode.Medium);
			builder.CloseComponent();
		}
		builder.CloseElement();
	}

	private void BuildFooter(RenderTreeBuilder builder)
	{
		string abortText = Locale["abort", ProcessItem.UiCulture];

		builder.OpenComponent<DxButton>(22);
		builder.AddComponentParameter(23, "CssClass", "device-btn");
		builder.AddComponentParameter(24, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => AbortRequested.InvokeAsync()));
		builder.AddComponentParameter(25, "RenderStyle", ButtonRenderStyle.Secondary);
		builder.AddComponentParameter(26, "SizeMode", (SizeMode?)SizeMode.Large);
		builder.AddComponentParameter(27, "Text", abortText);
		builder.CloseComponent();
	}
}
