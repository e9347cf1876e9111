/*
 * Shows a modal DevExpress grid from which the user picks one or more persons, optionally limited
 * to hosts or non-hosts, and can create or edit a person in a nested form. One DbContext is
 * created in OnInitialized and kept until Dispose. Each reload builds a new no-tracking query from
 * it, applies the shared filter through PersonRepository, and projects rows to PersonListDto. A
 * filter change or a submitted form rebuilds the data source and reloads the grid. The caller
 * opens the dialog with Show and gets the chosen rows, or null on cancel, through OnClose.
 */
using DevExpress.Blazor;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Helpers;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects;
using System.ComponentModel;

namespace SyveTor.Components
{
    public partial class PersonSelectorDialog : ComponentBase, IDisposable
    {
        /// <summary>
        /// Read by every query build, and its PropertyChanged handler reloads the grid once
        /// OnInitialized subscribes it.
        /// </summary>
        private PersonFilter _filter = new PersonFilter();

        private PersonForm? _personForm;
        private ApplicationDbContext? _dbContext;
        private DxGrid? _grid;

        /// <summary>
        /// Set to 0 by CreateNew and to the first selected row's id by EditSelected.
        /// </summary>
        private int _editId;

        private bool ShowModal { get; set; } = false;

        [Parameter]
        public bool OnlyHoster { get; set; } = false;

        [Parameter]
        public bool WithoutHoster { get; set; } = false;

        [Parameter]
        public bool MultiSelect { get; set; } = false;

        [Parameter]
        public EventCallback<IList<PersonListDto>> OnClose { get; set; }

        [Inject] private PersonService Service { get; set; } = null!;
        [Inject] private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; } = null!;

        int SelectionCount { get; set; } = 0;
        bool ShowPersonForm { get; set; } = false;
        GridDevExtremeDataSource<PersonListDto>? GridDataSource { get; set; }
        IReadOnlyList<object>? SelectedRows { get; set; }

        IEnumerable<PersonListDto>? SelectedItems => SelectedRows?.Cast<PersonListDto>();
        PersonListDto? FirstSelectedItem => SelectedRows?.FirstOrDefault() as PersonListDto;

        int SelectedItemsCount => _grid?.SelectedDataItems?.Count ?? 0;

        public PersonSelectorDialog()
        {
            // Deleted persons are excluded by default, while IsBlocked and CanHost start as null.
            _filter.IsDeleted = false;
            _filter.IsBlocked = null;
            _filter.CanHost = null;
        }

        void FilterOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            GridReloadData();
        }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();

            // If both flags are set, OnlyHoster wins, and either restricted mode forces IsBlocked
            // to false.
            if (OnlyHoster)
            {
                _filter.CanHost = true;
                _filter.IsBlocked = false;
            }
            else if (WithoutHoster) 
            {
                _filter.CanHost = false;
                _filter.IsBlocked = false;
            }
        }

        void OnHtmlRowDecoration(DataGridHtmlRowDecorationEventArgs<PersonListDto> args)
        {
            if (args.DataItem.IsDeleted)
                args.Style = "text-decoration: line-through";
        }

        private void OnEditDialogClose(bool submit)
        {
            if (!submit)
                return;

            GridReloadData();
        }

        private void CreateNew()
        {
            _editId = 0;

            ShowPersonForm = true;
        }

        private void EditSelected()
        {
            // Needs at least one selected row.
            _editId = FirstSelectedItem!.Id;
            ShowPersonForm = true;
        }

        private async Task ModalCancel()
        {
            // Cancel reports null rather than an empty list.
            await OnClose.InvokeAsync(null);

            ShowModal = false;
        }

        private async Task ModalOk()
        {
            var ret = new List<PersonListDto>();
            // Copies the selection into a new list for the caller and needs a selection.
            ret.AddRange(SelectedItems!);

            await OnClose.InvokeAsync(ret);

            ShowModal = false;
        }

        public void Show()
        {
            ShowModal = true;
            ShowPersonForm = false;
            // Marshals the re-render onto the renderer's context so callers outside it can use
            // Show, and the call is not awaited.
            InvokeAsync(StateHasChanged);
        }

        private async Task HandleFormSubmit()
        {
            // Saving comes before the reload so the grid shows the saved change.
            await _personForm!.Submit();

            ShowPersonForm = false;
            GridReloadData();
        }

        protected override void OnInitialized()
        {
            // This context lives for the component's lifetime and is disposed in Dispose.
            _dbContext = ContextFactory.CreateDbContext();

            CreateDataSource();

            _filter.PropertyChanged += FilterOnPropertyChanged;
        }

        void GridReloadData()
        {
            // The filter is applied when the query is built, so a fresh data source is needed to
            // pick up new filter values.
            CreateDataSource();
            _grid?.Reload();
        }

        void CreateDataSource()
        {
            // Calls made before OnInitialized have no context, so they do nothing.
            if (_dbContext == null) return;

            IQueryable<Person> persons = _dbContext.Persons
                .AsNoTracking()
                .Include(p => p.Country)
                .Include(p => p.Company)
                    ; 

            persons = PersonRepository.ApplyFilter(persons, _filter);

            // ProjectToType maps Person to PersonListDto inside the IQueryable rather than in
            // memory.
            GridDataSource = new GridDevExtremeDataSource<PersonListDto>(persons.ProjectToType<PersonListDto>());
        }

        public void Dispose()
        {
            // The handler is detached before the context is disposed.
            _filter.PropertyChanged -= FilterOnPropertyChanged;

            _dbContext?.Dispose();
        }
    }
}
