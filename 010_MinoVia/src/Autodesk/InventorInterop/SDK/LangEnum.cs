/*
 * Maps three-letter language codes to fixed numbers; the ushort base keeps each within 0–65535.
 */
namespace Autodesk.InventorInterop.SDK
{
	public enum LangEnum : ushort
	{
		ENU = 1033,
		CSY = 1029,
		DEU = 1031,
		ESP = 3082,
		FRA = 1036,
		ITA = 1040,
		JPN = 1041,
		KOR = 1042,
		PLK = 1045,
		PTB = 1046,
		RUS = 1049,
		CHS = 2052,
		CHT = 1028,
		HUN = 1038
	}
}
