/*
 * Data for one scripted panel test step. rawAction is the only field the constructor leaves unset.
 */
using System;

public sealed class PanelTestAction
{
    public string startPanel;
    public string actionName;
    public float timeTillNext;
    public bool isOptional;
    public Action rawAction;

    public PanelTestAction(string startPanel, string actionName, float timeTillNext, bool isOptional)
    {
        this.startPanel = startPanel;
        this.actionName = actionName;
        this.timeTillNext = timeTillNext;
        this.isOptional = isOptional;
    }
}
