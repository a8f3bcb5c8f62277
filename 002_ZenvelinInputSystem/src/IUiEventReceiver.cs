/*
 * Target-object callbacks that UiEventCatcher invokes for pointer, click and touch events; it
 * ignores the returned bools.
 */
using UnityEngine;

namespace Zenvelin.InputSystem
{
	public interface IUiEventReceiver
	{
        bool OnPointerDown(GameObject target);
		bool OnPointerUp(GameObject target);

		bool OnPointerClick(GameObject target);

        bool OnTouchStart(GameObject target);
        bool OnTouchEnd(GameObject target);
	}
}
