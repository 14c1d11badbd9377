/// <summary>
/// Declares two internal constant strings recording tool and library versions.
/// </summary>
internal class InspectRAndroid_ProcessedByFody {
    internal const string FodyVersion = "6.2.6.0";
    internal const string Realm = "5.1.1.0";
}
