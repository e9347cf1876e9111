/*
 * A marker attribute that carries no data and can only be applied to fields.
 */
using System;

namespace SyveTor.Shared.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EnumIgnoreAttribute : Attribute
    { }
}
