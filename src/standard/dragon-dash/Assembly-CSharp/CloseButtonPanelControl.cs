/*
 * Shows the close button when this panel is about to move in.
 */
using UnityEngine;

public sealed class CloseButtonPanelControl : MonoBehaviour
{
	private void panelWillMoveIn()
	{
		CloseButton.show(true);
	}
}
