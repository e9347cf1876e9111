/*
 * Code-behind for the Microsoft 365 settings page. It loads the stored settings once, saves them
 * back through the settings service, and runs two asynchronous checks, a test mail and a
 * connection test. Both checks set a busy flag, clear and fill the error message, and re-render
 * around the awaited call.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Identity.Client;
using SyveTor.Services;
using SyveTor.Services.MailSender;
using SyveTor.Services.Settings;
using SyveTor.Shared.Entities;

namespace SyveTor.Components.Pages;

public partial class M365Settings
{
	private string _errorMessage;
	private string _successMessage;

	[Inject]
	private ToastService Toast { get; set; }
	[Inject]
	private LicenseService LicenseService { get; set; }
	[Inject]
	private SettingsService SettingsService { get; set; }

	private bool IsBusy { get; set; }
	private string TestEMailAddress { get; set; }

	/// <summary>
	/// Loaded in OnInitialized, which must run before Save or TestConnection can use it.
	/// </summary>
	private Settings<SyveTor.Shared.Entities.M365Settings> _settings;

	protected override void OnInitialized()
	{
		_settings = SettingsService.GetSettings<SyveTor.Shared.Entities.M365Settings>();
	}

	private void Save()
	{
		try
		{
			SettingsService.UpdateSettings(_settings);

			Toast.ShowSuccess("Einstellungen gespeichert!");
		}
		catch (Exception ex)
		{
			Toast.ShowError(ex.Message);
		}
	}

	[Inject]
	private MailSenderService MailSender { get; set; }

	private async Task SendTestMail()
	{
		IsBusy = true;
		_errorMessage = "";
		// Re-render before awaiting so the busy state and cleared error show during the send.
		StateHasChanged();

		try
		{
			await MailSender.SendTestEmailAsync(TestEMailAddress);
			Toast.ShowSuccess("Test E-Mail wurde gesendet.");
		}
		catch (Exception ex)
		{
			_errorMessage = ex.Message;
		}

		IsBusy = false;
		StateHasChanged();
	}

	private async Task TestConnection()
	{
		IsBusy = true;
		_errorMessage = "";
		StateHasChanged();

		// Uses the in-memory settings rather than reloading them, so unsaved edits are tested.
		var service = new M365GraphService(_settings.Value);

		try
		{
			await service.AnyIcsMailsAsync();

			Toast.ShowSuccess("M365 Verbindung erfolgreich getestet.");
		}
		catch (Exception ex)
		{
			// For MSAL service failures, the service's response body is shown instead of the outer
			// message.
			if (ex.InnerException is MsalServiceException msalException)
			{
				_errorMessage = msalException.ResponseBody;
			}
			else
			{
				_errorMessage = ex.Message;
			}
		}

		IsBusy = false;
		StateHasChanged();
	}
}
