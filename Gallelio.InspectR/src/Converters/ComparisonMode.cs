/*
 * Comparisons ComparisonConverter reads; IsNull and IsNotNull ignore ComparisonValue.
 */
namespace Gallelio.InspectR.Converters
{
    public enum ComparisonMode
    {
        EqualTo,
        GreaterThan,
        GreaterThanOrEqualTo,
        LessThan,
        LessThanOrEqualTo,
        OneOf,
        NotOneOf,
        IsNull,
        IsNotNull
    }
}
