using System;

namespace SyveTor.Shared.Attributes
{
	/// <summary>
	/// Prevents logging of entity-property changes using the IChangeLogService.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = false)]
    public sealed class IgnoreChangeLogAttribute : Attribute
	{ }
}
