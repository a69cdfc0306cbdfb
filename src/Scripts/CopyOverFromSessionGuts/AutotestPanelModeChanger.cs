/*
 * Holds an AutotestMode value, scripted by default, with no logic of its own.
 */
using UnityEngine;

public sealed class AutotestPanelModeChanger : MonoBehaviour
{
	public AutotestMode					changeTo = AutotestMode.scripted;

}
