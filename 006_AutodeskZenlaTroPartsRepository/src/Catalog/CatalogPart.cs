using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository.Catalog
{
    /// <summary>
    /// A part of a catalog: the template specification parts are made from.
    /// </summary>
    public class CatalogPart : Part
    {
        public CatalogPart(PartsRepository rep, PnPRow row)
            : base(rep, row)
        {
        }

        public CatalogPart(PartsRepository rep, int partid)
            : base(rep, partid)
        {
        }
    }

    /// <summary>
    /// A parts repository whose queries return CatalogPart objects.
    /// </summary>
    public class PartsCatalog : PartsRepository
    {
        internal override Part CreatePart(PnPRow row)
        {
            return new CatalogPart(this, row);
        }

        internal override Part CreatePart(int rowid)
        {
            return new CatalogPart(this, rowid);
        }
    }
}
