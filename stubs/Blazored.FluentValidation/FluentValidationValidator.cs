// Stand-in for the FluentValidationValidator component of Blazored.FluentValidation (not served). Inside an
// EditForm it validates the form's model with the IValidator<TModel> registered in DI (none registered: no
// messages), on submit and per changed field, and puts the failures into the form's validation messages.
using System.Collections;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Blazored.FluentValidation;

public sealed class FluentValidationValidator : ComponentBase, IDisposable
{
    [CascadingParameter] private EditContext? CurrentEditContext { get; set; }
    [Inject] private IServiceProvider Services { get; set; } = default!;

    private EditContext? _editContext;
    private ValidationMessageStore? _messages;

    protected override void OnParametersSet()
    {
        if (CurrentEditContext == null)
            throw new InvalidOperationException($"{nameof(FluentValidationValidator)} must be placed inside an EditForm.");
        if (CurrentEditContext == _editContext) return;
        Dispose();
        _editContext = CurrentEditContext;
        _messages = new ValidationMessageStore(_editContext);
        _editContext.OnValidationRequested += OnValidationRequested;
        _editContext.OnFieldChanged += OnFieldChanged;
    }

    private void OnValidationRequested(object? sender, ValidationRequestedEventArgs e)
    {
        _messages!.Clear();
        foreach (var failure in Validate())
            _messages.Add(ToField(failure.PropertyName), failure.ErrorMessage);
        _editContext!.NotifyValidationStateChanged();
    }

    private void OnFieldChanged(object? sender, FieldChangedEventArgs e)
    {
        _messages!.Clear(e.FieldIdentifier);
        foreach (var failure in Validate())
            if (ToField(failure.PropertyName).Equals(e.FieldIdentifier))
                _messages.Add(e.FieldIdentifier, failure.ErrorMessage);
        _editContext!.NotifyValidationStateChanged();
    }

    private IList<ValidationFailure> Validate()
    {
        var modelType = _editContext!.Model.GetType();
        if (Services.GetService(typeof(IValidator<>).MakeGenericType(modelType)) is not IValidator validator) return [];
        IValidationContext NewContext() => (IValidationContext)Activator.CreateInstance(typeof(ValidationContext<>).MakeGenericType(modelType), _editContext.Model)!;
        try
        {
            return validator.Validate(NewContext()).Errors;
        }
        catch (AsyncValidatorInvokedSynchronouslyException)
        {
            // Validators with async rules run off the renderer's thread, so EditContext.Validate() still gets the result.
            return Task.Run(() => validator.ValidateAsync(NewContext())).GetAwaiter().GetResult().Errors;
        }
    }

    /// <summary>Maps a FluentValidation property path ("Holder.Name", "Items[0].Name") to the object and field it names.</summary>
    private FieldIdentifier ToField(string propertyPath)
    {
        var parts = propertyPath.Split('.');
        var owner = _editContext!.Model;
        foreach (var part in parts[..^1])
        {
            var bracket = part.IndexOf('[');
            var value = owner.GetType().GetProperty(bracket < 0 ? part : part[..bracket])?.GetValue(owner);
            if (bracket >= 0 && value is IList list && int.TryParse(part[(bracket + 1)..^1], out var index) && index < list.Count)
                value = list[index];
            if (value == null) return new FieldIdentifier(_editContext.Model, propertyPath);
            owner = value;
        }
        return new FieldIdentifier(owner, parts[^1]);
    }

    public void Dispose()
    {
        if (_editContext == null) return;
        _editContext.OnValidationRequested -= OnValidationRequested;
        _editContext.OnFieldChanged -= OnFieldChanged;
        _editContext = null;
    }
}
