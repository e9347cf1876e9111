/*
 * Provides the integer Id key shared by the entity classes, plus extension helpers that read the
 * Name from a property's DisplayAttribute. Each overload reduces its input to a PropertyInfo and
 * ends in GetDisplayName(PropertyInfo), which returns null when the property is missing or has no
 * DisplayAttribute.
 */
using SyveTor.Shared.Attributes;
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.Entities;

public abstract class Entity : IEntity  
{
    [Key]
    [IgnoreChangeLog]
    public int Id { get; set; }
}

public static class EntityExtensions
{
    public static string GetDisplayName<TEntity, TProperty>(this IEntity entity, Expression<Func<TEntity, TProperty>> expression)
    {
        // The body must be a plain member access such as x => x.LastName, because any other
        // expression makes this cast throw. A member that is a field resolves to null.
        var memberExpression = (MemberExpression)expression.Body;

        return GetDisplayName<TEntity>(memberExpression.Member is PropertyInfo ? memberExpression.Member.Name : null);
    }

    public static string GetDisplayName(this string? propertyName, Type type)
    {
        if (propertyName == null)
            return null;

        return GetDisplayName(type.GetProperty(propertyName));
    }

    public static string GetDisplayName<TEntity>(string? propertyName)
    {
        if (propertyName == null)
            return null;

        return GetDisplayName(typeof(TEntity).GetProperty(propertyName));
    }

    public static string GetDisplayName(PropertyInfo property)
    {
        if (property == null)
            return null;

        return property.GetCustomAttributes<DisplayAttribute>(true).SingleOrDefault()?.Name;
    }
}
