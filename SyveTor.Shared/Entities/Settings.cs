/*
 * Pairs a settings model instance with the scope it belongs to. Both can only be changed from
 * inside the class.
 */
#nullable enable

using JetBrains.Annotations;

namespace SyveTor.Shared.Entities;

public class Settings<TModel>(TModel value, SettingsScope scope) where TModel : class, new()
{
    [PublicAPI]
    public TModel Value { get; private set; } = value;

    public SettingsScope Scope { get; private set; } = scope;
}
