// Stands in for android.content.Context, android.content.ContextWrapper and android.os.Bundle (the other members of
// Context are in the files beside these, under Android/Content).
namespace Android.Content
{
    public abstract partial class Context
    {
    }

    public partial class ContextWrapper : Context
    {
    }
}

namespace Android.OS
{
    /// <summary>Saved instance state; the host starts the app fresh, so OnCreate gets none.</summary>
    public sealed partial class Bundle
    {
    }
}
