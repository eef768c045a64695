/*
 * Holds one parsed formula argument: its location prefix, possibly empty, and its property name;
 * hashing uses Property only.
 */
namespace AdiCtC3DConverter
{
    public class Operand
    {
        #region Properities
        public string Where { get; set; }
        public string Property { get; set; }
        #endregion

        #region Methods
        public override int GetHashCode()
        {
            return Property.GetHashCode();
        }
        #endregion
    }
}
