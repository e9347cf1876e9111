/*
 * Holds a registration model pre-filled with username "admin", plus an OnSubmit parameter through
 * which the parent receives a RegisterModel.
 */
using Blazored.FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using SyveTor.Models;

namespace SyveTor.Components;

///<inheritdoc />
public partial class RegisterForm
{
    RegisterModel _model = new()
    {
        Username = "admin"
    };

    [Parameter]
    public EventCallback<RegisterModel> OnSubmit { get; set; }
}
