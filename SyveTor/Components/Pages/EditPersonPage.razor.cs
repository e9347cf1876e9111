/*
 * Hosts the create/edit form for a person, reached with no id, with a person id, or from a company
 * with its id. On initialization it reads the number of persons the licence still allows. A new
 * person (Id 0) gets a LicenseWarning when three or fewer remain and no form when none remain.
 * Editing an existing person always shows the form. After a save, UpdatePage moves to the saved
 * person's URL; the buttons below start a new person, open details, or go back.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using SyveTor.Components.Shared;
using SyveTor.Shared.Entities;
using SyveTor.Services;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;


namespace SyveTor.Components.Pages;


[Authorize]
[Route("/edit/person/")]
[Route("/edit/person/{Id:int}")]
[Route("/edit/person/c/{CompanyId:int}")]
public class EditPersonPage : ComponentBase
{   
    /// <summary>
    /// Stays 0 on the routes without an id, which marks a new person.
    /// </summary>
    [Parameter]
    public int Id { get; set; }

    /// <summary>
    /// Above 0 only via the /c/ route; passed to the form and used by BackRequest.
    /// </summary>
    [Parameter]
    public int CompanyId { get; set; }

	[Inject]
	private NavigationManager Nav { get; set; }

	[Inject]
	private LicenseService LicenseService { get; set; }

	/// <summary>
	/// Read once at initialization and not refreshed after saving.
	/// </summary>
	private int _open;

	protected override Task OnInitializedAsync()
	{
		_open = LicenseService.GetOpenPersons();

		return base.OnInitializedAsync();
	}

    /// <summary>
    /// Returns to the company that opened the page, otherwise to the person list.
    /// </summary>
    private void BackRequest()
    {
		if (CompanyId > 0)
			Nav.NavigateTo($"/edit/company/{CompanyId}");
		else
            Nav.NavigateTo($"/persons");
	}

    /// <summary>
    /// PersonForm's OnAfterSave calls this with the saved id, and the "Neu" button calls it with 0,
    /// which navigates to edit/person/0. Id is set first so the re-render uses the new value.
    /// </summary>
    private void UpdatePage(int id)
    {
		Id = id;
		Nav.NavigateTo($"edit/person/{Id}");
		InvokeAsync(StateHasChanged);
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "row");

		builder.OpenElement(2, "div");
		builder.AddAttribute(3, "class", "col-12");
		builder.OpenElement(4, "div");
		builder.AddAttribute(5, "class", "card");
		builder.AddAttribute(6, "style", "margin-bottom: 7px");
		builder.AddMarkupContent(7, "<h3 class=\"card-header\">Person bearbeiten</h3>\n");
		builder.OpenElement(8, "div");
		builder.AddAttribute(9, "class", "card-body");

		// With _open 2 and Id 0, the warning shows Count 2 and the form appears. With _open 0,
		// only the warning shows.
		if (Id == 0 && _open <= 3)
		{
			builder.OpenComponent<LicenseWarning>(10);
			builder.AddComponentParameter(11, "Count", _open);
			builder.CloseComponent();
		}

		// Editing an existing person stays possible even when the licence count is used up.
		if (Id > 0 || _open > 0)
		{
			builder.OpenElement(12, "div");
			builder.AddAttribute(13, "class", "p-3");
			builder.OpenComponent<PersonForm>(14);
			builder.AddComponentParameter(15, "Id", Id);
			builder.AddComponentParameter(16, "CompanyId", CompanyId);
			// Created with this as receiver, so the page re-renders after the callback runs.
			builder.AddComponentParameter(17, "OnAfterSave", EventCallback.Factory.Create<int>(this, UpdatePage));
			builder.CloseComponent();
			builder.CloseElement();
		}

		// Closes card-body, card and the col-12 wrapper.
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();

		builder.AddMarkupContent(18, "\n");

		builder.OpenElement(19, "div");
		builder.AddAttribute(20, "class", "col-12");
		builder.AddAttribute(21, "style", "margin-top: 5px;");

		builder.OpenComponent<DxButton>(22);
		builder.AddComponentParameter(23, "RenderStyle", ButtonRenderStyle.Secondary);
		builder.AddComponentParameter(24, "IconCssClass", "fas fa-plus btn-icon");
		// "Neu" and "Details" are disabled until a person has been saved and has an id.
		builder.AddComponentParameter(25, "Enabled", Id > 0);
		builder.AddComponentParameter(26, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, _ => UpdatePage(0)));
		builder.AddComponentParameter(27, "Text", "Neu");
		builder.AddComponentParameter(28, "style", "margin-right: 5px");
		builder.CloseComponent();

		builder.AddMarkupContent(29, "\n");

		builder.OpenComponent<DxButton>(30);
		builder.AddComponentParameter(31, "RenderStyle", ButtonRenderStyle.Secondary);
		builder.AddComponentParameter(32, "IconCssClass", "fas fa-info btn-icon");
		builder.AddComponentParameter(33, "Enabled", Id > 0);
		// Reads Id when clicked, so after a save it opens the new person's details.
		builder.AddComponentParameter(34, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, _ => Nav.NavigateTo($"/detail/person/{Id}")));
		builder.AddComponentParameter(35, "Text", "Details");
		builder.AddComponentParameter(36, "style", "margin-right: 5px");
		builder.CloseComponent();

		builder.AddMarkupContent(37, "\n");

		builder.OpenComponent<DxButton>(38);
		builder.AddComponentParameter(39, "RenderStyle", ButtonRenderStyle.Secondary);
		builder.AddComponentParameter(40, "IconCssClass", "fas fa-chevron-left btn-icon");
		builder.AddComponentParameter(41, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, BackRequest));
		builder.AddComponentParameter(42, "Text", "Personen");
		builder.AddComponentParameter(43, "style", "margin-right: 5px");
		builder.CloseComponent();

		builder.CloseElement();

		// Closes the outer row.
		builder.CloseElement();
	}
}
