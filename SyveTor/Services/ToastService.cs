using Microsoft.AspNetCore.Components;
using SyveTor.Shared.Results;

namespace SyveTor.Services;

public class ToastService
{
    /// <summary>
    /// Nothing happens when there are no subscribers.
    /// </summary>
    public event Action<ToastLevel, RenderFragment, string?, Action>? OnShow;
    public event Action<Guid>? OnHide;

    /// <summary>
    /// Method for showing a toast message see <see cref="ToastLevel"/>.
    /// </summary>
    /// <param name="message">The message show</param>
    /// <param name="heading">The title for the message</param>
    /// <param name="onClick">Define what happens when the toast is clicked</param>
    public void Show(ToastLevel level, string message, string? heading = null, Action? onClick = null)
    {
        // Wraps the text into a fragment at sequence 0.
        OnShow?.Invoke(level, builder => builder.AddContent(0, message), heading, onClick);
    }

    /// <summary>
    /// Method for showing a toast message see <see cref="ToastLevel"/>.
    /// </summary>
    /// <param name="message"><see cref="RenderFragment"/> containing message to show</param>
    /// <param name="heading">The title for the message</param>
    /// <param name="onClick">Define what happens when the toast is clicked</param>
    public void Show(ToastLevel level, RenderFragment message, string? heading = null, Action? onClick = null)
    {
        OnShow?.Invoke(level, message, heading, onClick);
    }

    /// <summary>
    /// Shows a <see cref="ToastLevel.Info"/> message.
    /// </summary>
    /// <param name="message">The message to show.</param>
    public void ShowInfo(string message)
    {
        Show(ToastLevel.Info, message);
    }

    /// <summary>
    /// Shows a <see cref="ToastLevel.Success"/> message.
    /// </summary>
    /// <param name="message">The message to show.</param>
    public void ShowSuccess(string message)
    {
        Show(ToastLevel.Success, message);
    }

    /// <summary>
    /// Shows a <see cref="ToastLevel.Warning"/> message.
    /// </summary>
    /// <param name="message">The message to show.</param>
    public void ShowWarning(string message)
    {
        Show(ToastLevel.Warning, message);
    }

    /// <summary>
    /// Shows a <see cref="ToastLevel.Error"/> message.
    /// </summary>
    /// <param name="message">The message to show.</param>
    public void ShowError(string message)
    {
        Show(ToastLevel.Error, message);
    }

    /// <summary>
    /// Shows a toast in dependency of the status of the given results
    /// </summary>
    /// <param name="result"><see cref="Result"/> with status info</param>
    public void ShowResult(Result result)
    {
        // Ok maps to Info, not Success. Every status other than Ok and Warning, including unknown
        // ones, is shown as an error.
        switch (result.Status)
        {
            case ResultStatus.Success:
                ShowInfo(result.Message);
                break;
            case ResultStatus.Warning:
                ShowWarning(result.Message);
                break;
            default:
                ShowError(result.Message);
                break;
        }
    }

    /// <summary>
    /// Hides the toast with the specific id.
    /// </summary>
    /// <param name="id">Id of the toast message to hide.</param>
    public void Hide(Guid id)
    {
        OnHide?.Invoke(id);
    }

    /// <summary>
    /// Clears all visible toast messages.
    /// </summary>
    public void ClearAll()
    {
        OnShow?.Invoke(ToastLevel.Error, null!, null, null);
    }
}

public class ToastInfo
{
    public Guid Id { get; } = Guid.NewGuid();
    /// <summary>
    /// Local time, set when the ToastInfo is created.
    /// </summary>
    public DateTime Time { get; } = DateTime.Now;
    public RenderFragment Content { get; }
    public ToastInfo(RenderFragment content)
    {
        Content = content;
    }
    public ToastLevel Level { get; set; }
    public bool ShowProgressBar { get; set; }
    public int? Timeout { get; set; }
    public Action OnClick { get; set; }
}
