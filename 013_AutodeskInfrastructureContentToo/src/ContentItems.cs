using System.Collections.Generic;
using System.IO;

namespace Autodesk.Infrastructure.ContentTools.Storage
{
    /// <summary>
    /// An item of content that can be identified and written out.
    /// </summary>
    public interface IContentItem
    {
        object GetContentItemId();

        bool WriteContentToStream(Stream targetStream);
    }

    /// <summary>
    /// A geometry template (script) with the textures and component templates it uses.
    /// </summary>
    public interface IGeometryTemplate : IContentItem
    {
        string Name { get; }

        IEnumerable<ITexture> GetTextures(IResolver resolver);

        IEnumerable<IGeometryTemplate> GetComponents(IResolver resolver);
    }

    /// <summary>
    /// A texture file used by a geometry template.
    /// </summary>
    public interface ITexture : IContentItem
    {
        string FileName { get; }
    }

    /// <summary>
    /// Finds content items by id and gives their paths.
    /// </summary>
    public interface IResolver
    {
        IContentItem Resolve(object itemId);

        string GetPathName(IContentItem item, bool bRelative);
    }
}
