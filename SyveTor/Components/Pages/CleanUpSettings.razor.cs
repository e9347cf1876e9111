using Microsoft.AspNetCore.Components;
using SyveTor.Services;
using SyveTor.Shared.Entities;

namespace SyveTor.Components.Pages;

/// <summary>
/// Systemeinstellungen für die Bereinigung
/// </summary>
public partial class CleanUpSettings
{
  /// <summary>
  /// Parameter für die Einstellungen
  /// </summary>
  [CascadingParameter]
  protected SystemSettings SystemSettings { get; set; } = default!;

  /// <summary>
  /// Hilfsservice, um Toast anzuzeigen
  /// </summary>
  [Inject]
  private ToastService Toast { get; set; } = default!;

  /// <summary>
  /// Startzeit des Housekeepings
  /// </summary>
  private TimeSpan StartTime
  {
    // Reads and writes go straight through to the cascaded SystemSettings, so a time picked in the
    // editor changes the shared settings object itself.
    get => SystemSettings.StartTime;
    set => SystemSettings.StartTime = value;
  }

  /// <summary>
  /// Reinigungsvorgang im temporären Verzeichnis manuell starten
  /// </summary>
  private void CleanUpClicked()
  {
    var result = CleanUpHostedService.ClearUpTmpFolder();
    // The result is tested as a bool; on failure its Message goes to an error toast and the return
    // skips the info toast.
    if (!result)
    {
      Toast.ShowError(result.Message);
      return;
    }
    Toast.ShowInfo(result.Message);
  }
 }
