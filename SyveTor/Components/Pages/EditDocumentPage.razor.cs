/*
 * Renders an admin-only page that hosts DocumentForm for the document named by the route Id, where
 * a missing or zero Id means a new document. The form reports back through three callbacks. After
 * a save, UpdatePage takes the returned id and moves the URL to it. Upload start and finish toggle
 * the shared _busy flag, which disables the "Neu" and "Zurück" buttons while an upload runs. "Neu"
 * switches the page to Id 0, and "Zurück" leaves for the settings page.
 */
using DevExpress.Blazor;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using SyveTor.Services;

namespace SyveTor.Components.Pages;

[Authorize(Roles = "Admin")]
[Route("/edit/document")]
[Route("/edit/document/{Id:int}")]
public class EditDocumentPage : ComponentBase
{
	[Parameter]
	public int Id { get; set; }

	[Inject]
	private DocumentService Service { get; set; }

	[Inject]
	private ToastService ToastService { get; set; }

	[Inject]
	private NavigationManager Nav { get; set; }

	/// <summary>
	/// Set by UploadStarted and cleared by UploadFinished. It is read only while the buttons are
	/// built, so each change must be followed by a re-render to take effect.
	/// </summary>
	private bool _busy;

	private Task UploadStarted()
	{
		_busy = true;
		// InvokeAsync makes the StateHasChanged call on the component's dispatcher, so the buttons
		// pick up the new _busy value on their next render.
		return InvokeAsync(StateHasChanged);
	}

	private Task UploadFinished()
	{
		_busy = false;
		return InvokeAsync(StateHasChanged);
	}
	
	private void BackRequest()
	{
		Nav.NavigateTo("/settings/1");
	}
	
	private void UpdatePage(int id)
	{
		// Id is set before navigating so that the next render already passes the new id to
		// DocumentForm. For example, if a save reports id 7, the page moves to edit/document/7.
		Id = id;
		Nav.NavigateTo($"edit/document/{Id}");
		InvokeAsync(StateHasChanged);
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "row");

		builder.OpenElement(2, "div");
		builder.AddAttribute(3, "class", "col-12");

		builder.OpenElement(4, "div");
		builder.AddAttribute(5, "class", "card mb-1");
		builder.AddMarkupContent(6, "<h4 class=\"card-header\">Dokument</h4>");
		builder.OpenElement(7, "div");
		builder.AddAttribute(8, "class", "card-body");
		builder.OpenComponent<DocumentForm>(9);
		builder.AddComponentParameter(10, "Id", Id);
		builder.AddComponentParameter(11, "ShowButtons", true);
		builder.AddComponentParameter(12, "OnAfterSave", EventCallback.Factory.Create<int>(this, UpdatePage));
		builder.AddComponentParameter(13, "OnUploadFinished", EventCallback.Factory.Create(this, UploadFinished));
		builder.AddComponentParameter(14, "OnUploadStarted", EventCallback.Factory.Create(this, UploadStarted));
		builder.CloseComponent();
		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(15, "div");
		builder.AddAttribute(16, "class", "col-12");
		builder.AddAttribute(17, "style", "margin-top: 5px;");

		builder.OpenComponent<DxButton>(18);
		builder.AddComponentParameter(19, "RenderStyle", ButtonRenderStyle.Secondary);
		builder.AddComponentParameter(20, "IconCssClass", "fas fa-plus btn-icon");
		builder.AddComponentParameter(21, "CssClass", "mr-1");
		// Enabled only when no upload runs and Id is above zero. For example, Id 5 with no upload
		// enables it, and Id 0 disables it.
		builder.AddComponentParameter(22, "Enabled", !_busy && Id > 0);
		builder.AddComponentParameter(23, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs _) => UpdatePage(0)));
		builder.AddComponentParameter(24, "Text", "Neu");
		builder.CloseComponent();

		builder.OpenComponent<DxButton>(25);
		builder.AddComponentParameter(26, "RenderStyle", ButtonRenderStyle.Secondary);
		builder.AddComponentParameter(27, "Enabled", !_busy);
		builder.AddComponentParameter(28, "CssClass", "mr-1");
		builder.AddComponentParameter(29, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, BackRequest));
		builder.AddComponentParameter(30, "Text", "Zurück");
		builder.CloseComponent();

		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
	}
}
