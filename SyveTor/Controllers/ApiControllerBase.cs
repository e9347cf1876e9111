/*
 * Gives derived API controllers two shared ways to turn failures into HTTP responses. Exceptions
 * become an ApiResponse with Success false, and FluentValidation results become a validation
 * problem response.
 */
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using Microsoft.AspNetCore.Mvc;
using FluentValidation.Results;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace SyveTor.Controllers;

public class ApiControllerBase : ControllerBase
{
    /// <summary>
    /// Recurses to the innermost exception first, so an EntityNotFoundException wrapped inside
    /// another exception still yields 404. Every other exception type yields 400, with its type
    /// name in Message.
    /// </summary>
    protected ActionResult ExceptionResult(Exception ex)
    {
        if (ex.InnerException is not null)
            return ExceptionResult(ex.InnerException);

        ApiResponse response = new()
        {
            Success = false,
        };

        if (ex is EntityNotFoundException entityNotFoundException)
        {
            response.Message = $"The entity of type '{entityNotFoundException.EntityName}' could not be found, see ErrorMessages for further details.";
            response.ErrorMessages.Add(entityNotFoundException.Message);

            return NotFound(response);
        }
        else
        {
            response.Message = "An exception was thrown, see ErrorMessages for further details. ExceptionType = '" + ex.GetType().Name + "'";
            response.ErrorMessages.Add(ex.Message);

            return BadRequest(response);
        }
    }

    protected ActionResult ValidationResult(ValidationResult result)
    {
        var modelState = new ModelStateDictionary();
        // Errors for the same property collect under one key.
        result.Errors.ForEach(p => modelState.AddModelError(p.PropertyName, p.ErrorMessage));
        return ValidationProblem(modelState);
    }
}
