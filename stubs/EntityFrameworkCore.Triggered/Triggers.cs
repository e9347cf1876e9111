// Stand-in for the EntityFrameworkCore.Triggered library (not served): after-save triggers run by a
// SaveChanges interceptor. Register on the options: builder.UseTriggers(o => o.AddTrigger<MyTrigger>()).
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace EntityFrameworkCore.Triggered;

public enum ChangeType { Added, Modified, Deleted }

public interface ITriggerContext<T> where T : class
{
    ChangeType ChangeType { get; }
    T Entity { get; }
    /// <summary>The entity with its values from before the save; null for an added entity.</summary>
    T? UnmodifiedEntity { get; }
}

/// <summary>
/// Only after-save triggers exist in this stub, whereas the library also has before-save and
/// after-save-failed trigger interfaces.
/// </summary>
public interface IAfterSaveTrigger<T> where T : class
{
    Task AfterSave(ITriggerContext<T> context, CancellationToken cancellationToken);
}

internal sealed record TriggerContext<T>(ChangeType ChangeType, T Entity, T? UnmodifiedEntity) : ITriggerContext<T> where T : class;

public sealed class TriggerOptions
{
    internal List<Type> TriggerTypes { get; } = [];

    public TriggerOptions AddTrigger<TTrigger>() where TTrigger : class
    {
        TriggerTypes.Add(typeof(TTrigger));
        return this;
    }
}

public static class TriggersDbContextOptionsBuilderExtensions
{
    public static DbContextOptionsBuilder UseTriggers(this DbContextOptionsBuilder builder, Action<TriggerOptions> configure)
    {
        var options = new TriggerOptions();
        configure(options);
        return builder.AddInterceptors(new AfterSaveTriggerInterceptor(options.TriggerTypes));
    }
}

/// <summary>
/// Notes the changed entries before the save and calls the matching triggers after it succeeded. A trigger is taken
/// from the context's application services when registered there, else created with its constructor.
/// </summary>
internal sealed class AfterSaveTriggerInterceptor(IReadOnlyList<Type> triggerTypes) : SaveChangesInterceptor
{
    private sealed record Change(ChangeType Type, object Entity, object? Unmodified);

    // (trigger type, entity type it handles)
    private readonly (Type Trigger, Type Entity)[] _triggers = triggerTypes
        .SelectMany(t => t.GetInterfaces()
            .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IAfterSaveTrigger<>))
            .Select(i => (t, i.GetGenericArguments()[0])))
        .ToArray();

    private readonly ConditionalWeakTable<DbContext, List<Change>> _pending = new();

    public override InterceptionResult<int> SavingChanges(DbContextEventData eventData, InterceptionResult<int> result)
    {
        Capture(eventData.Context);
        return result;
    }

    public override ValueTask<InterceptionResult<int>> SavingChangesAsync(DbContextEventData eventData,
        InterceptionResult<int> result, CancellationToken cancellationToken = default)
    {
        Capture(eventData.Context);
        return ValueTask.FromResult(result);
    }

    public override int SavedChanges(SaveChangesCompletedEventData eventData, int result)
    {
        RunAsync(eventData.Context, CancellationToken.None).GetAwaiter().GetResult();
        return result;
    }

    public override async ValueTask<int> SavedChangesAsync(SaveChangesCompletedEventData eventData, int result,
        CancellationToken cancellationToken = default)
    {
        await RunAsync(eventData.Context, cancellationToken);
        return result;
    }

    public override void SaveChangesFailed(DbContextErrorEventData eventData)
    {
        // A failed save only drops the noted changes here and calls no trigger, whereas the
        // library runs its after-save-failed triggers at this point.
        if (eventData.Context != null) _pending.Remove(eventData.Context);
    }

    public override Task SaveChangesFailedAsync(DbContextErrorEventData eventData, CancellationToken cancellationToken = default)
    {
        SaveChangesFailed(eventData);
        return Task.CompletedTask;
    }

    private void Capture(DbContext? context)
    {
        if (context == null) return;
        if (context.ChangeTracker.AutoDetectChangesEnabled) context.ChangeTracker.DetectChanges();
        var changes = context.ChangeTracker.Entries()
            .Where(e => e.State is EntityState.Added or EntityState.Modified or EntityState.Deleted
                        && _triggers.Any(t => t.Entity.IsInstanceOfType(e.Entity)))
            .Select(e => new Change(
                e.State == EntityState.Added ? ChangeType.Added : e.State == EntityState.Modified ? ChangeType.Modified : ChangeType.Deleted,
                e.Entity,
                e.State == EntityState.Added ? null : e.OriginalValues.ToObject()))
            .ToList();
        _pending.AddOrUpdate(context, changes);
    }

    private async Task RunAsync(DbContext? context, CancellationToken cancellationToken)
    {
        if (context == null || !_pending.TryGetValue(context, out var changes)) return;
        _pending.Remove(context);
        var services = context.GetService<IDbContextOptions>().FindExtension<CoreOptionsExtension>()?.ApplicationServiceProvider;
        foreach (var change in changes)
        foreach (var (triggerType, entityType) in _triggers.Where(t => t.Entity.IsInstanceOfType(change.Entity)))
        {
            var trigger = services != null
                ? ActivatorUtilities.GetServiceOrCreateInstance(services, triggerType)
                : Activator.CreateInstance(triggerType, nonPublic: true)!;
            var triggerContext = Activator.CreateInstance(typeof(TriggerContext<>).MakeGenericType(entityType),
                change.Type, change.Entity, change.Unmodified);
            var afterSave = typeof(IAfterSaveTrigger<>).MakeGenericType(entityType).GetMethod(nameof(IAfterSaveTrigger<object>.AfterSave))!;
            await (Task)afterSave.Invoke(trigger, BindingFlags.DoNotWrapExceptions, null, [triggerContext, cancellationToken], null)!;
        }
    }
}
