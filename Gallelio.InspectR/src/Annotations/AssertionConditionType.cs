/*
 * Conditions an assertion can check: true, false, null or not null.
 */
namespace Gallelio.InspectR.Annotations
{
    public enum AssertionConditionType
    {
        IS_TRUE,
        IS_FALSE,
        IS_NULL,
        IS_NOT_NULL
    }
}
