/*
 * Flags; Default equals Itself, and WithMembers (3) is Itself plus Members.
 */
using System;

namespace Gallelio.InspectR.Annotations
{
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = 1,
        Itself = 1,
        Members = 2,
        WithMembers = 3
    }
}
