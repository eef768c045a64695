/*
 * Values run 1 to 4, so a zero default matches no member.
 */
namespace GalveLin
{
	public enum eEngineType
	{
		Unknown = 1,
		InventorServer,
		RevitCoreEngine,
		RealDWG
	}
}
