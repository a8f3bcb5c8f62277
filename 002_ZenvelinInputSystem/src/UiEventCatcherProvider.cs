/*
 * ScriptableObject that exposes one serialized UiEventCatcher asset through a read-only property
 * for shared lookup.
 */
using UnityEngine;

namespace Zenvelin.InputSystem
{
	[CreateAssetMenu(fileName = "UiEventCatcherProvider", menuName = "Input/UiEventCatcherProvider", order = 2)]
	public class UiEventCatcherProvider : ScriptableObject
	{
        [SerializeField]
		protected UiEventCatcher UiEventCatcherAsset;
		public UiEventCatcher UiEventCatcher
		{
			get => UiEventCatcherAsset;
		}
	}
}
