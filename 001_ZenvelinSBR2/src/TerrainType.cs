/*
 * Seven terrain kinds numbered from zero, ending with HangBridge.
 */
namespace Zenvelin.SBR2
{
	public enum TerrainType
	{
		Forest, Spring, Fall, Winter, Cloud, Beach, HangBridge
	}
}
