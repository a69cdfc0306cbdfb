/*
 * Pairs a display key, also stored lowercased, with an action to run; a null key becomes empty,
 * and a null action only logs.
 */
using System;

public sealed class AutotestAction
{
	public readonly string key;
	public readonly string keyToLowered;
	private readonly Action action;

	public AutotestAction(string key, Action action)
	{
		this.key = key ?? string.Empty;
		this.keyToLowered = this.key.ToLower();
		this.action = action;
	}

	public void performAction()
	{
		if (action == null)
		{
			MDebug.LogOrange("[AutotestAction] nothing to perform for " + key);
			return;
		}
		action();
	}
}
