namespace Gallelio.InspectR.Converters
{
    public enum ArithmeticOperation
    {
        Add,
        Subtract,
        Multiply,
        Divide,
        Modulo
    }
}
