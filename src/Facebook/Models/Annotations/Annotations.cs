// ReSharper disable once CheckNamespace
namespace Facebook.Models.Annotations
{
    using System;

    /// <summary>
    /// Specify what is considered to be used implicitly for marked elements.
    /// <para>Essentially, marked element is entry point to code,
    /// which is invoked by runtime or by externals.</para>
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>Element is used implicitely as a whole</summary>
        Default = Itself,

        /// <summary>
        /// Apply to element itself.
        /// Makes sense for types and methods, but not for fields and properties.
        /// </summary>
        Itself = 1,

        /// <summary>Apply to all members of a type, if it is marked as implicitly used</summary>
        Members = 2,

        /// <summary>
        /// Apply to element and all its members.
        /// Makes sense only for types.
        /// </summary>
        WithMembers = Itself | Members
    }

    /// <summary>
    /// Specify what is considered to be used implicitly when marked
    /// with <see cref="ImplicitUseTargetFlags"/> or <see cref="ImplicitUseTargetFlags"/>.
    /// <para>Essentially, marked element is entry point to code,
    /// which is invoked by runtime or by externals.</para>
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>Default value, which is equal to <see cref="Access"/> | <see cref="Assign"/> | <see cref="InstantiatedWithFixedConstructorSignature"/>.</summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>Reading access.</summary>
        Access = 1,

        /// <summary>Writing access.</summary>
        Assign = 2,

        /// <summary>Marks class as 'instantiated with fixed constructor signature'.</summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>Marks class as 'instantiated with unknown constructor signature'.</summary>
        InstantiatedNoFixedConstructorSignature = 8
    }
}
