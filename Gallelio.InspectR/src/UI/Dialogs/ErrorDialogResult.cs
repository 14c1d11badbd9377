/*
 * Adds a Retry flag, false unless set, to the shared dialog result.
 */
using System;
using Gallelio.InspectR.Utility.UI.Dialogs;

namespace Gallelio.InspectR.UI.Dialogs {
    public class ErrorDialogResult : DialogResult {
        public Boolean Retry { get; set; } = false;
    }
}
