/*
 * Ranks toast severity from Info (0) up to Error (3).
 */
using DevExpress.Blazor;
using FluentValidation.Results;

namespace SyveTor.Services;

public enum ToastLevel
{
    Info = 0,
    Success = 1, 
    Warning = 2,
    Error = 3
}
