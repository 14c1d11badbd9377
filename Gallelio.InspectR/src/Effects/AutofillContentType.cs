/*
 * Kind of content an entry offers for autofill: none, username or password.
 */
namespace Gallelio.InspectR.Effects
{
    public enum AutofillContentType
    {
        None,
        Username,
        Password
    }
}
