using System.Runtime.CompilerServices;

// The Android head starts the container (Dependency.Initialize) and uses AsyncHelper.
[assembly: InternalsVisibleTo("InspectR.Android")]
