/*
 * Shows who is currently present in a DevExpress grid, lets the user check a selected person out,
 * and builds a presence report that opens in a new browser tab. On initialization it reads the
 * signed-in user, keeps the ids of the locations the location service returns for that user,
 * subscribes to filter changes and to the presence service's shared state, loads the present
 * count, and builds the grid data source. Both subscriptions rebuild the data source from the
 * service's state, and Dispose removes them again. Check-out goes through a dialog whose close
 * callback creates the outgoing bookings.
 */
using System.ComponentModel;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using SyveTor.Components.Shared;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components.Pages;

[Authorize(Policy = "CanViewPresence")]
[Route("/presence")]
public partial class PresencePage : ComponentBase, IDisposable
{
    #region properties
    /// <summary>
    /// "d" is the short date pattern; admins get "g", the short date plus short time.
    /// </summary>
    private string _dateDisplayFormat = "d";
    private object? SelectedItem { get; set; }
    private RequestDialog? _checkOutRequest;
    private DxGrid? _grid;
    private readonly PresenceFilter _filter = new();
    private int _presenceCount;
    public bool GenerateReportBtnEnabled { get; set; } = true;

    [Inject] private PresenceService Service { get; set; } = null!;
    [Inject] private LocationService LocationService { get; set; } = null!;
    [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = null!;
    [Inject] private ToastService ToastService { get; set; } = null!;
    [Inject] private BookingService BookingService { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;

    #endregion

    #region lifecycle methods

    private AuthenticationState _authenticationState = null!;
    private IEnumerable<int> _locations = null!;

    protected override async Task OnInitializedAsync()
    {
        _authenticationState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        var isAdmin = _authenticationState.User.IsInRole("Admin");

        var selectList = await LocationService.LoadSelectAsync(_authenticationState.User);

        // Only the ids are kept and passed with the filter each time the data source is rebuilt.
        _locations = selectList.Select(static a => a.Id);

        if (isAdmin)
        {
            _dateDisplayFormat = "g";
            // Component references are assigned only after rendering, so the null-conditional call
            // matters while _grid is still unset.
            _grid?.Reload();
        }

        _filter.PropertyChanged += OnFilterChanged;

        Service.State.OnChange += OnEntryStateChanged;

        await LoadPresenceCountAsync();

        CreateDataSource();
    }

    private void OnFilterChanged(object? sender, PropertyChangedEventArgs e)
    {
        GridReloadData();
        // InvokeAsync marshals the re-render onto the renderer's context, since PropertyChanged
        // can be raised from outside it.
        InvokeAsync(StateHasChanged);
    }

    #endregion

    #region methods

    private async Task LoadPresenceCountAsync()
    {
        _presenceCount = await Service.CountPresent();
    }

    private void ShowCheckOutRequest()
    {
        _checkOutRequest!.Show();
    }

    private async Task OnCloseCheckOutRequest(bool submit)
    {
        if (!submit) return;
        if (SelectedItem is not PresenceDto item) return;

        try
        {
            // A person with events gets one outgoing attendee booking per event key; the first
            // failure throws, ends the loop and skips the success toast.
            if (item.Events.Any())
            {
                foreach (var entry in item.Events)
                {
                    var attendeeResultSet = await BookingService.CreateAttendeeBookingAsync(entry.Key, 0, Direction.Out);

                    if (!attendeeResultSet.IsSuccess)
                    {
                        throw new ServiceException(attendeeResultSet.Messages);
                    }
                }
            }
            else
            {
                // Without events, PersonId is expected to be set; the null-forgiving Value throws
                // otherwise and lands in the general catch.
                var personResultSet = await BookingService.CreatePersonBookingAsync(item.PersonId!.Value, 0, Direction.Out);

                if (!personResultSet.IsSuccess)
                {
                    throw new ServiceException(personResultSet.Messages);
                }
            }

            ToastService.ShowSuccess($"Check-Out für {item.FirstName} {item.LastName} erfolgt.");
            // Selection is cleared before reloading so the dialog does not act on a stale row.
            _grid!.ClearSelection();
            GridReloadData();

            await InvokeAsync(StateHasChanged);
        }
        catch (TaskCanceledException)
        {
            // ignore
        }
        catch (Exception e)
        {
            ToastService.ShowError(e.Message);
        }
    }

    private GridDevExtremeDataSource<PresenceDto>? GridDataSource { get; set; }

    private void CreateDataSource()
    {
        // The filtered entries are wrapped as a queryable so the DevExtreme source can page and
        // sort them in memory.
        var collection = Service.GetEntriesFromState(_filter, _locations).AsQueryable();

        GridDataSource = new GridDevExtremeDataSource<PresenceDto>(collection);
    }

    private void GridReloadData()
    {
        CreateDataSource();
        // _grid must already be rendered here, because it is dereferenced without a check.
        _grid!.Reload();
    }

    private async Task GenerateReportAsync()
    {
        try
        {
            GenerateReportBtnEnabled = false;

            // A missing location filter is sent as 0.
            var result = await Service.GenerateReport("default_presence_list", false, _filter.LocationId ?? 0);

            if (!string.IsNullOrEmpty(result))
            {
                ToastService.ShowSuccess("Report wurde erstellt");
                // Calls the browser's window.open with the returned report address in a new tab.
                await Js.InvokeVoidAsync("open", result, "_blank");
            }
        }
        catch (ServiceException e)
        {
            ToastService.ShowError(e.Message);
        }
        finally
        {
            // Runs even when generation fails; only ServiceException is turned into a toast, other
            // exceptions propagate.
            GenerateReportBtnEnabled = true;
        }
    }

    /// <summary>
    /// An event handler, hence async void; every exception is caught because one escaping here
    /// could not be awaited by anyone.
    /// </summary>
    private async void OnEntryStateChanged()
    {
        try
        {
            CreateDataSource();
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception e)
        {
            ToastService.ShowError(e.Message);
        }
    }

    public void Dispose()
    {
        Service.State.OnChange -= OnEntryStateChanged;
        _filter.PropertyChanged -= OnFilterChanged;
    }

    #endregion
}
