using Xamarin.Forms;

// The shared RoutingEffects resolve "Gallelio.<name>"; each effect exports its name in its own file.
[assembly: ResolutionGroupName("Gallelio")]
