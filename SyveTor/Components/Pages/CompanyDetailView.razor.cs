/*
 * Displays one company's details, received as an optional CompanyDetailsDto parameter that may be
 * null.
 */
using Microsoft.AspNetCore.Components;
using SyveTor.Shared;
using SyveTor.Shared.TransferObjects;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace SyveTor.Components.Pages;

public partial class CompanyDetailView
{
    [Parameter]
    public CompanyDetailsDto? Value { get; set; }
}
