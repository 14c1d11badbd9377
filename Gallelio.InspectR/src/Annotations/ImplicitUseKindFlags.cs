/*
 * Flags combine; Default (7) is Access, Assign and fixed-signature instantiation, excluding the
 * no-fixed-signature flag.
 */
using System;

namespace Gallelio.InspectR.Annotations
{
    [Flags]
    public enum ImplicitUseKindFlags
    {
        Default = 7,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }
}
