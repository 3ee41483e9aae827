/*
 * Bit-flag enums describing how a member is implicitly used and which targets that usage covers.
 */
using System;

namespace MediaMonkey_Remote_Server_2.Annotations
{
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Combines bits 1, 2 and 4, so it equals 7.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        
        Access = 1,
        
        Assign = 2,

        InstantiatedWithFixedConstructorSignature = 4,

        InstantiatedNoFixedConstructorSignature = 8
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,

        Itself = 1,

        Members = 2,

        WithMembers = Itself | Members
    }
}
