namespace Gallelio.InspectR.Converters
{
    public enum CollectionConverterMode
    {
        Empty,
        NotEmpty
    }
}
