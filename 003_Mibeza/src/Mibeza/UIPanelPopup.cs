using UnityEngine;

namespace Mibeza
{
	public class UIPanelPopup : UI.PopupUI
	{
		private UIPanel panel;
		private bool lastPanelVisibilty;

		private void Start()
		{
			panel = GetComponentInChildren<UIPanel>();
		}

		private void Update()
		{
			// Start assigns panel from the children, so this check is only true if a child panel
			// was found.
			if (panel && (panel.Visible != lastPanelVisibilty))
			{
				if (!panel.Visible)
				{
					Hide();
				}

				if (panel.Visible)
				{
					Show();
				}

				lastPanelVisibilty = panel.Visible;
			}
		}
	}
}
