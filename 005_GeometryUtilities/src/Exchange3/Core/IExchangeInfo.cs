/*
 * Exposes an exchange's name, identifiers and location (collection, project and folder) as
 * read-only strings, plus a full URL.
 */
namespace Autodesk.GeometryUtilities.DX
{
    public interface IExchangeInfo
    {
        public string Name { get; }
        public string Id { get; }
        public string Urn { get; }
        public string Collection { get; }
        public string Project { get; }
        public string Folder { get; }
        public string FullUrl { get; }
    }
}
