/*
 * Renders one control entry as a card in a form layout cell: a date headline, danger and warning
 * alerts from the entry's results, the person's details and two icon buttons. The check button
 * hands the entry to the parent through OnCheck and stays disabled while that call runs. The
 * delete button opens a confirmation dialog, and only a confirmed close passes the entry to
 * OnDelete. The dialog instance is captured by reference during rendering, and DeleteRequest
 * relies on that reference to show it.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Shared.Results;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components;

public class PersonControlCard : ComponentBase
{
	[Parameter] public ControlEntryDto Item { get; set; }

	/// <summary>
	/// False while an OnCheck call is in flight, so a second tap cannot start another check.
	/// </summary>
	private bool _checkButtonEnabled = true;
	[Parameter] public EventCallback<ControlEntryDto> OnCheck { get; set; }
	[Parameter] public EventCallback<ControlEntryDto> OnDelete { get; set; }
	private RequestDialog _deleteDialog;

	/// <summary>
	/// Builds 'start - end bei contact' with dates formatted dd.MM.yy HH:mm. The end part is
	/// dropped when the end date is missing or DateTime.MinValue, and the whole headline is empty
	/// when the start date is; comparing a null nullable date gives false, which is how a missing
	/// date counts as absent.
	/// </summary>
	private string GetHeadline()
	{
		var result = string.Empty;

		if (Item.EventStartDate > DateTime.MinValue) {
			result = Item?.EventStartDate?.ToString("dd.MM.yy HH:mm");
			if (Item.EventEndDate > DateTime.MinValue) {
				result += " - " + Item?.EventEndDate?.ToString("dd.MM.yy HH:mm");
			}
			result += " bei " + Item.EventContactPerson;
		}

		return result;
	}

	private void DeleteRequest()
	{
		_deleteDialog.Show();
	}

	private void CheckCallback()
	{
		// The handler returns without awaiting, so the automatic re-render after the click shows
		// the disabled button straight away.
		_checkButtonEnabled = false;
		// The button is re-enabled when the task completes, whether it succeeded or faulted, and
		// the card is re-rendered so the enabled state shows at once.
		_ = CheckAsync();
	}

	private async Task CheckAsync()
	{
		try {
			await OnCheck.InvokeAsync(Item);
		}
		catch (Exception ex) {
			// Hands the exception to the renderer as if the component had thrown it, so an
			// enclosing error boundary can handle it rather than it being lost in the unobserved
			// task.
			await DispatchExceptionAsync(ex);
		}
		finally {
			_checkButtonEnabled = true;
			StateHasChanged();
		}
	}

	private void OnCloseDeleteRequest(bool submit)
	{
		// A false result means the dialog was cancelled and nothing is deleted.
		if(!submit) return;

		OnDelete.InvokeAsync(Item);
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<DxFormLayoutItem>(0);
		builder.AddComponentParameter(1, "ColSpanMd", 6);
		// The template ignores its context argument and always renders the card.
		builder.AddAttribute(2, "Template", (RenderFragment<object>)(_ => BuildCard));
		builder.CloseComponent();
	}

	private void BuildCard(RenderTreeBuilder builder)
	{
		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "class", "va-pc-card");

		builder.OpenElement(5, "div");
		builder.AddAttribute(6, "class", "header");
		builder.AddContent(7, GetHeadline());
		builder.CloseElement();
		builder.AddMarkupContent(8, "\r\n            ");

		builder.OpenElement(9, "div");
		builder.AddAttribute(10, "class", "small");
		// Failed results are listed before warnings, each message in its own alert.
		foreach (var result in Item.ResultCollection.GetFailed) {
			builder.OpenComponent<Shared.Alert>(11);
			builder.AddComponentParameter(12, "Level", Shared.Alert.AlertLevel.Danger);
			builder.AddAttribute(13, "ChildContent", (RenderFragment)(content => content.AddContent(14, result.Message)));
			builder.CloseComponent();
		}
		foreach (var result in Item.ResultCollection.GetWarning) {
			builder.OpenComponent<Shared.Alert>(15);
			builder.AddComponentParameter(16, "Level", Shared.Alert.AlertLevel.Warning);
			builder.AddAttribute(17, "ChildContent", (RenderFragment)(content => content.AddContent(18, result.Message)));
			builder.CloseComponent();
		}
		builder.CloseElement();
		builder.AddMarkupContent(19, "\r\n            ");

		builder.OpenElement(20, "div");
		builder.AddAttribute(21, "class", "body");
		builder.AddContent(22, Item?.FirstName);
		builder.AddContent(23, " ");
		builder.AddContent(24, Item?.LastName);
		builder.AddMarkupContent(25, "<br>\r\n                ");
		builder.AddContent(26, Item?.CompanyName);
		builder.AddMarkupContent(27, " <br>\r\n                ");
		builder.OpenElement(28, "div");
		builder.AddAttribute(29, "class", "body-footer");
		builder.AddMarkupContent(30, "\r\n                    Buchung: ");
		builder.AddContent(31, Item?.DateTime?.ToString("dd.MM.yyyy HH:mm:ss"));
		builder.AddContent(32, " ");
		builder.AddContent(33, Item?.Sender);
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(34, "\r\n            ");

		builder.OpenElement(35, "div");
		builder.AddAttribute(36, "class", "buttons");
		builder.OpenComponent<DxButton>(37);
		builder.AddComponentParameter(38, "RenderStyle", ButtonRenderStyle.Primary);
		builder.AddComponentParameter(39, "IconCssClass", "fas fa-user-check");
		builder.AddComponentParameter(40, "Enabled", _checkButtonEnabled);
		builder.AddComponentParameter(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CheckCallback));
		builder.CloseComponent();
		builder.AddMarkupContent(42, "\r\n                ");
		builder.OpenComponent<DxButton>(43);
		builder.AddComponentParameter(44, "RenderStyle", ButtonRenderStyle.Secondary);
		builder.AddComponentParameter(45, "IconCssClass", "fas fa-trash-alt");
		builder.AddComponentParameter(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteRequest));
		builder.CloseComponent();
		builder.CloseElement();

		builder.CloseElement();
		builder.AddMarkupContent(47, "\r\n        ");

		builder.OpenComponent<RequestDialog>(48);
		builder.AddComponentParameter(49, "OnClose", EventCallback.Factory.Create<bool>(this, OnCloseDeleteRequest));
		builder.AddComponentParameter(50, "Title", "Anfrage löschen");
		builder.AddAttribute(51, "ChildContent", (RenderFragment)(content => {
			content.OpenElement(52, "p");
			content.AddMarkupContent(53, "Möchten Sie die Anfrage (");
			content.AddContent(54, Item?.FirstName);
			content.AddContent(55, " ");
			content.AddContent(56, Item?.LastName);
			content.AddMarkupContent(57, ") löschen?");
			content.CloseElement();
		}));
		// Stores the dialog instance once it renders, which DeleteRequest needs; before the first
		// render the field is null.
		builder.AddComponentReferenceCapture(58, component => _deleteDialog = (RequestDialog)component);
		builder.CloseComponent();
	}
}
