using UnityEngine;

namespace Mibeza
{
	public class UIPanelPopup : UI.PopupUI
	{
		private UIPanel panel;
		private bool lastPanelVisibilty;

		private void Start()
		{
			GetComponentInChildren<UIPanel>();
		}

		private void Update()
		{
			// Nothing here assigns panel, so this check is only true if panel is set somewhere
			// else.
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
