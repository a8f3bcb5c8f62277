/*
 * Contract that loads a Unity Object by path and requested type.
 */
using UnityEngine;

namespace I2.Loc
{
	public interface IResourceManager_Bundles
	{
		Object LoadFromBundle( string path, System.Type assetType );
	}
}
