using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SyveTor.Data;
using SyveTor.Shared.Entities;
using Entities = SyveTor.Shared.Entities;

namespace SyveTor.Services.Settings;

/// <summary>
/// Provides methods to read or write the application settings.
/// </summary>
public class SettingsService
{
    /// <summary>
    /// Occurs when the settings was changed.
    /// </summary>
    public static event SettingsChangedEventHandler SettingsChanged;

    public delegate void SettingsChangedEventHandler(object sender, SettingsChangedEventArgs e);

    private readonly IDbContextFactory<ApplicationDbContext> _dbContextFactory;
    private readonly ILogger<SettingsService> _logger;
    /// <summary>
    /// Static, so every SettingsService instance shares one cache per scope; the plain Dictionary
    /// has no locking of its own.
    /// </summary>
    private static readonly Dictionary<SettingsScope, object> SettingsCache = new();
    /// <summary>
    /// Filled only through RegisterModelForScope; every read or update of an unregistered type
    /// throws InvalidOperationException.
    /// </summary>
    private static readonly Dictionary<Type, SettingsTypeInfo> SettingsTypeCache = new();

    private class SettingsTypeInfo
    {
        public SettingsTypeInfo(Type type, SettingsScope scope)
        {
            Scope = scope;
            // Only public instance properties are read, written or stored; static and non-public
            // members are ignored.
            PropertyInfos = type.GetProperties(System.Reflection.BindingFlags.Instance |
                                               BindingFlags.Public);
        }

        public SettingsScope Scope { get; }
        public PropertyInfo[] PropertyInfos { get; }
    }


    public SettingsService(ILogger<SettingsService> logger, IDbContextFactory<ApplicationDbContext> dbContextFactory)
    {
        _logger = logger;
        _dbContextFactory = dbContextFactory;
    }

    private void InvokeSettingsChanged<T>(Entities.Settings<T> settings)
        where T : class, new()
    {
        _logger.LogDebug("Invoking SettingsChangedEvent for Scope '{scope}'", settings.Scope);
        // Raised only from UpdateSettingsCache, so handlers run synchronously on the updating
        // thread after the database save.
        SettingsChanged?.Invoke(this, new SettingsChangedEventArgs(settings));
    }

    /// <summary>
    /// Gets a settings model.
    /// </summary>
    /// <typeparam name="T">The model type.</typeparam>
    /// <returns>The settings model.</returns>
    /// <exception cref="InvalidOperationException">Exception is thrown if the model was not registered as a settings model.</exception>
    public Entities.Settings<T> GetSettings<T>() where T : class, new()
    {
        // Throws before any database access if T was never registered.
        var typeInfo = GetModelTypeInfo<T>();


        // A cache hit returns a copy, so callers can change their model without touching the
        // cached one.
        var value = GetSettingsFromCache<T>(typeInfo);
        if (value != null)
        {
            return value;
        }

        // A new context per call is disposed at the end of the method.
        using var context = _dbContextFactory.CreateDbContext();

        // transform config records into dictionary
        var values = context.Config
            .Where(p => p.SettingsScope == typeInfo.Scope)
            .ToDictionary(p => p.Key, p => p.Value);

        _logger.LogInformation("Settings values loaded from Database for Scope '{scope}'.", typeInfo.Scope);

        // create new model
        return CacheNewSettings<T>(values, typeInfo);
    }

    /// <summary>
    /// Gets a settings model.
    /// </summary>
    /// <typeparam name="T">The model type.</typeparam>
    /// <param name="cancellationToken">A token that can be used to cancel the task.</param>
    /// <returns>The settings model.</returns>
    /// <exception cref="InvalidOperationException">Exception is thrown if the model was not registered as a settings model.</exception>
    public async ValueTask<Entities.Settings<T>> GetSettingsAsync<T>(CancellationToken cancellationToken = default)
        where T : class, new()
    {
        var typeInfo = GetModelTypeInfo<T>();

        var value = GetSettingsFromCache<T>(typeInfo);
        if (value != null)
        {
            return value;
        }

        // The context is created first and disposed through the discard below, so disposal also
        // covers the query that follows.
        var context = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        await using var _ = context;

        // transform config records into dictionary
        var values = await context.Config
            .Where(p => p.SettingsScope == typeInfo.Scope)
            .ToDictionaryAsync(p => p.Key, p => p.Value, cancellationToken: cancellationToken);

        _logger.LogInformation("Settings values loaded from Database for Scope '{scope}'.", typeInfo.Scope);

        // create new model
        return CacheNewSettings<T>(values, typeInfo);
    }

    private static SettingsTypeInfo GetModelTypeInfo<T>() where T : class, new()
    {
        if (!SettingsTypeCache.TryGetValue(typeof(T), out var typeInfo))
        {
            throw new InvalidOperationException(
                $"The model of type '{typeof(T).Name}' was not registered as a setting.");
        }

        return typeInfo;
    }

    private static Entities.Settings<T> GetSettingsFromCache<T>(SettingsTypeInfo typeInfo)
        where T : class, new()
    {
        // model already cached => return cached entry
        object value;
        lock (SettingsCache)
        {
            SettingsCache.TryGetValue(typeInfo.Scope, out value);
        }

        if (value != null)
        {
            // The cast assumes the scope's cache entry was built for the same T; two types
            // registered for one scope would make this throw InvalidCastException.
            var model = (Entities.Settings<T>)value;

            var result = new T();

            foreach (var property in typeInfo.PropertyInfos)
            {
                // Property-by-property shallow copy: reference-typed property values such as lists
                // are shared with the cached model.
                property.SetValue(result, property.GetValue(model.Value));
            }

            return new Entities.Settings<T>(result, typeInfo.Scope);
        }

        return null;
    }

    /// <summary>
    /// Overwrites any entry already cached for the scope with the freshly loaded model.
    /// </summary>
    private static Entities.Settings<T> CacheNewSettings<T>(Dictionary<string, string> values, SettingsTypeInfo typeInfo)
        where T : class, new()
    {
        var model = CreateSettingsModel<T>(values, typeInfo);

        // cache model
        lock (SettingsCache)
        {
            SettingsCache[typeInfo.Scope] = model;
        }

        return CreateSettingsModel<T>(values, typeInfo);
    }

    private static Entities.Settings<T> CreateSettingsModel<T>(Dictionary<string, string> values,
        SettingsTypeInfo typeInfo)
        where T : class, new()
    {
        // create new model (with default values)
        var model = new T();

        // overwrite loaded values
        foreach (var property in typeInfo.PropertyInfos)
        {
            // ignore value if not set
            if (values.TryGetValue(property.Name, out var value))
            {
                // Strings are assigned as stored, including null, without conversion.
                if (property.PropertyType == typeof(string))
                {
                    property.SetValue(model, value);
                }
                else if (value != null)
                {
                    // For example, the stored text "42" becomes the int 42 through its
                    // TypeConverter; text the converter cannot parse throws from
                    // ConvertFromString.
                    var valueObj = Convert(value, property.PropertyType);

                    if (valueObj != null)
                    {
                        property.SetValue(model, valueObj);
                    }
                    else
                    {
                        // Thrown when the property type has no converter from string, so one
                        // unsupported property fails the whole load.
                        throw new NotSupportedException($"{property.PropertyType} is not supported");
                    }
                }
                else
                {
                    // A null stored value for a non-string property sets null, which throws for
                    // non-nullable value types.
                    property.SetValue(model, null);
                }
            }
        }

        return new Entities.Settings<T>(model, typeInfo.Scope);
    }

    private static object Convert(string input, Type targetType)
    {
        // Returns null when the converter cannot read strings; the caller treats null as an
        // unsupported type.
        var converter = TypeDescriptor.GetConverter(targetType);
        if (!converter.CanConvertFrom(typeof(string)))
        {
            return null;
        }

        return converter.ConvertFromString(input);
    }


    /// <summary>
    /// Updates a settings model.
    /// </summary>
    /// <typeparam name="T">The model type.</typeparam>
    /// <param name="settings">The settings to update.</param>
    /// <exception cref="InvalidOperationException">Exception is thrown if the model was not registered as a settings model.</exception>
    public void UpdateSettings<T>(Entities.Settings<T> settings) where T : class, new()
    {
        if (!SettingsTypeCache.TryGetValue(typeof(T), out var typeInfo))
        {
            throw new InvalidOperationException(
                $"The model of type '{typeof(T).Name}' was not registered as a setting.");
        }

        // write values to DB
        using var context = _dbContextFactory.CreateDbContext();

        // get all values with the current scope
        var values = context.Config
            .Where(p => p.SettingsScope == settings.Scope)
            .ToList();

        // update values
        MapSettings<T>(settings, typeInfo, values, context);

        // save to DB
        var changedCount = context.SaveChanges();
        _logger.LogInformation("Settings for Scope '{scope}' updated. {i} value(s) changed.",
            settings.Scope, changedCount);
        // SaveChanges counts only rows EF actually changed, so an update that writes identical
        // values skips the cache refresh and the event.
        if (changedCount < 1)
        {
            return;
        }

        // update setting in cache
        UpdateSettingsCache(settings, values, typeInfo);
    }

    /// <summary>
    /// Updates a settings model.
    /// </summary>
    /// <typeparam name="T">The model type.</typeparam>
    /// <param name="settings">The settings to update.</param>
    /// <param name="cancellationToken">A token that can be used to cancel the task.</param>
    /// <exception cref="InvalidOperationException">Exception is thrown if the model was not registered as a settings model.</exception>
    public async Task UpdateSettingsAsync<T>(Entities.Settings<T> settings, CancellationToken cancellationToken = default) where T : class, new()
    {
        if (!SettingsTypeCache.TryGetValue(typeof(T), out var typeInfo))
        {
            throw new InvalidOperationException(
                $"The model of type '{typeof(T).Name}' was not registered as a setting.");
        }

        // write values to DB
        var context = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        await using var _ = context;

        // get all values with the current scope
        var values = await context.Config
            .Where(p => p.SettingsScope == settings.Scope)
            .ToListAsync(cancellationToken);

        // update values
        MapSettings<T>(settings, typeInfo, values, context);

        // save to DB
        var changedCount = await context.SaveChangesAsync(cancellationToken);
        _logger.LogInformation("Settings for Scope '{scope}' updated. {i} value(s) changed.",
            settings.Scope, changedCount);
        if (changedCount < 1)
        {
            return;
        }

        // update setting in cache
        UpdateSettingsCache(settings, values, typeInfo);
    }

    /// <summary>
    /// Every registered property gets a row, created on first save; rows whose key matches no
    /// property are left untouched.
    /// </summary>
    private static void MapSettings<T>(Entities.Settings<T> settings, SettingsTypeInfo typeInfo,
        List<Config> values, ApplicationDbContext context) where T : class, new()
    {
        foreach (var prop in typeInfo.PropertyInfos)
        {
            // select config item from values
            var value = values.FirstOrDefault(p => p.Key == prop.Name);

            // create new config item if not exists yet
            if (value == null)
            {
                value = new Config
                {
                    Key = prop.Name,
                    SettingsScope = settings.Scope
                };

                context.Config.Add(value);
                // Added to the list as well so UpdateSettingsCache sees the new row.
                values.Add(value);
            }

            // Stored through ToString with the current culture, so reading it back via
            // ConvertFromString must parse the same format; null stays null.
            // update config item
            value.Value = prop.GetValue(settings.Value)?.ToString();
        }
    }

    private void UpdateSettingsCache<T>(Entities.Settings<T> settings, List<Config> values, SettingsTypeInfo typeInfo)
        where T : class, new()
    {
        // create new setting model from DB values
        var model = CreateSettingsModel<T>(values.ToDictionary(p => p.Key, p => p.Value), typeInfo);

        lock (SettingsCache)
        {
            SettingsCache[settings.Scope] = model;
        }

        InvokeSettingsChanged(model);
    }

    /// <summary>
    /// Invalidates all cached settings.
    /// </summary>
    public static void InvalidateCache()
    {
        // Only the values are dropped; registrations in SettingsTypeCache remain, and the next
        // read reloads from the database.
        lock (SettingsCache)
        {
            SettingsCache.Clear();
        }
    }

    internal static void RegisterModelForScope(Type modelType, SettingsScope scope)
    {

        // Duplicate detection is per model type; the message names the scope, but a second type
        // for an already used scope is not rejected here.
        if (!SettingsTypeCache.TryAdd(modelType, new SettingsTypeInfo(modelType, scope)))
        {
            throw new InvalidOperationException(
                $"A model type for the scope '{scope}' has already been registered as a setting.");
        }
    }
}
