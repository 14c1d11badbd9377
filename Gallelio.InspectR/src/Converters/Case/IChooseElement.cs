namespace Gallelio.InspectR.Converters.Case
{
    public interface IChooseElement
    {
        object Then { get; }
    }
}
