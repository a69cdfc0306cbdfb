/*
 * Runs a caller-built list of panel actions in insertion order, one per processNextStep call. Each
 * call records the action's name as the status, advances the cursor and hands the action to
 * AutotestScriptController: tryRawAction when a delegate is attached, tryAction otherwise.
 * Completion is flagged only on the call after the last action is dispatched, so three actions
 * need four calls. resetTest rewinds the cursor but keeps the list and the last status.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class AutotestActionList : IScriptableAutotest
{
    private bool testComplete;
    private int testActionIndex;
    private List<PanelTestAction> testActions = new List<PanelTestAction>();
    private string statusString = string.Empty;

    public AutotestActionList()
    {
    }

    public void resetTest()
    {
        this.testComplete = false;
        this.testActionIndex = 0;
    }

    public void addAction(string start, string action, float time, bool optional = false)
    {
        this.testActions.Add(new PanelTestAction(start, action, time, optional));
    }

    /// <summary>
    /// Delegate actions get an empty action string and are never optional; processNextStep routes
    /// them by the non-null rawAction.
    /// </summary>
    public void addAction(string start, float time, Action action)
    {
        PanelTestAction panelTestAction = new PanelTestAction(start, string.Empty, time, false);
        panelTestAction.rawAction = action;
        this.testActions.Add(panelTestAction);
    }

    public string testStatus()
    {
        return this.statusString;
    }

    public void processNextStep()
    {
        if (this.testActionIndex >= this.testActions.Count)
        {
            this.testComplete = true;
        }
        else
        {
            PanelTestAction panelTestAction = this.testActions[this.testActionIndex];
            this.statusString = panelTestAction.actionName;
            // The cursor moves before dispatch, so the next call goes on to the following action
            // however this one went.
            this.testActionIndex++;
            if (panelTestAction.rawAction != null)
            {
                SingletonMono<AutotestScriptController>.instance.tryRawAction(panelTestAction);
            }
            else
            {
                SingletonMono<AutotestScriptController>.instance.tryAction(panelTestAction);
            }
        }
    }

    public bool testIsComplete()
    {
        return this.testComplete;
    }
}
