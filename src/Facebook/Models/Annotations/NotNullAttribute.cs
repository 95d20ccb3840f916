using System;

namespace Facebook.Models.Annotations
{
    /// <summary>
    /// Marks a parameter whose value must never be null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
