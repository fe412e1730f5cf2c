using System;

namespace JetBrains.Annotations
{
    /// <summary>
    ///     Specify what is considered to be used implicitly
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags {
        Default = 7,
        /// <summary>Only entity marked with attribute considered used</summary>
        Access = 1,
        /// <summary>Indicates implicit assignment or instantiation of the marked type</summary>
        Assign = 2,
        /// <summary>Indicates implicit instantiation of the marked type with fixed constructor signature. That means any unused constructor parameters won't be reported as such.</summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>
        ///     Indicates implicit instantiation of the marked type without
        ///     explicitly provided constructor signature
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }

    /// <summary>
    /// Specify what is considered to be used implicitly
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags {
        Default = 1,
        Itself = 1,
        /// <summary>
        ///     Members of entity marked with attribute are considered used.
        /// </summary>
        Members = 2,
        /// <summary> Entity marked with attribute and all its members considered used. </summary>
        WithMembers = 3
    }
}
