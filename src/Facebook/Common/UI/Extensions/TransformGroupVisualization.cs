using System;
using System.Windows;

namespace Facebook.Common.UI.Extensions
{
    public enum Theme
    {
        Light,
        Dark
    }

    /// <summary>
    /// Helps cumulate all the modes.
    /// </summary>
    [Flags]
    public enum TransformCreationMode
    {
        /// <summary>
        /// No transform must be created.
        /// </summary>
        None = 0,

        /// <summary>
        /// A transform must be created.
        /// </summary>
        Create = 1,

        /// <summary>
        /// A new transform must be added to the existing group, or else a transformGroup must be created.
        /// </summary>
        AddToGroup = 2,

        /// <summary>
        /// All the existing transforms must be encapsulated into a transformGroup.
        /// </summary>
        CombineIntoGroup = 4,

        /// <summary>
        /// To ignore identity matrices.
        /// </summary>
        IgnoreIdentityMatrix = 8,

        /// <summary>
        /// Create, or if one already exists and if it's not a Transformgroup: add the new one to the existing group
        /// Doesn't take into account transform without any effect (zero rotation, etc).
        /// </summary>
        CreateOrAddAndIgnoreMatrix = Create | AddToGroup | IgnoreIdentityMatrix,

        /// <summary>
        /// The default value.
        /// </summary>
        Default = CreateOrAddAndIgnoreMatrix
    }
}
