/*
 * Shows an appointment editor for authorized users as three tabs: the appointment form, its change
 * log and its activity log. The route Id drives the page. OnParametersSet points both log filters
 * at it, the log tabs and the "Neu" and "Aktion" buttons are enabled only when it is above zero,
 * and the form's save callback feeds a new id back through UpdatePage, which navigates there. The
 * change log tab needs the Admin role and the activity tab the CanViewPersonActivity policy; users
 * without them see a disabled tab with a tooltip. A RequestDialog can hold a navigation back until
 * the user agrees to discard changes.
 */
using DevExpress.Blazor;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using SyveTor.Components.Shared;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;

namespace SyveTor.Components.Pages;

[Authorize]
[Route("/edit/event/")]
[Route("/edit/event/{Id:int}")]
[Route("/edit/event/{Id:int}/{LocationId:int}")]
public class EditEventPage : ComponentBase
{
	/// <summary>
	/// Shown as the tooltip of a log tab whose AuthorizeView check fails.
	/// </summary>
	private const string NoPermissionTooltip = "Sie haben nicht die Berechtigungen diese Daten zu sehen.";

	[Parameter]
	public int Id { get; set; }

	[Parameter]
	public int LocationId { get; set; }

	[Inject]
	private NavigationManager Nav { get; set; }

	/// <summary>
	/// Filled by the reference capture in BuildRenderTree, so it is null until the first render has
	/// finished.
	/// </summary>
	private RequestDialog _discardChangesDialog;
	/// <summary>
	/// Holds the target id while the discard dialog is open; OnDialogClose reads it once the user
	/// confirms.
	/// </summary>
	private int _pendingId;

	/// <summary>
	/// Each filter object is created once and kept for the page's lifetime. The same instance goes
	/// to both the filter box and the grid, so both work on one filter.
	/// </summary>
	private readonly ActivityLogFilter _activityLogFilter = new ActivityLogFilter();
	private readonly ChangeLogFilter _changeLogFilter = new ChangeLogFilter();

	/// <summary>
	/// Runs on every parameter pass, so the filters follow the Id when the page moves to another
	/// appointment. A new appointment (Id 0) is given reference -1 instead of 0.
	/// </summary>
	protected override void OnParametersSet()
	{
		_changeLogFilter.ObjectReference = Id == 0 ? -1 : Id;
		_changeLogFilter.ObjectType = ObjectType.Event;

		_activityLogFilter.ObjectReference = Id == 0 ? -1 : Id;
		_activityLogFilter.ObjectType = ObjectType.Event;
	}

	private void OnDialogClose(bool submit)
	{
		// Cancelling leaves the page where it is; the next deferred request overwrites _pendingId.
		if (!submit)
			return;

		UpdatePage(_pendingId);
	}
	private void UpdatePage(int id)
	{
		// Callers such as the form's save callback and the "Neu" button navigate at once, without
		// the discard question.
		UpdatePage(id, false);
	}

	private void UpdatePage(int id, bool showDialog)
	{
		// With showDialog set, navigation is deferred: the id is parked and the dialog is shown.
		// The null check means nothing happens if the dialog has not been captured yet.
		if (showDialog)
		{
			_pendingId = id;
			_discardChangesDialog?.Show();
			return;
		}

		Id = id;
		// The relative URL resolves against the base URI and carries only the id, so any
		// LocationId segment is dropped. For example, a save reporting 12 lands on edit/event/12.
		Nav.NavigateTo($"edit/event/{Id}");
		InvokeAsync(StateHasChanged);
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "row");

		builder.OpenElement(2, "div");
		builder.AddAttribute(3, "class", "col-12");
		builder.OpenElement(4, "div");
		builder.AddAttribute(5, "class", "card mb-4");
		builder.AddMarkupContent(6, "<h3 class=\"card-header\">Termin bearbeiten</h3>");
		builder.OpenElement(7, "div");
		builder.AddAttribute(8, "class", "card-body");
		builder.OpenComponent<DxTabs>(9);
		// The tab pages are passed as a RenderFragment, so RenderTabs runs within DxTabs' render
		// rather than within this method.
		builder.AddAttribute(10, "ChildContent", (RenderFragment)RenderTabs);
		builder.CloseComponent();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(11, "div");
		builder.AddAttribute(12, "class", "col-12");
		// RenderButton wraps each button in a region, so the outer tree needs only the one
		// sequence number passed here.
		RenderButton(builder, 13, "fas fa-plus btn-icon", "Neu", Id > 0, _ => UpdatePage(0));
		RenderButton(builder, 14, "fas fa-chevron-left btn-icon", "Termine", true, _ => Nav.NavigateTo("/events"));
		RenderButton(builder, 15, "fas fa-location-arrow btn-icon", "Aktion", Id > 0, _ => Nav.NavigateTo($"/action/event/{Id}"));
		builder.CloseElement();

		builder.OpenComponent<RequestDialog>(16);
		builder.AddComponentParameter(17, "OnClose", EventCallback.Factory.Create<bool>(this, OnDialogClose));
		builder.AddAttribute(18, "ChildContent", (RenderFragment)(content =>
			content.AddMarkupContent(0, "Wollen Sie alle ungespeicherte Änderungen <b>verwerfen</b>?")));
		// The captured instance is what UpdatePage uses when it has to show the discard dialog.
		builder.AddComponentReferenceCapture(19, value => _discardChangesDialog = (RequestDialog)value);
		builder.CloseComponent();

		builder.CloseElement();
	}

	private void RenderButton(RenderTreeBuilder builder, int sequence, string iconCssClass, string text, bool enabled, Action<MouseEventArgs> click)
	{
		// The region gives the inner sequence numbers 0 to 6 their own scope, which lets all three
		// buttons reuse them without clashing.
		builder.OpenRegion(sequence);
		builder.OpenComponent<DxButton>(0);
		builder.AddComponentParameter(1, "RenderStyle", ButtonRenderStyle.Secondary);
		builder.AddComponentParameter(2, "IconCssClass", iconCssClass);
		builder.AddComponentParameter(3, "CssClass", "m-1");
		builder.AddComponentParameter(4, "Enabled", enabled);
		builder.AddComponentParameter(5, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, click));
		builder.AddComponentParameter(6, "Text", text);
		builder.CloseComponent();
		builder.CloseRegion();
	}

	private void RenderTabs(RenderTreeBuilder builder)
	{
		builder.OpenComponent<DxTabPage>(0);
		builder.AddComponentParameter(1, "Text", "Termindaten");
		builder.AddComponentParameter(2, "TabIconCssClass", "fas fa-calendar-alt");
		builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderEventForm);
		builder.CloseComponent();

		// AuthorizeView chooses Authorized or NotAuthorized for the current user, so each log tab
		// renders either its content or the locked placeholder under the same title.
		builder.OpenComponent<AuthorizeView>(4);
		builder.AddComponentParameter(5, "Roles", "Admin");
		builder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(_ => tab =>
			RenderTabPage(tab, "Änderungen", "fas fa-history", RenderChangeLog)));
		builder.AddAttribute(7, "NotAuthorized", (RenderFragment<AuthenticationState>)(_ => tab =>
			RenderLockedTabPage(tab, "Änderungen", "fas fa-history")));
		builder.CloseComponent();

		builder.OpenComponent<AuthorizeView>(8);
		builder.AddComponentParameter(9, "Policy", "CanViewPersonActivity");
		builder.AddAttribute(10, "Authorized", (RenderFragment<AuthenticationState>)(_ => tab =>
			RenderTabPage(tab, "Aktivität", "fas fa-clock", RenderActivityLog)));
		builder.AddAttribute(11, "NotAuthorized", (RenderFragment<AuthenticationState>)(_ => tab =>
			RenderLockedTabPage(tab, "Aktivität", "fas fa-clock")));
		builder.CloseComponent();
	}

	private void RenderTabPage(RenderTreeBuilder builder, string text, string iconCssClass, RenderFragment content)
	{
		builder.OpenComponent<DxTabPage>(0);
		builder.AddComponentParameter(1, "Text", text);
		builder.AddComponentParameter(2, "TabIconCssClass", iconCssClass);
		// Log tabs stay disabled for an unsaved appointment, matching the Id > 0 checks inside
		// their content.
		builder.AddComponentParameter(3, "Enabled", Id > 0);
		builder.AddAttribute(4, "ChildContent", content);
		builder.CloseComponent();
	}

	private static void RenderLockedTabPage(RenderTreeBuilder builder, string text, string iconCssClass)
	{
		// No ChildContent is set, so the locked tab carries only its title, icon and tooltip.
		builder.OpenComponent<DxTabPage>(0);
		builder.AddComponentParameter(1, "Text", text);
		builder.AddComponentParameter(2, "TabIconCssClass", iconCssClass);
		builder.AddComponentParameter(3, "Enabled", false);
		builder.AddComponentParameter(4, "Tooltip", NoPermissionTooltip);
		builder.CloseComponent();
	}

	private void RenderEventForm(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "p-3");
		builder.OpenComponent<EventForm>(2);
		builder.AddComponentParameter(3, "Id", Id);
		// LocationId comes only from the three-segment route and is passed on unchanged.
		builder.AddComponentParameter(4, "LocationId", LocationId);
		builder.AddComponentParameter(5, "OnAfterSave", EventCallback.Factory.Create<int>(this, UpdatePage));
		builder.CloseComponent();
		builder.CloseElement();
	}

	private void RenderChangeLog(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "p-3");

		// Guards the content as well, so Id 0 shows an info alert instead of a grid filtered by
		// reference -1.
		if (Id > 0)
		{
			builder.OpenComponent<ChangeLogFilterBox>(2);
			builder.AddComponentParameter(3, "Filter", _changeLogFilter);
			// Object selection and the object column are hidden because OnParametersSet already
			// pins the filter to this appointment.
			builder.AddComponentParameter(4, "ObjectFilterEnabled", false);
			builder.CloseComponent();

			builder.OpenComponent<ChangeLogGrid>(5);
			builder.AddComponentParameter(6, "Filter", _changeLogFilter);
			builder.AddComponentParameter(7, "ObjectColumnEnabled", false);
			builder.CloseComponent();
		}
		else
		{
			builder.OpenComponent<Alert>(8);
			builder.AddComponentParameter(9, "Level", Alert.AlertLevel.Primary);
			builder.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
				content.AddMarkupContent(0, "Dieser Termin hat keine Änderungen")));
			builder.CloseComponent();
		}

		builder.CloseElement();
	}

	private void RenderActivityLog(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "p-3");

		if (Id > 0)
		{
			builder.OpenComponent<ActivityLogFilterBox>(2);
			builder.AddComponentParameter(3, "Filter", _activityLogFilter);
			builder.AddComponentParameter(4, "ObjectFilterEnabled", false);
			builder.CloseComponent();

			builder.OpenComponent<ActivityLogGrid>(5);
			builder.AddComponentParameter(6, "Filter", _activityLogFilter);
			builder.AddComponentParameter(7, "ObjectColumnEnabled", false);
			builder.AddComponentParameter(8, "CompanyColumnEnabled", false);
			builder.CloseComponent();
		}
		else
		{
			// For an unsaved appointment, a static alert takes the place of the filter box and
			// grid.
			builder.AddMarkupContent(9, "<div class=\"alert alert-primary\" role=\"alert\">Dieser Termin hat keine Aktivität</div>");
		}

		builder.CloseElement();
	}
}
