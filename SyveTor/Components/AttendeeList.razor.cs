/*
 * Shows an event's attendees in a grid, with a toolbar for adding and removing attendees and,
 * through LicenseView for the ImportExport module, importing them, plus a count of selected rows.
 * The component never edits the attendee list itself: its toolbar buttons only raise the
 * OnAttendeeAdd, OnAttendeeRemove and OnAttendeeImport callbacks, and the parent is expected to
 * change EventData and call Refresh. Selection runs both ways: the grid reports changes through
 * SelectedDataItemsChanged into SelectedRows, which triggers a re-render so the remove button and
 * the counter follow, while row clicks change the grid's selection directly through the captured
 * _grid reference.
 */
using DevExpress.Blazor;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using SyveTor.License;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components;

public class AttendeeList : ComponentBase
{
    /// <summary>
    /// Starts as an empty list so Count and AnySelected work before the grid has reported any
    /// selection; entries are the grid's data items, cast to Attendee where used.
    /// </summary>
    private IReadOnlyList<object> _selectedRows = new List<object>();
    /// <summary>
    /// Assigned by the reference capture at the end of BuildRenderTree, so it stays null until the
    /// first render; Refresh, the row click handlers and the clear-selection link all depend on it.
    /// </summary>
    private DxGrid _grid;

    [Parameter]
    public bool Enabled { get; set; } = true;

    [Parameter]
    public EditEventDto EventData { get; set; }

    [Parameter]
    public EventCallback<List<Attendee>> AttendeesChanged { get; set; }

    [Parameter]
    public EventCallback<Attendee> OnAttendeeRemove { get; set; }

    [Parameter]
    public EventCallback OnAttendeeAdd { get; set; }
    
    [Parameter]
    public EventCallback OnAttendeeImport { get; set; }

    /// <summary>
    /// Multiple selection while editing is enabled, single selection otherwise; the same flag also
    /// swaps the checkbox selection column for a plain column of equal width.
    /// </summary>
    private GridSelectionMode GridSelectionMode =>
        Enabled ? GridSelectionMode.Multiple : GridSelectionMode.Single;

    private IReadOnlyList<object> SelectedRows
    {
        get => _selectedRows;
        // Reached through the grid's SelectedDataItemsChanged binding; the queued re-render lets
        // the remove button's Enabled state and the selected-count text follow the new selection.
        set
        {
            _selectedRows = value;
            InvokeAsync(StateHasChanged);
        }
    }

    private bool AnySelected => _selectedRows.Any();

    /// <summary>
    /// Makes the grid read EventData.Attendees again after the parent has added or removed items;
    /// it needs _grid, so it can only be used after the first render.
    /// </summary>
    public void Refresh()
    {
        _grid.Reload();
    }

    /// <summary>
    /// With nothing selected no callback fires; otherwise only the first selected row is passed on,
    /// even when several are selected, and the cast yields null if that item is not an Attendee.
    /// </summary>
    protected void OnAttendeeRemoveClicked()
    {
        if (AnySelected)
        {
            OnAttendeeRemove.InvokeAsync(_selectedRows.First() as Attendee);
        }
    }
    protected void OnAttendeeAddClicked()
    {
        OnAttendeeAdd.InvokeAsync();
    }
    protected void OnAttendeeImportClicked()
    {
        OnAttendeeImport.InvokeAsync();
    }

    /// <summary>
    /// Runs for each element the grid customizes and marks an item found in AttendeesToRemove;
    /// Contains on object uses the item's Equals, which is reference equality unless Attendee
    /// overrides it.
    /// </summary>
    private void OnRowDecoration(GridCustomizeElementEventArgs args)
    {
        var item = args.Grid.GetDataItem(args.VisibleIndex);
        if (EventData.AttendeesToRemove.Contains<object>(item))
        {
            args.CssClass = " border border-warning text-strike-through";
        }
    }

    /// <summary>
    /// Gives click-to-toggle selection: a selected row is deselected, and an unselected row becomes
    /// the only selection unless Ctrl is held, in which case it is added. Example: with rows 1 and
    /// 3 selected, a plain click on row 5 leaves only row 5, while a Ctrl click leaves rows 1, 3
    /// and 5.
    /// </summary>
    private void OnRowClick(GridRowClickEventArgs args)
    {
        if (_grid.IsRowSelected(args.VisibleIndex))
        {
            _grid.SelectRow(args.VisibleIndex, false);
        }
        else
        {
            if (!args.CtrlKey)
                _grid.ClearSelection();

            _grid.SelectRow(args.VisibleIndex, true);
        }
    }

    /// <summary>
    /// Selects without toggling, so a double-clicked row ends up selected whatever state it was in
    /// before.
    /// </summary>
    private void OnRowDoubleClick(GridRowClickEventArgs args)
    {
        _grid.SelectRow(args.VisibleIndex, true);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        
#pragma warning disable BL0006

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "mb-2 d-flex justify-content-between align-items-center");

        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "m-1 flex-fill");
        __builder.OpenComponent<DxToolbar>(4);
        __builder.AddComponentParameter(5, "ItemRenderStyleMode", ToolbarRenderStyleMode.Plain);
        __builder.AddAttribute(6, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<DxToolbarItem>(7);
            __builder2.AddComponentParameter(8, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, this.OnAttendeeAddClicked));
            __builder2.AddComponentParameter(9, "Enabled", Enabled);
            __builder2.AddComponentParameter(10, "IconCssClass", "fas fa-plus-circle");
            __builder2.AddComponentParameter(11, "BeginGroup", true);
            __builder2.AddComponentParameter(12, "RenderStyle", ButtonRenderStyle.Secondary);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(13, "\r\n            ");

            __builder2.OpenComponent<DxToolbarItem>(14);
            __builder2.AddComponentParameter(15, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, this.OnAttendeeRemoveClicked));
            // Removing needs both editing enabled and at least one selected row.
            __builder2.AddComponentParameter(16, "Enabled", Enabled && AnySelected);
            __builder2.AddComponentParameter(17, "IconCssClass", "fas fa-minus-circle");
          __builder2.AddComponentParameter(18, "RenderStyle", ButtonRenderStyle.Secondary);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(19, "\r\n\r\n            ");

            // The import button is handed to LicenseView as its Licensed content for the
            // ImportExport module instead of being placed in the toolbar directly.
            __builder2.OpenComponent<SyveTor.Components.LicenseView>(20);
            __builder2.AddComponentParameter(21, "Module", ApplicationModule.ImportExport);
            __builder2.AddAttribute(22, "Licensed", (RenderFragment)(__builder3 =>
            {
              __builder3.OpenComponent<DxToolbarItem>(23);
              __builder3.AddComponentParameter(24, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, this.OnAttendeeImportClicked));
              __builder3.AddComponentParameter(25, "Enabled", Enabled);
              __builder3.AddComponentParameter(26, "IconCssClass", "fas fa-file-import");
              __builder3.AddComponentParameter(27, "Text", "CSV Import");
              __builder3.AddComponentParameter(28, "RenderStyle", ButtonRenderStyle.Secondary);
              __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(29, "\r\n    ");

        __builder.OpenElement(30, "div"); // div.selectedRows
        __builder.AddAttribute(31, "class", "m-1 small");
        __builder.AddAttribute(32, "style", "text-align: right");
        // Reads _selectedRows directly, so the count updates on the re-render that the
        // SelectedRows setter queues.
        __builder.AddContent(33, _selectedRows.Count);
        __builder.AddMarkupContent(34, " Element(e) ausgewählt. ");
        __builder.OpenElement(35, "a"); // div.selectedRows.a
        __builder.AddAttribute(36, "href", "");
        // Suppresses navigation to the empty href, so the link only clears the grid's selection.
        __builder.AddEventPreventDefaultAttribute(37, "onclick", true);
        __builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
        {
            _grid.ClearSelection(); 
        }));
        __builder.AddMarkupContent(39, "Alle abwählen");
        __builder.CloseElement(); // div.selectedRows.a
        __builder.CloseElement(); // div.selectedRows
        __builder.CloseElement();
        __builder.AddMarkupContent(40, "\r\n\r\n");

        __builder.OpenComponent<DxGrid>(41);
        // Rows are keyed by PersonId, so the grid identifies rows and selection by that field.
        __builder.AddComponentParameter(42, "Data", EventData.Attendees);
        __builder.AddComponentParameter(43, "SelectionMode", GridSelectionMode);
        __builder.AddComponentParameter(44, "KeyFieldName", "PersonId");
        __builder.AddComponentParameter(45, "RowDoubleClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, OnRowDoubleClick));
        __builder.AddComponentParameter(46, "RowClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, OnRowClick));
        // Passed as a plain Action rather than an EventCallback, so styling a row does not trigger
        // a re-render of this component.
        __builder.AddComponentParameter(47, "CustomizeElement", (Action<GridCustomizeElementEventArgs>)OnRowDecoration);
        __builder.AddComponentParameter(48, "SelectedDataItems", SelectedRows);
        // Two-way binding: the grid's selection changes go through the SelectedRows setter rather
        // than straight to the field.
        __builder.AddComponentParameter(49, "SelectedDataItemsChanged", EventCallback.Factory.Create<IReadOnlyList<object>>(this, EventCallback.Factory.CreateInferred<IReadOnlyList<object>>(this, __value => SelectedRows = __value, SelectedRows)));
        __builder.AddAttribute(50, "Columns", (RenderFragment)(__builder2 =>
        {
            // Keeps a 30px first column in both modes so the other columns stay in the same place
            // when Enabled changes.
            if(Enabled) {
              __builder2.OpenComponent<DxGridSelectionColumn>(51);
              __builder2.AddComponentParameter(52, "Width", "30px");
              __builder2.CloseComponent();
            }
            else
            {
              __builder2.OpenComponent<DxGridDataColumn>(53);
              __builder2.AddComponentParameter(54, "Width", "30px");
              __builder2.CloseComponent();
            }
            __builder2.OpenComponent<DxGridDataColumn>(55);
            __builder2.AddComponentParameter(56, "FieldName", "FirstName");
            __builder2.AddComponentParameter(57, "Caption", "Vorname");
            __builder2.AddComponentParameter(58, "AllowSort", true);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(59, "\r\n        ");
            __builder2.OpenComponent<DxGridDataColumn>(60);
            __builder2.AddComponentParameter(61, "FieldName", "LastName");
            __builder2.AddComponentParameter(62, "Caption", "Nachname");
            // Rows are initially sorted by last name in ascending order; all three data columns
            // also allow the user to sort.
            __builder2.AddComponentParameter(63, "SortIndex", 0);
            __builder2.AddComponentParameter(64, "SortOrder", GridColumnSortOrder.Ascending);
            __builder2.AddComponentParameter(65, "AllowSort", true);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(66, "\r\n        ");
            __builder2.OpenComponent<DxGridDataColumn>(67);
            __builder2.AddComponentParameter(68, "FieldName", "CompanyName");
            __builder2.AddComponentParameter(69, "Caption", "Firma");
            __builder2.AddComponentParameter(70, "AllowSort", true);
            __builder2.CloseComponent();
        }));
        // Stores the rendered grid in _grid for Refresh, the click handlers and the
        // clear-selection link.
        __builder.AddComponentReferenceCapture(71, __value => _grid = (DxGrid)__value);
        __builder.CloseComponent();
#pragma warning restore BL0006
    }
}
