/*
 * How BooleanLogicConverter combines its values: all true or any true.
 */
namespace Gallelio.InspectR.Converters.Multi
{
    public enum BooleanOperation
    {
        And,
        Or
    }
}
