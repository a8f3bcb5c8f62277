/*
 * Gives a debug Canvas a visibility switch; in Awake, if debug canvases are currently hidden, it
 * hides itself and adds itself to UiDebugButtons.HiddenDebugCanvases so it is shown again together
 * with the others.
 */
using UnityEngine;

namespace Zenvelin.SBR2
{
	[RequireComponent(typeof(Canvas))]
	public class UiDebugCanvas : MonoBehaviour
	{
		protected Canvas canvas;
		public Canvas Canvas
		{
			get
			{
				if (canvas == null)
					canvas = GetComponent<Canvas>();

				return canvas;
			}
		}

		public void SetVisible(bool visible)
		{
			Canvas.enabled = visible;
		}

		private void Awake()
		{
			if(!UiDebugButtons.ShowDebugCanvases)
			{
				SetVisible(UiDebugButtons.ShowDebugCanvases);
				UiDebugButtons.HiddenDebugCanvases.Add(this);
			}
		}
	}
}
