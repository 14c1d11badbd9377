/*
 * Access flags for collections; UpdatedContent (6) contains ModifyExistingContent (2) plus 4.
 */
using System;

namespace Gallelio.InspectR.Annotations
{
    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        UpdatedContent = 6
    }
}
