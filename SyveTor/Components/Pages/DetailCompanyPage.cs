/*
 * Shows one company's details to authenticated users at /detail/company/{Id}. OnInitializedAsync
 * first reads whether the user has the Admin role, then LoadValue uses a short-lived DbContext to
 * fetch the company, the active free-field definitions and the newest block or unblock activity
 * entry. From these it builds the details DTO and two log filters scoped to the company.
 * BuildRenderTree picks one of four states from _value and _loaded: loading, not found, deleted,
 * or a set of tabs. The block dialog reports back through CloseBlockDialog, which reloads the data
 * after a submit so the block status and reason shown are current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SyveTor.Components.Shared;
using SyveTor.Data;
using SyveTor.Data.Helpers;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components.Pages;

[Authorize]
[Route("/detail/company/{Id:int}")]
public class DetailCompanyPage : OwningComponentBase<CompanyService>
{
	/// <summary>
	/// LoadValue assigns this only when the company exists and never resets it, so null before the
	/// first load means "loading" or "not found", depending on _loaded.
	/// </summary>
	private CompanyDetailsDto? _value;

	/// <summary>
	/// Newest Blocked or Unblocked activity entry for this company, ordered by DateTime. Its
	/// message, date and executor are shown as the reason on the block tab. It stays null when the
	/// company has no such entry, and then the reason section is skipped.
	/// </summary>
	private ActivityEntry? _entry;

	/// <summary>
	/// Created in LoadValue only once _value is set; the log tabs that read it are rendered only
	/// inside the _value != null branch.
	/// </summary>
	private ActivityLogFilter _activityLogFilter;

	private ChangeLogFilter _changeLogFilter;

	/// <summary>
	/// Separates "still loading" from "not found" while _value is null. It is set at the end of
	/// every LoadValue, whether or not a company was found.
	/// </summary>
	private bool _loaded;

	/// <summary>
	/// Drives the Visible parameter of the change-log tab; it is read once at initialization.
	/// </summary>
	private bool _isAdmin;

	/// <summary>
	/// While true, the CompanyBlockDialog is part of the render tree. ShowBlockDialog sets it and
	/// CloseBlockDialog clears it.
	/// </summary>
	private bool _showBlockDialog;

	[Parameter]
	public int Id { get; set; }

	[Inject]
	private NavigationManager Nav { get; set; }

	[Inject]
	private ToastService ToastService { get; set; }

	[Inject]
	private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

	/// <summary>
	/// A fresh context is created per LoadValue call and disposed when the load ends, so no context
	/// outlives a single load.
	/// </summary>
	[Inject]
	private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; }
	
	/// <summary>
	/// Handed to the dialog as OnClose. When submit is true the page reloads from the database so
	/// IsBlocked and _entry match the new state; LoadValue already re-renders, which also removes
	/// the dialog. On cancel, only a re-render is needed to hide it.
	/// </summary>
	private async Task CloseBlockDialog(bool submit)
	{
		_showBlockDialog = false;
		if (submit)
		{
			await LoadValue(Id);
		}
		else
		{
			await InvokeAsync(StateHasChanged);
		}
	}

	/// <summary>
	/// Called from the block button's click; the re-render request is not awaited.
	/// </summary>
	private void ShowBlockDialog()
	{
		_showBlockDialog = true;
		InvokeAsync(StateHasChanged);
	}

	/// <summary>
	/// The role check runs before the load, so the Admin flag is already known when the loaded
	/// content is rendered. The component shows the Loading state while these awaits are pending.
	/// </summary>
	protected override async Task OnInitializedAsync()
	{
		_isAdmin = (await AuthenticationStateProvider.GetAuthenticationStateAsync()).User.IsInRole("Admin");
		await LoadValue(Id);
	}

	/// <summary>
	/// Loads or reloads all data for the given id and then requests a render; CloseBlockDialog
	/// calls it again after a submitted dialog.
	/// </summary>
	private async Task LoadValue(int id)
	{
		await using (ApplicationDbContext context = ContextFactory.CreateDbContext())
		{
			// Yields null when no company has this id; the not-found alert is then shown.
			var company = await context.Companies.Where((Company p) => p.Id == id).FirstOrDefaultAsync();
			// Fetches the free-field definitions that are both active and marked as free fields;
			// this runs even when the company was not found.
			List<CompanyFreeField> list = await context.CompanyFreeFields.Where((CompanyFreeField p) => p.IsActive && p.IsFreeField).ToListAsync();
			if (company != null)
			{
				_value = new CompanyDetailsDto(company);
				// Passes the definitions, the entity and the new DTO to
				// FreeFieldUtils.PopulateFreeFields.
				FreeFieldUtils.PopulateFreeFields(list, company, _value);
				// Runs synchronously inside the using block, before the context is disposed.
				// Example: a Blocked entry on day 1 and an Unblocked entry on day 5 yield the
				// day-5 Unblocked entry, so the reason shown is the one for the latest change.
				_entry = context.ActivityLog.Where((ActivityEntry p) => p.ObjectType == ObjectType.Company && p.ObjectReferenceId == _value.Id && (p.Action == Activity.Blocked || p.Action == Activity.Unblocked)).OrderByDescending((ActivityEntry p) => p.DateTime).FirstOrDefault();
			}
		}
		// Checked after the context is disposed. The filters are built only when a company is
		// loaded, each limited to this company's id and to ObjectType.Company.
		if (_value != null)
		{
			_activityLogFilter = new ActivityLogFilter
			{
				ObjectReference = _value.Id,
				ObjectType = ObjectType.Company
			};
			_changeLogFilter = new ChangeLogFilter
			{
				ObjectReference = _value.Id,
				ObjectType = ObjectType.Company
			};
		}
		// Set even when nothing was found, so the next render switches from the loading indicator
		// to the not-found alert.
		_loaded = true;
		await InvokeAsync(StateHasChanged);
	}

	/// <summary>
	/// Builds the markup by hand. Each sequence number is a fixed literal tied to its source
	/// position, and Blazor's diff relies on these staying stable between renders. Any added node
	/// needs its own unique number; existing numbers should not be reshuffled.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenElement(0, "div");
		__builder.AddAttribute(1, "class", "row");
		__builder.OpenElement(2, "div");
		__builder.AddAttribute(3, "class", "col-12");
		__builder.OpenElement(4, "div");
		__builder.AddAttribute(5, "class", "card");
		__builder.AddAttribute(6, "style", "margin-bottom: 7px");
		__builder.OpenElement(7, "h4");
		__builder.AddAttribute(8, "class", "card-header");
		__builder.AddMarkupContent(9, "\r\n                Firmenstammdaten\r\n");
		// Null-safe because the header is also rendered while _value is still null during loading.
		if (_value?.IsBlocked ?? false)
		{
			__builder.AddMarkupContent(10, "<span class=\"fas fa-ban text-danger\" title=\"Gesperrt\"></span>");
		}
		__builder.CloseElement();
		__builder.AddMarkupContent(11, "\r\n            ");
		__builder.OpenElement(12, "div");
		__builder.AddAttribute(13, "class", "card-body");
		// Chooses the card body: the tabs when a company is loaded and not deleted, a deleted
		// alert, a not-found alert once loading has finished, or else the loading indicator.
		if (_value != null)
		{
			if (!_value.IsDeleted)
			{
				__builder.OpenElement(14, "p");
				__builder.OpenElement(15, "small");
				__builder.AddMarkupContent(16, "\r\n                                Id: ");
				__builder.OpenElement(17, "b");
				__builder.AddContent(18, _value.Id);
				__builder.CloseElement();
				__builder.AddContent(19, ", Name: ");
				__builder.OpenElement(20, "b");
				__builder.AddContent(21, _value.Name);
				__builder.CloseElement();
				__builder.CloseElement();
				__builder.CloseElement();
				// Four tab pages: master data with employees, block status, the change log (admins
				// only) and the activity log.
				__builder.OpenComponent<DxTabs>(22);
				__builder.AddAttribute(23, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder2)
				{
					__builder2.OpenComponent<DxTabPage>(24);
					__builder2.AddComponentParameter(25, "Text", "Stammdaten");
					__builder2.AddAttribute(26, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder3)
					{
						__builder3.OpenElement(27, "div");
						__builder3.AddAttribute(28, "class", "p-3");
						__builder3.OpenComponent<CompanyDetailView>(29);
						__builder3.AddComponentParameter(30, "Value", _value);
						__builder3.CloseComponent();
						__builder3.AddMarkupContent(31, "\r\n\r\n                                    ");
						__builder3.AddMarkupContent(32, "<h4>Mitarbeiter</h4>\r\n                                    ");
						__builder3.OpenComponent<EmployeeList>(33);
						// Uses the route Id; it matches _value.Id because the company was queried
						// by that id.
						__builder3.AddComponentParameter(34, "CompanyId", Id);
						__builder3.CloseComponent();
						__builder3.CloseElement();
					});
					__builder2.CloseComponent();
					__builder2.AddMarkupContent(35, "\r\n\r\n                            ");
					__builder2.OpenComponent<DxTabPage>(36);
					__builder2.AddComponentParameter(37, "Text", "Sperre");
					__builder2.AddComponentParameter(38, "TabIconCssClass", "fas fa-unlock-alt");
					__builder2.AddAttribute(39, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder3)
					{
						__builder3.OpenElement(40, "div");
						__builder3.AddAttribute(41, "class", "p-3");
						__builder3.OpenElement(42, "div");
						__builder3.AddAttribute(43, "class", "text-center mb-1");
						// A red alert when the company is blocked, a green one when it is not.
						if (_value.IsBlocked)
						{
							__builder3.OpenComponent<Alert>(44);
							__builder3.AddComponentParameter(45, "Level", Alert.AlertLevel.Danger);
							__builder3.AddAttribute(46, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
							{
								__builder4.AddMarkupContent(47, "\r\n                                                Die Firma ist gesperrt!\r\n                                            ");
							});
							__builder3.CloseComponent();
						}
						else
						{
							__builder3.OpenComponent<Alert>(48);
							__builder3.AddComponentParameter(49, "Level", Alert.AlertLevel.Success);
							__builder3.AddAttribute(50, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
							{
								__builder4.AddMarkupContent(51, "\r\n                                                Die Firma ist ");
								__builder4.AddMarkupContent(52, "<b>nicht</b> gesperrt!\r\n                                            ");
							});
							__builder3.CloseComponent();
						}
						__builder3.CloseElement();
						// The reason is shown in a read-only textarea, followed by the date of the
						// entry and who performed the action.
						if (_entry != null)
						{
							__builder3.OpenElement(53, "div");
							__builder3.AddAttribute(54, "class", "mb-3");
							__builder3.AddMarkupContent(55, "\r\n                                            Grund:\r\n                                            ");
							__builder3.OpenElement(56, "textarea");
							__builder3.AddAttribute(57, "value", _entry.Message);
							__builder3.AddAttribute(58, "class", "form-control");
							__builder3.AddAttribute(59, "rows", "3");
							__builder3.AddAttribute(60, "disabled");
							__builder3.CloseElement();
							__builder3.AddMarkupContent(61, "\r\n                                            ");
							__builder3.OpenElement(62, "small");
							// ToLongDateString formats with the current culture, so the output
							// depends on the server or circuit culture.
							__builder3.AddContent(63, _entry.DateTime.ToLongDateString());
							__builder3.AddContent(64, " von ");
							__builder3.AddContent(65, _entry.Executor);
							__builder3.CloseElement();
							__builder3.CloseElement();
						}
						__builder3.OpenElement(66, "div");
						__builder3.AddAttribute(67, "class", "b-1");
						__builder3.OpenComponent<DxButton>(68);
						// One button serves both directions; only its caption changes with
						// IsBlocked, and it opens the same dialog in both cases.
						__builder3.AddComponentParameter(69, "Text", _value.IsBlocked ? "Entsperren" : "Sperren");
						__builder3.AddComponentParameter(70, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, delegate ()
						{
							ShowBlockDialog();
						}));
						__builder3.AddComponentParameter(71, "IconCssClass", "fas fa-unlock-alt btn-icon");
						__builder3.AddComponentParameter(72, "RenderStyle", ButtonRenderStyle.Secondary);
						__builder3.CloseComponent();
						__builder3.CloseElement();
						// The dialog exists only while the flag is set, so each opening creates a
						// fresh dialog instance bound to this company's id.
						if (_showBlockDialog)
						{
							__builder3.OpenComponent<CompanyBlockDialog>(73);
							__builder3.AddComponentParameter(74, "Id", _value.Id);
							__builder3.AddComponentParameter(75, "OnClose", EventCallback.Factory.Create<bool>(this, CloseBlockDialog));
							__builder3.CloseComponent();
						}
						__builder3.CloseElement();
					});
					__builder2.CloseComponent();
					__builder2.AddMarkupContent(76, "\r\n\r\n                            ");
					__builder2.OpenComponent<DxTabPage>(77);
					__builder2.AddComponentParameter(78, "Text", "Änderungen");
					__builder2.AddComponentParameter(79, "TabIconCssClass", "fas fa-history");
					// Visibility is handed to DxTabPage; the tab content is still declared here
					// for non-admins.
					__builder2.AddComponentParameter(80, "Visible", _isAdmin);
					__builder2.AddAttribute(81, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder3)
					{
						__builder3.OpenElement(82, "div");
						__builder3.AddAttribute(83, "class", "p-3");
						// Checks the route Id rather than the loaded DTO; a non-positive Id shows
						// the warning alert instead of the filter box and grid.
						if (Id > 0)
						{
							// The filter box and the grid receive the same filter instance, and
							// object filtering is turned off because the filter is already fixed
							// to this company.
							__builder3.OpenComponent<ChangeLogFilterBox>(84);
							__builder3.AddComponentParameter(85, "Filter", _changeLogFilter);
							__builder3.AddComponentParameter(86, "ObjectFilterEnabled", false);
							__builder3.CloseComponent();
							__builder3.AddMarkupContent(87, "\r\n                                        ");
							__builder3.OpenComponent<ChangeLogGrid>(88);
							__builder3.AddComponentParameter(89, "Filter", _changeLogFilter);
							__builder3.AddComponentParameter(90, "ObjectColumnEnabled", false);
							__builder3.CloseComponent();
						}
						else
						{
							__builder3.OpenComponent<Alert>(91);
							__builder3.AddComponentParameter(92, "Level", Alert.AlertLevel.Warning);
							__builder3.AddAttribute(93, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
							{
								__builder4.AddMarkupContent(94, "\r\n                                            Diese Person hat keine Änderungen\r\n                                        ");
							});
							__builder3.CloseComponent();
						}
						__builder3.CloseElement();
					});
					__builder2.CloseComponent();
					__builder2.AddMarkupContent(95, "\r\n\r\n                            ");
					__builder2.OpenComponent<DxTabPage>(96);
					__builder2.AddComponentParameter(97, "Text", "Aktivität");
					__builder2.AddComponentParameter(98, "TabIconCssClass", "fas fa-clock");
					__builder2.AddAttribute(99, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder3)
					{
						__builder3.OpenElement(100, "div");
						__builder3.AddAttribute(101, "class", "p-3");
						// Same Id guard as on the change-log tab; the grid also hides its company
						// column, since every row belongs to this company.
						if (Id > 0)
						{
							__builder3.OpenComponent<ActivityLogFilterBox>(102);
							__builder3.AddComponentParameter(103, "Filter", _activityLogFilter);
							__builder3.AddComponentParameter(104, "ObjectFilterEnabled", false);
							__builder3.CloseComponent();
							__builder3.AddMarkupContent(105, "\r\n                                        ");
							__builder3.OpenComponent<ActivityLogGrid>(106);
							__builder3.AddComponentParameter(107, "Filter", _activityLogFilter);
							__builder3.AddComponentParameter(108, "ObjectColumnEnabled", false);
							__builder3.AddComponentParameter(109, "CompanyColumnEnabled", false);
							__builder3.CloseComponent();
						}
						else
						{
							__builder3.OpenComponent<Alert>(110);
							__builder3.AddComponentParameter(111, "Level", Alert.AlertLevel.Info);
							__builder3.AddAttribute(112, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
							{
								__builder4.AddMarkupContent(113, "\r\n                                            Diese Firma hat keine Aktivität\r\n                                        ");
							});
							__builder3.CloseComponent();
						}
						__builder3.CloseElement();
					});
					__builder2.CloseComponent();
				});
				__builder.CloseComponent();
			}
			else
			{
				// A company flagged IsDeleted shows only this alert, with no tabs.
				__builder.OpenComponent<Alert>(114);
				__builder.AddComponentParameter(115, "Level", Alert.AlertLevel.Danger);
				__builder.AddAttribute(116, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder2)
				{
					__builder2.AddMarkupContent(117, "\r\n                            Firma ist gelöscht!\r\n                        ");
				});
				__builder.CloseComponent();
			}
		}
		else if (_loaded)
		{
			// The Id is shown so the user can see which company failed to load.
			__builder.OpenComponent<Alert>(118);
			__builder.AddComponentParameter(119, "Level", Alert.AlertLevel.Danger);
			__builder.AddAttribute(120, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder2)
			{
				__builder2.AddMarkupContent(121, "\r\n                        Konnte die Firma mit Id: ");
				__builder2.OpenElement(122, "b");
				__builder2.AddContent(123, Id);
				__builder2.CloseElement();
				__builder2.AddMarkupContent(124, " nicht laden!\r\n                    ");
			});
			__builder.CloseComponent();
		}
		else
		{
			// Shown until the first LoadValue finishes and sets _loaded.
			__builder.OpenComponent<Loading>(125);
			__builder.CloseComponent();
		}
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.AddMarkupContent(126, "\r\n\r\n    ");
		// The action buttons sit outside the card and are rendered in every state, including
		// loading and not found.
		__builder.OpenElement(127, "div");
		__builder.AddAttribute(128, "class", "col-12");
		__builder.AddAttribute(129, "style", "margin-top: 5px;");
		__builder.OpenComponent<DxButton>(130);
		__builder.AddComponentParameter(131, "RenderStyle", ButtonRenderStyle.Secondary);
		__builder.AddComponentParameter(132, "IconCssClass", "fas fa-plus btn-icon");
		__builder.AddComponentParameter(133, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, delegate ()
		{
			// Opens the edit page without an id, to create a new company.
			Nav.NavigateTo("/edit/company");
		}));
		__builder.AddComponentParameter(134, "Text", "Neu");
		__builder.AddComponentParameter(135, "style", "margin-right: 5px");
		__builder.CloseComponent();
		__builder.AddMarkupContent(136, "\r\n        ");
		__builder.OpenComponent<DxButton>(137);
		__builder.AddComponentParameter(138, "RenderStyle", ButtonRenderStyle.Secondary);
		__builder.AddComponentParameter(139, "IconCssClass", "fas fa-pen btn-icon");
		__builder.AddComponentParameter(140, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, delegate ()
		{
			// Opens the edit page for the route Id; this also happens when that company was not
			// found.
			Nav.NavigateTo($"/edit/company/{Id}");
		}));
		__builder.AddComponentParameter(141, "Text", "Bearbeiten");
		__builder.AddComponentParameter(142, "style", "margin-right: 5px");
		__builder.CloseComponent();
		__builder.AddMarkupContent(143, "\r\n        ");
		__builder.OpenComponent<DxButton>(144);
		__builder.AddComponentParameter(145, "RenderStyle", ButtonRenderStyle.Secondary);
		__builder.AddComponentParameter(146, "IconCssClass", "fas fa-chevron-left btn-icon");
		__builder.AddComponentParameter(147, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, delegate ()
		{
			// Navigates back to the company list.
			Nav.NavigateTo("/companies");
		}));
		__builder.AddComponentParameter(148, "Text", "Firmen");
		__builder.AddComponentParameter(149, "style", "margin-right: 5px");
		__builder.CloseComponent();
		__builder.CloseElement();
		__builder.CloseElement();
	}
}
