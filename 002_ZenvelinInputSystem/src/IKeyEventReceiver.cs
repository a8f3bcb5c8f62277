/*
 * Key press and release callbacks per KeyCode, each returning a bool.
 */
using UnityEngine;

namespace Zenvelin.InputSystem
{
	public interface IKeyEventReceiver
	{
		bool OnKeyDown(KeyCode key);
		bool OnKeyUp(KeyCode key);
	}
}
