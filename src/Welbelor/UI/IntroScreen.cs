/*
 * Holds the intro canvas groups, toggles the main content fully on or off, and consumes all UI
 * input every frame while shown.
 */
using UnityEngine;

namespace Welbelor.UI
{
	public class IntroScreen : UIScreen
	{
		public CanvasGroup content;

		public CanvasGroup cocoonTitle;

		public CanvasGroup pressToStart;

		public void ShowContent(bool show)
		{
			content.alpha = (show ? 1 : 0);
		}

		public override void UpdateScreen()
		{
			base.UpdateScreen();
			UIInput.Consume();
		}
	}
}
