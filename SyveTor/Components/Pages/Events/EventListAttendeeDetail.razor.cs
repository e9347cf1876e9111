/*
 * Detail view for one event row that shows the event's attendee type and location as read-only
 * text boxes and lists its attendees in a DevExpress grid. OnInitializedAsync creates a DbContext
 * from the factory and builds an attendee query filtered by the Event parameter's Id, which the
 * grid's data source runs when it needs rows. The context is therefore kept in a field for the
 * component's lifetime and released in Dispose. The grid's selection is mirrored into
 * SelectedItem, and a row double-click uses that stored selection to open the attendee's person
 * edit page.
 */
#region

using DevExpress.Blazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using SyveTor.Components.Shared;
using SyveTor.Data;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

#endregion

namespace SyveTor.Components.Pages.Events;

[Authorize]
public class EventListAttendeeDetail : ComponentBase, IDisposable
{
    #region Fields

    /// <summary>
    /// Owned by this component. It must stay open as long as the grid may query through it, so it
    /// is created once per instance and disposed only in Dispose.
    /// </summary>
    private ApplicationDbContext _dbContext;

    #endregion

    #region Properties

    /// <summary>
    /// Must be supplied before initialization, because its Id filters the attendees and its names
    /// fill the read-only text boxes.
    /// </summary>
    [Parameter] public EventListDto Event { get; set; }

    [Inject] private NavigationManager NavigationManager { get; set; }

    [Inject] private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; }

    /// <summary>
    /// Typed as object because it is only handed on to the grid's Data parameter.
    /// </summary>
    private object GridDataSource { get; set; }

    /// <summary>
    /// Current grid selection, written by the SelectedDataItemChanged callback. It is null when no
    /// row is selected.
    /// </summary>
    private object SelectedItem { get; set; }

    /// <summary>
    /// Null when nothing is selected or the selected item is not an Attendee.
    /// </summary>
    private Attendee SelectedAttendee => SelectedItem as Attendee;

    #endregion

    #region Lifecycle Handlers

    protected override async Task OnInitializedAsync()
    {
        _dbContext = await ContextFactory.CreateDbContextAsync();
        // The query is only composed here and is not executed until it is enumerated.
        IQueryable<Attendee> ds = _dbContext.Attendees.Where(p => p.EventId == Event.Id);
        GridDataSource = new GridDevExtremeDataSource<Attendee>(ds);
    }

    #endregion

    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxFormLayout>(0);
        builder.AddComponentParameter(1, "Context", "formContext");
        builder.AddComponentParameter(2, "CssClass", "mb-2");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(layout =>
        {
            layout.OpenComponent<DxFormLayoutItem>(4);
            layout.AddComponentParameter(5, "Caption", "Besuchertyp");
            layout.AddAttribute(6, "ChildContent", (RenderFragment<object>)(itemContext => item =>
            {
                item.OpenComponent<DxTextBox>(7);
                item.AddComponentParameter(8, "Text", Event.AttendeeTypeName);
                item.AddComponentParameter(9, "ReadOnly", true);
                item.CloseComponent();
            }));
            layout.CloseComponent();

            layout.AddMarkupContent(10, "\r\n\r\n    ");

            layout.OpenComponent<DxFormLayoutItem>(11);
            layout.AddComponentParameter(12, "Caption", "Standort");
            layout.AddAttribute(13, "ChildContent", (RenderFragment<object>)(itemContext => item =>
            {
                item.OpenComponent<DxTextBox>(14);
                item.AddComponentParameter(15, "Text", Event.LocationName);
                item.AddComponentParameter(16, "ReadOnly", true);
                item.CloseComponent();
            }));
            layout.CloseComponent();
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(17, "\r\n\r\n");

        builder.OpenComponent<DxGrid>(18);
        builder.AddComponentParameter(19, "id", "attendee-grid");
        builder.AddComponentParameter(20, "Data", GridDataSource);
        builder.AddComponentParameter(21, "SelectionMode", GridSelectionMode.Single);
        builder.AddComponentParameter(22, "RowDoubleClick",
            EventCallback.Factory.Create<GridRowClickEventArgs>(this, OnAttendeeRowClick));
        builder.AddComponentParameter(23, "PageSize", 5);
        // SelectedDataItem and the callback below form a two-way binding. The grid reports each
        // new selection and it is stored in SelectedItem for the next render and for the
        // double-click handler.
        builder.AddComponentParameter(24, "SelectedDataItem", SelectedItem);
        builder.AddComponentParameter(25, "SelectedDataItemChanged",
            EventCallback.Factory.Create<object>(this, value => SelectedItem = value));
        builder.AddAttribute(26, "Columns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<DxGridDataColumn>(27);
            columns.AddComponentParameter(28, "Caption", "Status");
            columns.AddAttribute(29, "CellDisplayTemplate",
                (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(detailContext => cell =>
                {
                    // This column has no FieldName, so its cell is drawn only from the row's
                    // Attendee through AttendeeStatusIcon.
                    if (detailContext.DataItem is Attendee attendee)
                    {
                        cell.OpenComponent<AttendeeStatusIcon>(30);
                        cell.AddComponentParameter(31, "State", attendee.Status);
                        cell.CloseComponent();
                    }
                }));
            columns.CloseComponent();

            columns.AddMarkupContent(32, "\r\n        ");

            columns.OpenComponent<DxGridDataColumn>(33);
            columns.AddComponentParameter(34, "FieldName", "FirstName");
            columns.AddComponentParameter(35, "Caption", "Vorname");
            columns.CloseComponent();

            columns.AddMarkupContent(36, "\r\n        ");

            columns.OpenComponent<DxGridDataColumn>(37);
            columns.AddComponentParameter(38, "FieldName", "LastName");
            columns.AddComponentParameter(39, "Caption", "Nachname");
            columns.AddAttribute(40, "CellDisplayTemplate",
                (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(cellContext => cell =>
                {
                    if (cellContext.DataItem is not Attendee attendee) return;

                    // A positive PersonId turns the last name into a link to the person's detail
                    // page. Otherwise, for example with PersonId 0, the name is plain text.
                    if (attendee.PersonId > 0)
                    {
                        cell.OpenElement(41, "a");
                        cell.AddAttribute(42, "href", $"detail/person/{attendee.PersonId}");
                        cell.AddContent(43, attendee.LastName);
                        cell.CloseElement();
                        return;
                    }

                    cell.OpenElement(44, "span");
                    cell.AddContent(45, attendee.LastName);
                    cell.CloseElement();
                }));
            columns.CloseComponent();

            columns.AddMarkupContent(46, "\r\n        ");

            columns.OpenComponent<DxGridDataColumn>(47);
            columns.AddComponentParameter(48, "FieldName", "CompanyName");
            columns.AddComponentParameter(49, "Caption", "Firma");
            columns.CloseComponent();
        }));
        builder.CloseComponent();
    }

    #endregion

    #region Private Methods

    private void OnAttendeeRowClick(GridRowClickEventArgs arg)
    {
        // Uses the stored selection rather than the clicked row passed in arg, and does nothing if
        // no attendee is selected.
        if (SelectedAttendee is null) return;
        NavigationManager.NavigateTo($"/edit/person/{SelectedAttendee.PersonId}");
    }

    #endregion

    #region IDisposable members

    public void Dispose()
    {
        // The field is still null if the component is disposed before initialization reached the
        // factory call.
        _dbContext?.Dispose();
    }

    #endregion
}
