/*
 * Admin-only Blazor page at /users that lists users in a DevExpress grid backed by an Entity
 * Framework query, lists roles in a second grid, and offers toolbar buttons that open create,
 * edit, password and delete dialogs. OnInitialized opens a DbContext owned by the page, builds the
 * filtered user query and the role list, and loads role names for the filter combo box;
 * OnInitializedAsync then stores the signed-in principal. The filter inputs write into one shared
 * UserFilter through property setters that rebuild the query and reload the grid. Grid selection
 * is held in SelectedUserObject and SelectedRoleObject, and each render feeds it into the toolbar
 * enabled states and the dialog parameters. Dispose releases the DbContext.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using SyveTor.Components.Shared;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Helpers;
using SyveTor.Services;
using SyveTor.Services.Authorization;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects;
using System.Linq.Expressions;
using System.Security.Claims;

namespace SyveTor.Components.Pages
{
    [Authorize(Roles = "Admin")]
    [Route("/users")]
    public class UserListPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// Component references are filled by AddComponentReferenceCapture in BuildRenderTree, so
        /// they stay null until the first render. _deleteDialog and _passDialog are set only while
        /// a user row is selected, because those dialogs are rendered only in that case.
        /// </summary>
        private RequestDialog _deleteDialog;
        private UserEditDialog _userEditDialog;
        private RoleEditDialog _roleEditDialog;
        private UserChangePasswordDialog _passDialog;
        /// <summary>
        /// Created in OnInitialized and kept for the page's lifetime, because the grid's IQueryable
        /// is built against this context and is run whenever the grid pages or sorts. It is
        /// disposed in Dispose.
        /// </summary>
        private ApplicationDbContext _dbContext;
        private UserRepository _repository;
        private DxGrid _userGrid;
        private DxGrid _roleGrid;
        /// <summary>
        /// Set in OnInitializedAsync, then read by GetEnabledUserState and passed to the service on
        /// delete.
        /// </summary>
        private ClaimsPrincipal _currentUser;

        [Inject] private AuthenticationStateProvider AuthState { get; set; }
        [Inject] protected UserService Service { get; set; }
        [Inject] private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; }
        [Inject] private ToastService ToastService { get; set; }

        private GridDevExtremeDataSource<ListUserDto> GridUserDataSource { get; set; }
        private List<ApplicationRole> GridRoleDataSource { get; set; }
        private object SelectedUserObject { get; set; }
        /// <summary>
        /// The grid reports its selection as object, so this cast yields null when nothing is
        /// selected.
        /// </summary>
        private ListUserDto SelectedUser => SelectedUserObject as ListUserDto;
        private object SelectedRoleObject { get; set; }
        private ApplicationRole SelectedRole => SelectedRoleObject as ApplicationRole;
        /// <summary>
        /// Filled once by LoadRoles and bound as the data of the role filter combo box.
        /// </summary>
        private List<string> UserRoles { get; } = [];
        /// <summary>
        /// Each assignment from the search box rebuilds the filtered query and reloads the grid.
        /// The filter therefore applies as soon as the bound value changes, with no separate search
        /// button.
        /// </summary>
        private string UserName { get => _filter.UserName; set { _filter.UserName = value; GridReloadUserData(); } }
        /// <summary>
        /// Works like UserName, but for the role combo box; setting it to null takes the null entry
        /// that LoadRoles adds.
        /// </summary>
        private string UserRole { get => _filter.UserRole; set { _filter.UserRole = value; GridReloadUserData(); } }

        /// <summary>
        /// Shared by the two filter properties and CreateDataSource. Every rebuild of the query
        /// reads its current values.
        /// </summary>
        private readonly UserFilter _filter = new();

        protected override async Task OnInitializedAsync()
        {
            // Runs after OnInitialized, so the data sources already exist when the principal is
            // stored.
            var state = await AuthState.GetAuthenticationStateAsync();
            _currentUser = state.User;
        }

        private void LoadRoles()
        {
            // The leading null entry gives the combo box a choice that resets UserRole to null;
            // the role names from the repository follow it.
            UserRoles.Add(default);
            UserRoles.AddRange(Service.RoleRepository.GetAllRoleNamesAsList());
        }

        private void OnDeleteDialogClose(bool submit)
        {
            // When the dialog is confirmed, deletion is queued on the renderer's context and the
            // handler returns without awaiting it. Errors are caught and shown inside
            // DeleteSelectedUser.
            if (submit)
            {
                InvokeAsync(DeleteSelectedUser);
            }
        }

        private void OnUserEditDialogClose(bool submit)
        {
            // Reloads on every close, confirmed or not, so the grid reflects any save the dialog
            // made.
            GridReloadUserData();
        }

        /// <summary>
        /// Clearing the selection makes the next render pass Id 0 to the edit dialog instead of
        /// the previous row's Id. Show(true) then opens the dialog for creation.
        /// </summary>
        private async Task CreateNewUser()
        {
            SelectedUserObject = default;
            await _userEditDialog.Show(true);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Opens the edit dialog for the selected row; the dialog's Id parameter already carries
        /// that row's Id from the last render. Without a selection it returns, matching the
        /// disabled toolbar button.
        /// </summary>
        private async Task EditSelectedUser()
        {
            if(SelectedUserObject == default)
            {
                return;
            }

            await _userEditDialog.Show();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Uses the same guard as editing. The password dialog exists only while a row is selected
        /// and gets that row's Id as UserId.
        /// </summary>
        private async Task ChangePasswordSelectedUser()
        {
            if (SelectedUserObject == default)
            {
                return;
            }

            await _passDialog.Show();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Returns false when no row is selected. With noOwnUser false it returns true for any
        /// selection. With noOwnUser true it compares the signed-in name to the selected row's
        /// UserName, case-sensitively: signed in as "admin" with "admin" selected gives false, so
        /// the signed-in user cannot edit or delete their own row here. A blank identity name gives
        /// true.
        /// </summary>
        private bool GetEnabledUserState(bool noOwnUser = false)
        {
            var res = SelectedUserObject != default;
            
            if(res is false || noOwnUser is false)
            {
                return res;
            }

            var user = _currentUser.Identity?.Name;
            var selected = SelectedUser.UserName;

            if(string.IsNullOrWhiteSpace(user))
            {
                return true;
            }

            res = !user.Equals(selected);

            return res;
        }

        protected override void OnInitialized()
        {
            // Created before the data source is built, because CreateListQuery needs this context.
            // The repository itself gets the factory.
            _dbContext = ContextFactory.CreateDbContext();
            _repository = new UserRepository(ContextFactory);
            CreateDataSource();
            LoadRoles();
        }

        private void CreateDataSource()
        {
            // The repository builds the base list query and applies the filter to it. Wrapping the
            // IQueryable in GridDevExtremeDataSource lets the grid run paging and sorting as
            // queries against it. The role list is read into memory again on every rebuild.
            var query = _repository.CreateListQuery(_dbContext);
            query = _repository.ApplyFilter(query, _filter);
            GridUserDataSource = new(query);
            GridRoleDataSource = [.. _dbContext.Roles];
        }

        private void GridReloadUserData()
        {
            // The data source is rebuilt first so the grid picks up the new query. This relies on
            // _userGrid having been captured by an earlier render.
            CreateDataSource();
            _userGrid.Reload();
        }

        private async Task DeleteSelectedUser()
        {
            try
            {
                // The signed-in principal goes to the service along with the Id. The grid reload
                // and the success toast run only if the call did not throw; on failure the
                // exception message is shown as an error toast.
                await Service.DeleteUserAsync(SelectedUser.Id, _currentUser);
                GridReloadUserData();
                ToastService.ShowSuccess("Der Benutzer wurde gelöscht.");
            }
            catch (Exception ex)
            {
                ToastService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Same guard-then-show pattern as user editing; RoleEditDialog reads its RoleName
        /// parameter from the current selection.
        /// </summary>
        private async Task EditSelectedRole()
        {
            if(SelectedRoleObject == default)
            {
                return;
            }

            await _roleEditDialog.Show();
            await InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            _dbContext?.Dispose();
        }

        /// <summary>
        /// Markup is built by hand, so every sequence number is a fixed literal that is unique
        /// across the whole method, lambdas included. Blazor's diffing matches frames by these
        /// numbers, so changing or reusing one breaks the updates.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");

            builder.OpenComponent<PageHeader>(2);
            builder.AddAttribute(3, "Title", "Benutzer");
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col-12");

            // Filter
            builder.OpenElement(6, "div");
            // The card, card-body and row divs opened here are closed, in reverse order, by the
            // three CloseElement calls after the role combo box.
            builder.AddAttribute(7, "class", "card mb-2");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "card-body");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "row");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "col-md-3");
            builder.AddMarkupContent(14, "<label class=\"col-form-label col-form-label-sm dxbs-fl-cpt\">Suche</label>");
            builder.OpenComponent<DxTextBox>(15);
            builder.AddAttribute(16, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
            builder.AddAttribute(17, "Text", UserName);
            // The callback assigns through the UserName property, whose setter reloads the grid.
            // TextExpression supplies the bound member for validation metadata.
            builder.AddAttribute(18, "TextChanged", EventCallback.Factory.Create<string>(this, value => UserName = value));
            builder.AddAttribute(19, "TextExpression", (Expression<Func<string>>)(() => UserName));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "col-md-2");
            builder.AddMarkupContent(22, "<label class=\"col-form-label col-form-label-sm dxbs-fl-cpt\">Rolle</label>");
            builder.OpenComponent<DxComboBox<string, string>>(23);
            builder.AddAttribute(24, "NullText", "Alle");
            // UserRoles begins with null, which the combo box shows as the NullText "Alle".
            builder.AddAttribute(25, "Data", UserRoles);
            builder.AddAttribute(26, "Value", UserRole);
            builder.AddAttribute(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value => UserRole = value));
            builder.AddAttribute(28, "ValueExpression", (Expression<Func<string>>)(() => UserRole));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Benutzer-Toolbar
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "mb-2 d-flex justify-content-between align-items-center");
            builder.OpenComponent<DxToolbar>(31);
            builder.AddAttribute(32, "ItemRenderStyleMode", ToolbarRenderStyleMode.Contained);
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<DxToolbarItem>(34);
                toolbar.AddAttribute(35, "Text", "Neu");
                toolbar.AddAttribute(36, "Tooltip", "Neu");
                toolbar.AddAttribute(37, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, CreateNewUser));
                toolbar.AddAttribute(38, "RenderStyle", ButtonRenderStyle.Primary);
                toolbar.AddAttribute(39, "IconCssClass", "fas fa-plus");
                toolbar.CloseComponent();

                toolbar.OpenComponent<DxToolbarItem>(40);
                toolbar.AddAttribute(41, "Text", "Bearbeiten");
                toolbar.AddAttribute(42, "Tooltip", "Bearbeiten");
                toolbar.AddAttribute(43, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, EditSelectedUser));
                // Edit and Delete use the own-user check, while the password button below only
                // needs a selection, so users can change their own password.
                toolbar.AddAttribute(44, "Enabled", GetEnabledUserState(true));
                toolbar.AddAttribute(45, "RenderStyle", ButtonRenderStyle.Secondary);
                toolbar.AddAttribute(46, "IconCssClass", "fas fa-pen");
                toolbar.CloseComponent();

                toolbar.OpenComponent<DxToolbarItem>(47);
                toolbar.AddAttribute(48, "Tooltip", "Passwort ändern");
                toolbar.AddAttribute(49, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, ChangePasswordSelectedUser));
                toolbar.AddAttribute(50, "Enabled", SelectedUserObject != default);
                toolbar.AddAttribute(51, "RenderStyle", ButtonRenderStyle.Secondary);
                toolbar.AddAttribute(52, "IconCssClass", "fas fa-key");
                toolbar.CloseComponent();

                toolbar.OpenComponent<DxToolbarItem>(53);
                toolbar.AddAttribute(54, "Text", "Löschen");
                toolbar.AddAttribute(55, "Tooltip", "Löschen");
                // This button is enabled only with a selection other than the signed-in user's own
                // row, which is also when the conditional block further down renders
                // _deleteDialog.
                toolbar.AddAttribute(56, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, () => { _deleteDialog.Show(); }));
                toolbar.AddAttribute(57, "Enabled", GetEnabledUserState(true));
                toolbar.AddAttribute(58, "RenderStyle", ButtonRenderStyle.Secondary);
                toolbar.AddAttribute(59, "IconCssClass", "fas fa-trash");
                toolbar.CloseComponent();

                toolbar.OpenComponent<DxToolbarItem>(60);
                toolbar.AddAttribute(61, "Tooltip", "Aktualisieren");
                toolbar.AddAttribute(62, "BeginGroup", true);
                // Rebuilds the query from the current filter and reloads the grid, picking up
                // changes made elsewhere.
                toolbar.AddAttribute(63, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, GridReloadUserData));
                toolbar.AddAttribute(64, "RenderStyle", ButtonRenderStyle.Secondary);
                toolbar.AddAttribute(65, "IconCssClass", "fas fa-sync");
                toolbar.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Benutzer-Grid
            builder.OpenComponent<DxGrid>(66);
            builder.AddAttribute(67, "id", "user-grid");
            builder.AddAttribute(68, "Data", GridUserDataSource);
            builder.AddAttribute(69, "PageSizeSelectorVisible", true);
            builder.AddAttribute(70, "PageSizeSelectorAllRowsItemVisible", false);
            builder.AddAttribute(71, "PageSizeSelectorItems", ComponentsSettings.DefaultPageSizes);
            builder.AddAttribute(72, "PagerNavigationMode", PagerNavigationMode.InputBox);
            builder.AddAttribute(73, "SelectionMode", GridSelectionMode.Single);
            builder.AddAttribute(74, "AllowSort", true);
            // Clicking anywhere in a row selects it, not only the selection column. The change
            // flows back through SelectedDataItemChanged.
            builder.AddAttribute(75, "RowClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, args => { _userGrid.SelectRow(args.VisibleIndex, true); }));
            builder.AddAttribute(76, "PageSize", 20);
            builder.AddAttribute(77, "SelectedDataItem", SelectedUserObject);
            // Storing the item re-renders the page through the EventCallback, which updates the
            // toolbar enabled states and the dialog parameters below.
            builder.AddAttribute(78, "SelectedDataItemChanged", EventCallback.Factory.Create<object>(this, value => SelectedUserObject = value));
            builder.AddAttribute(79, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<DxGridSelectionColumn>(80);
                columns.AddAttribute(81, "Width", "30px");
                columns.CloseComponent();

                columns.OpenComponent<DxGridDataColumn>(82);
                // FieldName strings must match property names of ListUserDto; the grid resolves
                // them by name.
                columns.AddAttribute(83, "FieldName", "Name");
                columns.AddAttribute(84, "Caption", "Name");
                columns.CloseComponent();

                columns.OpenComponent<DxGridDataColumn>(85);
                columns.AddAttribute(86, "FieldName", "UserName");
                columns.AddAttribute(87, "Caption", "Login");
                // Initial sort is by login, ascending.
                columns.AddAttribute(88, "SortOrder", GridColumnSortOrder.Ascending);
                columns.AddAttribute(89, "SortIndex", 1);
                columns.CloseComponent();

                columns.OpenComponent<DxGridDataColumn>(90);
                columns.AddAttribute(91, "FieldName", "RoleName");
                columns.AddAttribute(92, "Caption", "Rolle");
                columns.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(93, value => _userGrid = (DxGrid)value);
            builder.CloseComponent();

            builder.OpenComponent<UserEditDialog>(94);
            // Always rendered; with no selection Id is 0, which CreateNewUser relies on after
            // clearing the selection.
            builder.AddAttribute(95, "Id", SelectedUser?.Id ?? 0);
            builder.AddAttribute(96, "OnClose", EventCallback.Factory.Create<bool>(this, OnUserEditDialogClose));
            builder.AddComponentReferenceCapture(97, value => _userEditDialog = (UserEditDialog)value);
            builder.CloseComponent();

            // The delete confirmation and password dialog need a selected user for their content
            // and UserId, so they exist only while one is selected.
            if (SelectedUserObject != default)
            {
                builder.OpenComponent<RequestDialog>(98);
                builder.AddAttribute(99, "OnClose", EventCallback.Factory.Create<bool>(this, OnDeleteDialogClose));
                builder.AddAttribute(100, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(101, "p");
                    content.AddMarkupContent(102, "Möchten Sie ");
                    content.OpenElement(103, "strong");
                    // The name is added with AddContent, so it is HTML-encoded; the fixed text
                    // around it uses AddMarkupContent.
                    content.AddContent(104, SelectedUser.UserName);
                    content.CloseElement();
                    content.AddMarkupContent(105, " wirklich löschen?");
                    content.CloseElement();
                }));
                builder.AddComponentReferenceCapture(106, value => _deleteDialog = (RequestDialog)value);
                builder.CloseComponent();

                builder.OpenComponent<UserChangePasswordDialog>(107);
                builder.AddAttribute(108, "UserId", SelectedUser.Id);
                builder.AddComponentReferenceCapture(109, value => _passDialog = (UserChangePasswordDialog)value);
                builder.CloseComponent();
            }

            builder.CloseElement();

            // Sits inside the outer row div, after the user column is closed and before the role
            // section.
            builder.AddMarkupContent(110, "<hr class=\"mt-2\">");

            // Rollen
            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "col-12");
            builder.AddMarkupContent(113, "<h2>Benutzerrollen</h2>");

            builder.OpenElement(114, "div");
            builder.AddAttribute(115, "class", "mb-2 d-flex justify-content-between align-items-center");
            builder.OpenComponent<DxToolbar>(116);
            builder.AddAttribute(117, "ItemRenderStyleMode", ToolbarRenderStyleMode.Contained);
            builder.AddAttribute(118, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<DxToolbarItem>(119);
                toolbar.AddAttribute(120, "Text", "Bearbeiten");
                toolbar.AddAttribute(121, "Tooltip", "Bearbeiten");
                toolbar.AddAttribute(122, "Click", EventCallback.Factory.Create<ToolbarItemClickEventArgs>(this, EditSelectedRole));
                // Role editing needs only a selection; there is no own-account check here.
                toolbar.AddAttribute(123, "Enabled", SelectedRoleObject != default);
                toolbar.AddAttribute(124, "RenderStyle", ButtonRenderStyle.Secondary);
                toolbar.AddAttribute(125, "IconCssClass", "fas fa-pen");
                toolbar.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<DxGrid>(126);
            builder.AddAttribute(127, "id", "role-grid");
            // An in-memory list, loaded by CreateDataSource, so this grid sorts and pages without
            // querying the database.
            builder.AddAttribute(128, "Data", GridRoleDataSource);
            builder.AddAttribute(129, "PageSizeSelectorVisible", true);
            builder.AddAttribute(130, "PageSizeSelectorAllRowsItemVisible", false);
            builder.AddAttribute(131, "PageSizeSelectorItems", ComponentsSettings.DefaultPageSizes);
            builder.AddAttribute(132, "PagerNavigationMode", PagerNavigationMode.InputBox);
            builder.AddAttribute(133, "SelectionMode", GridSelectionMode.Single);
            builder.AddAttribute(134, "AllowSort", true);
            builder.AddAttribute(135, "PageSize", 10);
            // No RowClick handler is set, so a role is selected only through the selection column.
            builder.AddAttribute(136, "SelectedDataItem", SelectedRoleObject);
            builder.AddAttribute(137, "SelectedDataItemChanged", EventCallback.Factory.Create<object>(this, value => SelectedRoleObject = value));
            builder.AddAttribute(138, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<DxGridSelectionColumn>(139);
                columns.AddAttribute(140, "Width", "30px");
                columns.CloseComponent();

                columns.OpenComponent<DxGridDataColumn>(141);
                columns.AddAttribute(142, "FieldName", "Name");
                columns.AddAttribute(143, "Caption", "Typ");
                columns.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(144, value => _roleGrid = (DxGrid)value);
            builder.CloseComponent();

            builder.OpenComponent<RoleEditDialog>(145);
            // An empty name is passed when no role is selected. No OnClose callback is set, so the
            // role list is not reloaded after this dialog closes.
            builder.AddAttribute(146, "RoleName", SelectedRole?.Name ?? "");
            builder.AddComponentReferenceCapture(147, value => _roleEditDialog = (RoleEditDialog)value);
            builder.CloseComponent();

            builder.CloseElement();
            // Closes the outer row div opened at the top of the method.
            builder.CloseElement();
        }
    }
}
