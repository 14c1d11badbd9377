/*
 * Maps any source object to a destination type chosen by the caller, with an optional action typed
 * on that destination.
 */
using System;

namespace Gallelio.InspectR.Services.Abstract
{
    public interface IMapper
    {
        TDestination Map<TDestination>(object source, Action<TDestination>? postMapAction = null);
    }
}
