/*
 * Report selection page that loads the report list from ReportService on init and selects the
 * first entry. The markup binds report parameters through accessors that look them up by name in
 * CurrentReport.Params. ExecuteReport builds the chosen report on a background thread, opens the
 * returned URL in a new tab and shows failures as toasts. Meanwhile _busy blocks a second run and
 * swaps the button icon for a spinner.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using SyveTor.Services;
using SyveTor.Shared.TransferObjects;
using SyveTor.Components.Shared;


namespace SyveTor.Components.Pages;

[Authorize(Policy = "CanViewReports")]
[Route("/reports")]
public partial class ReportsPage : ComponentBase
{
    private const string LOCATION_PARAM_NAME = "StandortId";
    
    private bool _busy;
    
    IList<ReportDto> Items { get; set; } = null!;

    protected override void OnInitialized()
    {
        Items = this.ReportService.GetReports();
        // With no reports this is null; the markup then shows no description and no parameters.
        CurrentReport = Items.FirstOrDefault()!;
        
        base.OnInitialized();
    }
    
    [Inject]
    private ReportService ReportService { get; set; } = null!;

    [Inject]
    private IJSRuntime Js { get; set; } = null!;

    [Inject]
    private ToastService ToastService { get; set; } = null!;
    
    private ReportDto CurrentReport { get; set; } = null!;

    private int? LocationId
    {
        // Returns 0 rather than null when the parameter holds no value, so an unset location reads
        // as 0.
        get => CurrentValue(0, LOCATION_PARAM_NAME);
        set => OnValueChanged(value, LOCATION_PARAM_NAME);
    }

    private T CurrentValue<T>(T defaultValue, string paramName)
    {
        // First throws if the current report has no parameter with this name, so every report
        // reached here must define it.
        ReportParam par = CurrentReport.Params.First(a => a.Name == paramName);
        return par.Value != null ? (T)par.Value : defaultValue;
    }

    private string ButtonCssClass => _busy ? LOADING_BUTTON_CSS_CLASS : DEFAULT_BUTTON_CSS_CLASS;

    private void OnValueChanged<T>(T value, string paramName)
    {
        ReportParam par = CurrentReport.Params.First(a => a.Name == paramName);
        par.Value = value!;
    }

    private const string DEFAULT_BUTTON_CSS_CLASS = "fas fa-file-pdf me-2";
    private const string LOADING_BUTTON_CSS_CLASS = "fas fa-circle-notch fa-spin me-2";

    private async Task ExecuteReport()
    {
        if (_busy)
        {
            return;
        }
        
        _busy = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            string url = "";
            // Task.Run keeps the blocking SaveReport call off the renderer's thread, so the
            // spinner state set above can render while the report is built.
            await Task.Run(() => { return url = ReportService.SaveReport(CurrentReport.FileName, CurrentReport.Params, ReportType.Common);});
            // A null or empty URL ends the run quietly, with no toast and no new tab.
            if (!String.IsNullOrEmpty(url))
            {
                ToastService.ShowSuccess($"Report '{CurrentReport.Name}' wurde erfolgreich erstellt.");
                await Js.InvokeVoidAsync("open", url, "_blank");
            }
        }
        catch (Exception e)
        {
            ToastService.ShowError(e.Message);
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }
}
