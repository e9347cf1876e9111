/*
 * Blazor form that loads a person's edit data for Id and CompanyId, lets the user edit it and its
 * photo, and saves it through PersonService. The user name and free fields are read once at init.
 * Each parameter update reloads the data into a new EditContext, whose field changes re-render the
 * form.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using SyveTor.Components.Shared;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.States;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Components;

public partial class PersonForm : ComponentBase
{
	[Parameter]
	public int Id { get; set; }
	[Parameter]
	public int CompanyId { get; set; }
	[Parameter]
	public bool ShowButtons { get; set; } = true;
	[Parameter]
	public bool Enabled { get; set; } = true;

	[Parameter]
	public EventCallback<int> OnAfterSave { get; set; }

	[Inject]
	private ToastService Toaster { get; set; }
	[Inject]
	private FieldDefinitionStateProvider FieldDef { get; set; }
	[Inject]
	private AuthenticationStateProvider AuthState { get; set; }
	[Inject]
	private LicenseService LicenseState { get; set; }
	[Inject]
	private PersonService Service { get; set; }

	private PersonEditDto? _value;
	private EditContext? _ctx;

	private IList<EditFieldDto> _freeFields = new List<EditFieldDto>();
	private string _userName = "";

	protected override async Task OnInitializedAsync()
	{
		var authState = await AuthState.GetAuthenticationStateAsync();
		// Empty when the user has no identity; this name is sent with the save.
		_userName = authState.User.Identity?.Name ?? "";
		_freeFields = FieldDef.GetFreeFields(FieldTarget.Person).ToList();
	}

	protected override async Task OnParametersSetAsync()
	{
		// Runs on every parameter update, replacing any unsaved edits with freshly loaded data.
		await LoadValue(Id);
	}

	private void EditContextOnFieldChanged(object? sender, FieldChangedEventArgs e)
	{
		InvokeAsync(StateHasChanged);
	}

	private async Task LoadValue(int id)
	{
		try
		{
			_value = await Service.LoadEditDto(Id, CompanyId);
			_ctx = new EditContext(_value);
			// Each new context gets the handler, so every field edit re-renders the form.
			_ctx.OnFieldChanged += EditContextOnFieldChanged;
		}
		catch (Exception ex)
		{
			Toaster.ShowError(ex.Message);
		}

		await InvokeAsync(StateHasChanged);
	}

	private TakePhotoDialog _takePhotoDialog;
	private void ShowTakePhoto()
	{
		_takePhotoDialog.Show();
	}

	private void AssignPhoto(string data)
	{
		_value!.PersonPhoto.PhotoBase64 = data;
		// Marks the photo field as modified and, through the field-changed handler, re-renders the
		// form.
		_ctx!.NotifyFieldChanged(new FieldIdentifier(_value, nameof(PersonEditDto.PersonPhoto)));
	}
	
	private void DeletePhoto()
	{
		_value!.PersonPhoto.PhotoBase64 = string.Empty;
		_ctx!.NotifyFieldChanged(new FieldIdentifier(_value, nameof(PersonEditDto.PersonPhoto)));
	}

	public async Task<int> Submit()
	{
		// Returns 0 both when nothing was loaded and when saving fails.
		if (_value == null)
			return 0;

		try
		{
			var id = await Service.SaveEditDto(Id, _value, _userName);

			_ctx.MarkAsUnmodified();
			Toaster.ShowInfo("Person erfolgreich gespeichert.");
			await OnAfterSave.InvokeAsync(id);
			return id;
		}
		catch (Exception ex)
		{
			// Errors from the save or from an OnAfterSave handler end here and yield 0.
			Toaster.ShowError(ex.Message);
		}

		return 0;
	}
}
