/*
 * A Blazor page that lists persons in a DevExpress grid, narrowed by a filter held in the shared
 * GridStateProvider, with toolbar actions to create, edit, view, block, merge, soft-delete,
 * refresh and import. OnInitialized opens a DbContext that the component owns until Dispose, and
 * CreateDataSource builds a no-tracking query on it, which the grid runs whenever it pages or
 * sorts. Events from filters, dialogs and the toolbar go through GridReloadData to rebuild that
 * source. Grid selection enables or disables toolbar items, and the dialogs are reached through
 * component references captured during rendering. The grid layout is stored as JSON in
 * GridStateProvider, and the markup is built by hand in BuildRenderTree.
 */
using DevExpress.Blazor;
using Mapster;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Helpers;
using SyveTor.License;
using SyveTor.Services;
using SyveTor.Shared.Filter;
using SyveTor.Shared.States;
using SyveTor.Shared.TransferObjects;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Text.Json;

namespace SyveTor.Components.Pages;

/// <summary>
/// Access requires an authenticated user; the user name from _identity is recorded with soft
/// deletes and merges.
/// </summary>
[Authorize]
[Route("/persons")]
public class ListPersonPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Set by AddComponentReferenceCapture during rendering, so these are null until the first
    /// render has finished.
    /// </summary>
    PersonImportDialog _personImportDialog;
    RequestDialog _deleteDialog;
    RequestDialog _mergeDialog;
    /// <summary>
    /// Filled in OnInitializedAsync; its Identity.Name is passed as the acting user to
    /// SoftDeleteAsync and MergePersons.
    /// </summary>
    ClaimsPrincipal _identity;
    /// <summary>
    /// While true, BuildRenderTree adds a PersonBlockDialog, so the dialog is created fresh each
    /// time it opens and removed when it closes.
    /// </summary>
    bool _showBlockDialog;
    /// <summary>
    /// Loaded once in OnInitializedAsync; GridReloadData does not refresh it.
    /// </summary>
    int _personCount;
    /// <summary>
    /// Recomputed with a database Count each time CreateDataSource runs.
    /// </summary>
    int _filteredPersonCount;

    #region Dependency-Injection

    [Inject] PersonService Service { get; set; }
    [Inject] IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; }
    [Inject] ToastService ToastService { get; set; }
    [Inject] NavigationManager Nav { get; set; }
    [Inject] MergeService MergeService { get; set; }
    [Inject] protected LicenseStateProvider LicenseState { get; set; }
    [Inject] private AuthenticationStateProvider AuthState { get; set; }
    [Inject] GridStateProvider GridStateProvider { get; set; }

    #endregion

    /// <summary>
    /// The filter lives in GridStateProvider rather than in this component, so its lifetime follows
    /// that provider; the cast throws if the stored filter is not a PersonFilter.
    /// </summary>
    PersonFilter Filter { get => (PersonFilter)GridStateProvider.PersonGridData.Filter; }
    DxGrid Grid { get; set; }
    GridDevExtremeDataSource<PersonListDto> GridDataSource { get; set; }
    /// <summary>
    /// SelectedPersons and FirstSelectedItem read Grid without a null check, so they are only
    /// usable after the grid reference has been captured; FirstSelectedItem returns null when
    /// nothing is selected.
    /// </summary>
    IEnumerable<PersonListDto> SelectedPersons => Grid.SelectedDataItems.Cast<PersonListDto>();
    PersonListDto FirstSelectedItem => Grid.SelectedDataItems.FirstOrDefault() as PersonListDto;
    /// <summary>
    /// Yields 0 before the grid reference exists, which keeps the toolbar enablement checks safe
    /// during the first render.
    /// </summary>
    int SelectedItemsCount => Grid?.SelectedDataItems.Count ?? 0;
    PersonListDto GetSelectedPerson(int index) => (PersonListDto)Grid.SelectedDataItems[index];

    /// <summary>
    /// Blazor calls this after OnInitialized, so the DbContext and data source already exist here.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var state = await AuthState.GetAuthenticationStateAsync();
        _identity = state.User;
        _personCount = await Service.CountActivePersons();
    }

    /// <summary>
    /// One context serves the grid for the whole page lifetime, because the data source runs its
    /// query lazily whenever the grid requests rows.
    /// </summary>
    ApplicationDbContext _dbContext;
    protected override void OnInitialized()
    {
        // The context must exist before CreateDataSource, which builds its query on it.
        _dbContext = ContextFactory.CreateDbContext();
        CreateDataSource();
    }

    /// <summary>
    /// A new data source is needed so that the current Filter is applied again; Reload alone would
    /// re-run the old query.
    /// </summary>
    private void GridReloadData()
    {
        CreateDataSource();
        Grid.Reload();
    }

    void CreateDataSource()
    {
        // Country and Company are included so the projection can read company fields; ApplyFilter
        // narrows the set by Filter.
        var query = _dbContext.Persons
            .AsNoTracking()
            .Include(p => p.Country)
            .Include(p => p.Company)
            .ApplyFilter(Filter);

        // Count runs its own SQL query at once, one database round trip per rebuild.
        _filteredPersonCount = query.Count();

        // Mapster's ProjectToType turns the projection into the SQL select, and the DevExtreme
        // source applies the grid's paging and sorting to this IQueryable.
        GridDataSource = new GridDevExtremeDataSource<PersonListDto>(query.ProjectToType<PersonListDto>());
    }

    /// <summary>
    /// The flag is cleared first so the next render removes the dialog; only a submitted block
    /// changes data, so only then is the grid reloaded.
    /// </summary>
    async Task CloseBlockDialog(bool submit)
    {
        _showBlockDialog = false;
        if (submit)
            GridReloadData();
        else
            await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Dispatches on the toolbar item's Name; "edit", "detail", "merge" and "block" use
    /// FirstSelectedItem and rely on those items being enabled only when the selection count
    /// matches.
    /// </summary>
    private void ToolItemClick(DevExpress.Blazor.ToolbarItemClickEventArgs e)
    {
        switch (e.ItemName)
        {
            case "new":
                // Id 0 opens the edit page for a new person.
                EditItem(0);
                break;
            case "edit":
                EditItem(FirstSelectedItem.Id);
                break;
            case "delete":
                DeleteSelected();
                break;
            case "refresh":
                GridReloadData();
                break;
            case "import":
                _personImportDialog?.Show();
                break;
            case "detail":
                Nav.NavigateTo($"/detail/person/{FirstSelectedItem.Id}");
                break;
            case "block":
                _showBlockDialog = true;
                break;
            case "merge":
                // Preselects the first selected row as the merge target; the radio group in the
                // merge dialog can change it.
                MergeTarget = FirstSelectedItem;
                _mergeDialog.Show();
                break;
        }
        // Not awaited; it re-renders so that, for example, a true _showBlockDialog shows the block
        // dialog.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// A cancelled confirmation deletes nothing.
    /// </summary>
    async Task OnDeleteDialogClose(bool submit)
    {
        if (submit)
            await DeleteAllSelectedItems();
    }

    void OnRowDoubleClick(GridRowClickEventArgs args)
    {
        if (args.CtrlKey)
        {
            // CompanyId may be null; the cast with as gives null, which becomes 0 and then
            // returns, so a Ctrl+double-click on a person without a company does nothing.
            int id = (args.Grid.GetRowValue(args.VisibleIndex, nameof(PersonListDto.CompanyId)) as int?) ?? 0;
            if (id < 1)
                return;
            Nav.NavigateTo($"/detail/company/{id}");
        }
        else
        {
            // Without Ctrl, the double-click opens the person's detail page.
            var id = (int)args.Grid.GetRowValue(args.VisibleIndex, nameof(PersonListDto.Id));
            Nav.NavigateTo($"/detail/person/{id}");
        }
    }

    void DeleteSelected()
    {
        _deleteDialog.Show();
    }

    /// <summary>
    /// Deletes one at a time, so a failure on one person shows a toast and the loop goes on with
    /// the rest.
    /// </summary>
    async Task DeleteAllSelectedItems()
    {
        foreach (var p in Grid.SelectedDataItems)
        {
            try
            {
                await Service.SoftDeleteAsync(((PersonListDto)p).Id, _identity.Identity.Name);
            }
            catch (Exception ex)
            {
                ToastService.ShowError(ex.Message);
            }
        }
        Grid.ClearSelection();
        // Reload reuses the existing data source, so _filteredPersonCount keeps its previous value
        // here.
        Grid.Reload();
    }

    void EditItem(int personId)
    {
        Nav.NavigateTo($"/edit/person/{personId}");
    }

    /// <summary>
    /// Set when the merge dialog opens and bound two-way to the radio group.
    /// </summary>
    PersonListDto MergeTarget { get; set; }
    async Task OnMergeDialogClose(bool submit)
    {
        if (!submit)
            return;

        // The merge item is enabled only when exactly two rows are selected, so the source is the
        // other one: with selected ids 5 and 9 and target 9, the source is 5.
        var targetId = MergeTarget.Id;
        var sourceId = SelectedPersons.Where(p => p.Id != MergeTarget.Id).Select(p => p.Id).First();
        // The selection is cleared before merging, because the source person no longer exists as a
        // separate row afterwards.
        await Grid.DeselectAllAsync();
        try
        {
            await MergeService.MergePersons(targetId, sourceId, _identity.Identity.Name);
        }
        catch (Exception ex)
        {
            ToastService.ShowError(ex.Message);
        }

        // Reloads even when the merge failed, so the grid shows the current database state.
        GridReloadData();
    }
    /// <summary>
    /// Called by DxGrid through LayoutAutoSaving; the layout is kept as a JSON string in
    /// GridStateProvider.
    /// </summary>
    Task SaveGridLayout(GridPersistentLayoutEventArgs args)
    {
        GridStateProvider.PersonGridData.GridLayout = JsonSerializer.Serialize(args.Layout);
        return Task.CompletedTask;
    }
    /// <summary>
    /// When no layout is stored, args.Layout stays unset and the grid uses the column defaults
    /// declared in BuildRenderTree.
    /// </summary>
    Task LoadGridLayout(GridPersistentLayoutEventArgs args)
    {
        if (!string.IsNullOrEmpty(GridStateProvider.PersonGridData.GridLayout))
            args.Layout = JsonSerializer.Deserialize<GridPersistentLayout>(GridStateProvider.PersonGridData.GridLayout);
        return Task.CompletedTask;
    }
    public void Dispose()
    {
        // The grid's data source queries this context, so it cannot be used after disposal.
        _dbContext?.Dispose();
    }

    /// <summary>
    /// The imported persons passed in are ignored; a reload from the database picks them up.
    /// </summary>
    private void OnPersonImportDialogClosed(IEnumerable<PersonListDto> arg)
    {
        GridReloadData();
    }

    /// <summary>
    /// Renders by hand, with fixed sequence numbers at each position so Blazor's diffing can match
    /// frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Shared.PageHeader>(0);
        builder.AddComponentParameter(1, "Title", "Personen");
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "mb-2");
        builder.OpenComponent<PersonFilterBox>(4);
        builder.AddComponentParameter(5, "Filter", Filter);
        // Every filter change rebuilds the query through GridReloadData.
        builder.AddComponentParameter(6, "FilterValueChanged", EventCallback.Factory.Create(this, GridReloadData));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "mb-2 d-flex justify-content-between align-items-center");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "m-1 flex-fill");
        builder.OpenComponent<DxToolbar>(11);
        builder.AddComponentParameter(12, "ItemRenderStyleMode", ToolbarRenderStyleMode.Contained);
        builder.AddComponentParameter(13, "ItemClick", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ToolItemClick));
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(toolbar =>
        {
            AddToolbarItem(toolbar, 0, "new", "Neu", "Neu", "fas fa-fw fa-plus", true, true, ButtonRenderStyle.Primary);
            // Details, edit and block need exactly one selected row, merge exactly two, and delete
            // at least one.
            AddToolbarItem(toolbar, 1, "detail", "Details", "Details", "fas fa-fw fa-info", SelectedItemsCount == 1, false, ButtonRenderStyle.Secondary);
            AddToolbarItem(toolbar, 2, "edit", "Bearbeiten", "Bearbeiten", "fas fa-fw fa-pen", SelectedItemsCount == 1, false, ButtonRenderStyle.Secondary);
            AddToolbarItem(toolbar, 3, "merge", "Zusammenführen", "Zusammenführen", "fas fa-fw fa-object-group", SelectedItemsCount == 2, false, ButtonRenderStyle.Secondary);
            AddToolbarItem(toolbar, 4, "block", "Sperren", "Sperren", "fas fa-fw fa-unlock-alt", SelectedItemsCount == 1, false, ButtonRenderStyle.Secondary);
            AddToolbarItem(toolbar, 5, "delete", "Löschen", "Löschen", "fas fa-fw fa-trash", SelectedItemsCount > 0, false, ButtonRenderStyle.Secondary);
            AddToolbarItem(toolbar, 6, "refresh", "", "Aktualisieren", "fas fa-fw fa-sync", true, true, ButtonRenderStyle.Secondary);
            // The import item appears only when the license includes the ImportExport module.
            if (LicenseState.License.HasModule(ApplicationModule.ImportExport))
                AddToolbarItem(toolbar, 7, "import", "", "Stammdaten importieren", "fas fa-fw fa-file-upload", true, true, ButtonRenderStyle.Secondary);
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenComponent<GridSelectionInfo>(15);
        // On the first render Grid is still null, because the reference is captured only after the
        // grid renders.
        builder.AddComponentParameter(16, "Grid", Grid);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<DxGrid>(17);
        builder.AddComponentParameter(18, "Data", GridDataSource);
        builder.AddComponentParameter(19, "PagerAutoHideNavButtons", false);
        builder.AddComponentParameter(20, "PagerNavigationMode", PagerNavigationMode.NumericButtons);
        builder.AddComponentParameter(21, "PageSizeSelectorVisible", true);
        builder.AddComponentParameter(22, "PageSizeSelectorAllRowsItemVisible", false);
        builder.AddComponentParameter(23, "PageSizeSelectorItems", ComponentsSettings.DefaultPageSizes);
        builder.AddComponentParameter(24, "AllowSort", true);
        builder.AddComponentParameter(25, "KeyFieldName", "Id");
        builder.AddComponentParameter(26, "SelectionMode", GridSelectionMode.Multiple);
        builder.AddComponentParameter(27, "RowDoubleClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, OnRowDoubleClick));
        builder.AddComponentParameter(28, "LayoutAutoLoading", (Func<GridPersistentLayoutEventArgs, Task>)LoadGridLayout);
        builder.AddComponentParameter(29, "LayoutAutoSaving", (Func<GridPersistentLayoutEventArgs, Task>)SaveGridLayout);
        // A re-render on each selection change keeps the toolbar enablement and the dialog
        // contents up to date.
        builder.AddComponentParameter(30, "SelectedDataItemsChanged", EventCallback.Factory.Create<IReadOnlyList<object>>(this, _ => InvokeAsync(StateHasChanged)));
        builder.AddAttribute(31, "Columns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<DxGridSelectionColumn>(0);
            columns.AddComponentParameter(1, "Width", "30");
            columns.CloseComponent();

            columns.OpenComponent<DxGridDataColumn>(2);
            columns.AddComponentParameter(3, "Width", "25");
            columns.AddComponentParameter(4, "AllowSort", (bool?)false);
            // A status icon column; the first matching case wins, in the order deleted, blocked
            // person, blocked company, contact person, and a row matching none stays empty.
            columns.AddAttribute(5, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
            {
                if (context.DataItem is not PersonListDto person)
                    return;
                // CompanyIsBlocked is nullable, and == true treats null, meaning no company, as
                // not blocked.
                if (person.IsDeleted)
                    cell.AddMarkupContent(0, "<span class=\"fas fa-trash-alt\" title=\"Gelöscht\" style=\"padding: 2px;\"></span>");
                else if (person.IsBlocked)
                    cell.AddMarkupContent(1, "<span class=\"fas fa-ban text-danger\" title=\"Person Gesperrt\" style=\"padding: 2px;\"></span>");
                else if (person.CompanyIsBlocked == true)
                    cell.AddMarkupContent(2, "<span class=\"fas fa-ban text-warning\" title=\"Firma Gesperrt\" style=\"padding: 2px;\"></span>");
                else if (person.CanHost)
                    cell.AddMarkupContent(3, "<span class=\"fas fa-comment text-info\" title=\"Ansprechpartner\" style=\"padding: 2px;\"></span>");
            }));
            columns.CloseComponent();

            columns.OpenComponent<DxGridDataColumn>(6);
            columns.AddComponentParameter(7, "FieldName", nameof(PersonListDto.FirstName));
            columns.AddComponentParameter(8, "Caption", "Vorname");
            // Sorts by last name first (SortIndex 0), then by first name.
            columns.AddComponentParameter(9, "SortIndex", 1);
            columns.AddComponentParameter(10, "SortOrder", GridColumnSortOrder.Ascending);
            columns.CloseComponent();

            columns.OpenComponent<DxGridDataColumn>(11);
            columns.AddComponentParameter(12, "FieldName", nameof(PersonListDto.LastName));
            columns.AddComponentParameter(13, "Caption", "Nachname");
            columns.AddComponentParameter(14, "SortIndex", 0);
            columns.AddComponentParameter(15, "SortOrder", GridColumnSortOrder.Ascending);
            columns.CloseComponent();

            columns.OpenComponent<DxGridDataColumn>(16);
            columns.AddComponentParameter(17, "FieldName", nameof(PersonListDto.CompanyName));
            columns.AddComponentParameter(18, "Caption", "Firma");
            columns.CloseComponent();
        }));
        // Stores the grid instance so that selection, Reload and ClearSelection can be reached
        // from event handlers.
        builder.AddComponentReferenceCapture(32, value => Grid = (DxGrid)value);
        builder.CloseComponent();

        builder.OpenComponent<RequestDialog>(33);
        builder.AddComponentParameter(34, "OnClose", EventCallback.Factory.Create<bool>(this, OnDeleteDialogClose));
        builder.AddComponentParameter(35, "Title", "Person(en) löschen");
        builder.AddAttribute(36, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.AddMarkupContent(0, "<p>Wollen Sie alle selektierten Personen löschen?</p>");
            dialog.OpenElement(1, "p");
            dialog.AddContent(2, "Anzahl selektierte Personen: ");
            dialog.OpenElement(3, "b");
            // The count is read each time the dialog content renders, so it follows the current
            // selection.
            dialog.AddContent(4, Grid.SelectedDataItems.Count);
            dialog.CloseElement();
            dialog.CloseElement();
        }));
        builder.AddComponentReferenceCapture(37, value => _deleteDialog = (RequestDialog)value);
        builder.CloseComponent();

        builder.OpenComponent<RequestDialog>(38);
        builder.AddComponentParameter(39, "OnClose", EventCallback.Factory.Create<bool>(this, OnMergeDialogClose));
        builder.AddComponentParameter(40, "Title", "Personen zusammenführen");
        builder.AddAttribute(41, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.AddMarkupContent(0, "<p>Wollen Sie die selektierten Personen zusammenführen? Dieser Vorgang kann nicht Rückgängig gemacht werden. Es werden die Stammdaten der Zielperson behalten.</p>");
            dialog.AddMarkupContent(1, "<h6>Zielperson</h6>");

            dialog.OpenComponent<DxRadioGroup<object, PersonListDto>>(2);
            // The candidate targets are exactly the selected rows, and MergeTarget is the one
            // checked.
            dialog.AddComponentParameter(3, "Items", Grid.SelectedDataItems);
            dialog.AddComponentParameter(4, "Value", MergeTarget);
            dialog.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<PersonListDto>(this, value => MergeTarget = value));
            dialog.AddComponentParameter(6, "ValueExpression", (Expression<Func<PersonListDto>>)(() => MergeTarget));
            dialog.AddComponentParameter(7, "ItemTemplate", (RenderFragment<object>)(item => itemBuilder =>
            {
                if (item is not PersonListDto person)
                    return;
                itemBuilder.OpenElement(0, "span");
                itemBuilder.AddContent(1, person.FullName);
                itemBuilder.CloseElement();
                itemBuilder.OpenElement(2, "span");
                itemBuilder.AddContent(3, " - ");
                itemBuilder.AddContent(4, person.CompanyName);
                itemBuilder.CloseElement();
                itemBuilder.OpenElement(5, "span");
                itemBuilder.AddContent(6, " - (ID: ");
                itemBuilder.AddContent(7, person.Id);
                itemBuilder.AddContent(8, ")");
                itemBuilder.CloseElement();
            }));
            dialog.CloseComponent();

            // If any selected person is blocked, the dialog warns that the merged person will be
            // blocked as well.
            if (SelectedPersons.Any(p => p.IsBlocked))
            {
                dialog.OpenComponent<Shared.Alert>(9);
                dialog.AddComponentParameter(10, "Level", Shared.Alert.AlertLevel.Warning);
                dialog.AddComponentParameter(11, "CssClass", "mt-2");
                dialog.AddAttribute(12, "ChildContent", (RenderFragment)(alert =>
                    alert.AddContent(0, "Da mindestens eine Person gesperrt ist, wird die zusammengefasste Person auch gesperrt werden.")));
                dialog.CloseComponent();
            }
        }));
        builder.AddComponentReferenceCapture(42, value => _mergeDialog = (RequestDialog)value);
        builder.CloseComponent();

        builder.OpenComponent<PersonImportDialog>(43);
        builder.AddComponentParameter(44, "Caption", "Personenimport");
        builder.AddComponentParameter(45, "OnClose", EventCallback.Factory.Create<IEnumerable<PersonListDto>>(this, OnPersonImportDialogClosed));
        builder.AddComponentReferenceCapture(46, value => _personImportDialog = (PersonImportDialog)value);
        builder.CloseComponent();

        // The dialog exists only while _showBlockDialog is true; it is opened only through the
        // "block" item, which needs a single selection, so FirstSelectedItem is set here.
        if (_showBlockDialog)
        {
            builder.OpenComponent<PersonBlockDialog>(47);
            builder.AddComponentParameter(48, "Id", FirstSelectedItem.Id);
            builder.AddComponentParameter(49, "OnClose", EventCallback.Factory.Create<bool>(this, CloseBlockDialog));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Each item sits in its own region, so the inner sequence numbers start again at 0, and each
    /// caller passes a different outer sequence.
    /// </summary>
    static void AddToolbarItem(RenderTreeBuilder builder, int sequence, string name, string text, string tooltip, string iconCssClass, bool enabled, bool beginGroup, ButtonRenderStyle renderStyle)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<DxToolbarItem>(0);
        builder.AddComponentParameter(1, "Name", name);
        builder.AddComponentParameter(2, "Text", text);
        builder.AddComponentParameter(3, "Tooltip", tooltip);
        builder.AddComponentParameter(4, "BeginGroup", beginGroup);
        builder.AddComponentParameter(5, "IconCssClass", iconCssClass);
        builder.AddComponentParameter(6, "Enabled", enabled);
        builder.AddComponentParameter(7, "RenderStyle", renderStyle);
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
