/*
 * Shows a toolbar and a paged, single-selection DevExpress grid of the persons that belong to the
 * CompanyId parameter and are not flagged as deleted. OnInitialized creates one database context
 * from the factory. That context lives until Dispose and serves both the grid's no-tracking query
 * and direct deletes. SelectedItem is bound two-way to the grid's selection, and the edit, delete
 * and double-click actions all work on it. Edit and new navigate to other routes, while delete
 * removes the row in the database after the grid's own confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Helpers;
using SyveTor.Shared.Entities;

namespace SyveTor.Components;

/// <summary>
/// Implements IDisposable so the Blazor renderer disposes the context created in OnInitialized when
/// the component is removed.
/// </summary>
public class EmployeeList : ComponentBase, IDisposable
{
    // person list for a company, with edit/delete/new navigation
    [Parameter]
    public int CompanyId { get; set; }

    /// <summary>
    /// Used only once, in OnInitialized; the context it returns is owned by this component, not by
    /// the container.
    /// </summary>
    [Inject] private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; } = null!;

    [Inject] private NavigationManager Nav { get; set; } = null!;

    /// <summary>
    /// Assigned in OnInitialized and shared by the grid data source and ItemDeleting until Dispose.
    /// </summary>
    private ApplicationDbContext _dbContext = null!;

    /// <summary>
    /// Filled by the reference capture at the end of BuildRenderTree, so it is null before the
    /// first render completes; GridReloadData checks for that.
    /// </summary>
    private DxGrid? _grid;

    /// <summary>
    /// Typed as object to match the grid's SelectedDataItem. It is null when no row is selected,
    /// which disables the edit and delete buttons.
    /// </summary>
    private object? SelectedItem { get; set; }

    /// <summary>
    /// Null both when nothing is selected and when the selected item is not a Person.
    /// </summary>
    private Person? SelectedPerson => SelectedItem as Person;

    private void OnEditEmployee()
    {
        // Covers a button click or double-click with no row selected.
        if (SelectedPerson is null)
        {
            return;
        }

        Nav.NavigateTo("/edit/person/" + SelectedPerson.Id);
    }

    private void OnNewEmployee()
    {
        // The route carries the company id, not a person id; for example, CompanyId 7 gives
        // /edit/person/c/7.
        Nav.NavigateTo("/edit/person/c/" + this.CompanyId);
    }

    private GridDevExtremeDataSource<Person>? GridDataSource { get; set; }

    protected override void OnInitialized()
    {
        // single db context for the grid data source, created when the component initializes.
        _dbContext = ContextFactory.CreateDbContext();
        // Built before the first render so the grid receives a data source on its first
        // BuildRenderTree.
        CreateDataSource();
    }

    private void CreateDataSource()
    {
        // The query is deferred and nothing runs here; the DevExtreme data source adds the grid's
        // paging and sorting and runs it on _dbContext. AsNoTracking keeps loaded persons out of
        // the change tracker, so repeated reloads do not pile up tracked entities.
        var data = _dbContext.Persons
            .Where(p => p.CompanyId == CompanyId && !p.IsDeleted)
            .AsNoTracking();
        GridDataSource = new GridDevExtremeDataSource<Person>(data);
    }

    private void GridReloadData()
    {
        // Assigning a new source instance makes the next render pass fresh Data to the grid;
        // Reload then makes the grid query again.
        CreateDataSource();
        _grid?.Reload();
    }

    public void Dispose()
    {
        // The null-conditional covers disposal before OnInitialized assigned the context.
        _dbContext?.Dispose();
    }

    private async Task ItemDeleting(GridDataItemDeletingEventArgs arg)
    {
        // Makes the grid query again after this handler so the removed row disappears.
        arg.Reload = true;
        // Issues a single SQL DELETE by id, without loading the entity or using the change
        // tracker. The id comes from SelectedPerson, which is the item the delete button passed to
        // ShowDataItemDeleteConfirmation.
        await _dbContext.Persons.Where(p => p.Id == SelectedPerson!.Id).ExecuteDeleteAsync();
    }

    /// <summary>
    /// Sequence numbers are fixed constants at each call site because the render-tree diff matches
    /// frames by them; the nested fragments keep counting upward instead of reusing numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // toolbar
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-2 d-flex justify-content-between align-items-center");
        builder.OpenComponent<DxToolbar>(2);
        builder.AddComponentParameter(3, "ItemRenderStyleMode", ToolbarRenderStyleMode.Contained);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<DxToolbarItem>(5);
            toolbar.AddComponentParameter(6, "Tooltip", "Neu Person für diese Firma anlegen");
            toolbar.AddComponentParameter(7, "Text", "Neu");
            toolbar.AddComponentParameter(8, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, OnNewEmployee));
            // Disabled for a CompanyId of zero or below, so the new-person route always gets a
            // positive company id.
            toolbar.AddComponentParameter(9, "Enabled", CompanyId > 0);
            toolbar.AddComponentParameter(10, "RenderStyle", ButtonRenderStyle.Primary);
            toolbar.AddComponentParameter(11, "IconCssClass", "fas fa-plus");
            toolbar.CloseComponent();

            toolbar.OpenComponent<DxToolbarItem>(13);
            toolbar.AddComponentParameter(14, "Tooltip", "Bearbeiten");
            toolbar.AddComponentParameter(15, "Text", "Bearbeiten");
            toolbar.AddComponentParameter(16, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, OnEditEmployee));
            // Enabled is worked out on every render; an EventCallback created with this triggers a
            // rerender of the component after the selection changes, which updates these flags.
            toolbar.AddComponentParameter(17, "Enabled", SelectedItem != null);
            toolbar.AddComponentParameter(18, "RenderStyle", ButtonRenderStyle.Secondary);
            toolbar.AddComponentParameter(19, "IconCssClass", "fas fa-pen");
            toolbar.CloseComponent();

            toolbar.OpenComponent<DxToolbarItem>(21);
            toolbar.AddComponentParameter(22, "Tooltip", "Löschen");
            toolbar.AddComponentParameter(23, "Text", "Löschen");
            // Opens the grid's built-in delete confirmation for the selected item; confirming
            // raises DataItemDeleting, which ItemDeleting handles.
            toolbar.AddComponentParameter(24, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, () => _grid!.ShowDataItemDeleteConfirmation(SelectedItem)));
            toolbar.AddComponentParameter(25, "Enabled", SelectedItem != null);
            toolbar.AddComponentParameter(26, "RenderStyle", ButtonRenderStyle.Secondary);
            toolbar.AddComponentParameter(27, "IconCssClass", "fas fa-trash");
            toolbar.CloseComponent();

            toolbar.OpenComponent<DxToolbarItem>(29);
            toolbar.AddComponentParameter(30, "Tooltip", "Aktualisieren");
            toolbar.AddComponentParameter(31, "BeginGroup", true);
            toolbar.AddComponentParameter(32, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, GridReloadData));
            toolbar.AddComponentParameter(33, "RenderStyle", ButtonRenderStyle.Secondary);
            toolbar.AddComponentParameter(34, "IconCssClass", "fas fa-sync");
            toolbar.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // grid
        builder.OpenComponent<DxGrid>(36);
        builder.AddComponentParameter(37, "id", "person-grid");
        // Receives the current GridDataSource, which GridReloadData replaces.
        builder.AddComponentParameter(38, "Data", GridDataSource);
        builder.AddComponentParameter(39, "SelectionMode", GridSelectionMode.Single);
        builder.AddComponentParameter(40, "AllowSelectRowByClick", true);
        // A double-click goes through the same path as the edit button and acts on the row that
        // AllowSelectRowByClick selected.
        builder.AddComponentParameter(41, "RowDoubleClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, OnEditEmployee));
        builder.AddComponentParameter(42, "DataItemDeleting", EventCallback.Factory.Create<GridDataItemDeletingEventArgs>(this, ItemDeleting));
        builder.AddComponentParameter(43, "PagerNavigationMode", PagerNavigationMode.NumericButtons);
        builder.AddComponentParameter(44, "PageSizeSelectorVisible", true);
        builder.AddComponentParameter(45, "PageSizeSelectorAllRowsItemVisible", false);
        builder.AddComponentParameter(46, "PageSizeSelectorItems", ComponentsSettings.DefaultPageSizes);
        builder.AddComponentParameter(47, "PageSize", 20);
        builder.AddComponentParameter(48, "SelectedDataItem", SelectedItem);
        // Together with SelectedDataItem, this forms the two-way binding that keeps SelectedItem
        // in step with the grid's selection.
        builder.AddComponentParameter(49, "SelectedDataItemChanged", EventCallback.Factory.Create<object>(this, (object value) => SelectedItem = value));
        builder.AddAttribute(50, "Columns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<DxGridDataColumn>(51);
            columns.AddComponentParameter(52, "Width", "25px");
            // Status icon column. At most one icon is shown, with deleted taking priority over
            // blocked and blocked over host; for example, a blocked person who can host shows only
            // the ban icon.
            columns.AddAttribute(53, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
            {
                if (context.DataItem is Person person)
                {
                    if (person.IsDeleted)
                    {
                        cell.AddMarkupContent(54, "<span class=\"fas fa-trash-alt\" title=\"Gelöscht\" style=\"padding: 2px;\"></span>");
                        return;
                    }

                    if (person.IsBlocked)
                    {
                        cell.AddMarkupContent(55, "<span class=\"fas fa-ban text-danger\" title=\"Gesperrt\" style=\"padding: 2px;\"></span>");
                        return;
                    }

                    if (person.CanHost)
                    {
                        cell.AddMarkupContent(56, "<span class=\"fas fa-comment text-info\" title=\"Ansprechpartner\" style=\"padding: 2px;\"></span>");
                    }
                }
            }));
            columns.CloseComponent();

            columns.OpenComponent<DxGridDataColumn>(58);
            columns.AddComponentParameter(59, "FieldName", "FirstName");
            columns.AddComponentParameter(60, "Caption", "Vorname");
            columns.AddComponentParameter(61, "SortOrder", GridColumnSortOrder.Ascending);
            // Secondary sort: because LastName has SortIndex 0, rows with the same last name are
            // ordered by first name.
            columns.AddComponentParameter(62, "SortIndex", 1);
            columns.CloseComponent();

            columns.OpenComponent<DxGridDataColumn>(64);
            columns.AddComponentParameter(65, "FieldName", "LastName");
            columns.AddComponentParameter(66, "Caption", "Nachname");
            columns.AddComponentParameter(67, "SortOrder", GridColumnSortOrder.Ascending);
            columns.AddComponentParameter(68, "SortIndex", 0);
            columns.CloseComponent();

            columns.OpenComponent<DxGridDataColumn>(70);
            columns.AddComponentParameter(71, "FieldName", "Department");
            columns.AddComponentParameter(72, "Caption", "Abteilung");
            columns.CloseComponent();

            columns.OpenComponent<DxGridDataColumn>(74);
            columns.AddComponentParameter(75, "FieldName", "EmailAddress");
            columns.AddComponentParameter(76, "Caption", "E-Mail");
            columns.AddAttribute(77, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
            {
                // Null or non-string values leave the cell empty. The link targets a frame named
                // hidden-iframe instead of the current page, so opening the mail client does not
                // navigate away from the grid.
                if (context.Value is string email)
                {
                    cell.OpenElement(78, "a");
                    cell.AddAttribute(79, "href", "mailto:" + email);
                    cell.AddAttribute(80, "target", "hidden-iframe");
                    cell.AddContent(81, email);
                    cell.CloseElement();
                }
            }));
            columns.CloseComponent();

            columns.OpenComponent<DxGridDataColumn>(83);
            columns.AddComponentParameter(84, "FieldName", "PhoneNumber");
            columns.AddComponentParameter(85, "Caption", "Telefon");
            columns.AddAttribute(86, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
            {
                // Same pattern as the e-mail column, using a tel: link.
                if (context.Value is string phone)
                {
                    cell.OpenElement(87, "a");
                    cell.AddAttribute(88, "href", "tel:" + phone);
                    cell.AddAttribute(89, "target", "hidden-iframe");
                    cell.AddContent(90, phone);
                    cell.CloseElement();
                }
            }));
            columns.CloseComponent();
        }));
        // Runs after render and stores the grid instance that GridReloadData and the delete button
        // call into.
        builder.AddComponentReferenceCapture(91, value => _grid = (DxGrid)value);
        builder.CloseComponent();
    }
}
