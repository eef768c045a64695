/*
 * Six keys numbered 0 to 5, so DerivedSubtractAll is the default.
 */
namespace MinoVia.AutoGenerate.Common
{
	public enum SpecialAssemblyPrefixKeys
	{
		DerivedSubtractAll,
		DerivedExcludeAll,
		DerivedIntersect,
		DerivedBoundingBox,
		DerivedIndividualDefined,
		DerivedIncludeAll
	}
}
