/*
 * Numbering starts at 1, so a default of 0 names no member.
 */
namespace GalveLin
{
	public enum eEngineStatus
	{
		Unknown = 1,
		Installed,
		NotInstalled
	}
}
