/*
 * Rethrows an exception through ExceptionDispatchInfo so its original stack trace is kept; the
 * annotation marks the call as never returning.
 */
using System;
using System.Runtime.ExceptionServices;
using Gallelio.InspectR.Annotations;

namespace Gallelio.InspectR.Extensions {
    public static class ExceptionExtensions {
        [ContractAnnotation("=> halt")]
        public static void Rethrow(this Exception ex) => ExceptionDispatchInfo.Capture(ex).Throw();
    }
}
