/*
 * Backs the access-denied page, binding the ReturnUrl query string value to a parameter.
 */
using Microsoft.AspNetCore.Components;

namespace SyveTor.Components.Pages;

[Route("/Account/AccessDenied")]
public partial class AccessDeniedPage
{
    [Parameter]
    [SupplyParameterFromQuery(Name = "ReturnUrl")]
    public string ReturnUrl { get; set; }
}
