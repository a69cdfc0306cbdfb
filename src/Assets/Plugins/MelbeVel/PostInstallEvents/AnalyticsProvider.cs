/*
 * Base class for analytics back ends; every hook, from start-up through event logging to flushing,
 * does nothing unless a subclass overrides it.
 */
using System.Collections.Generic;

public abstract class AnalyticsProvider
{
    public virtual void bootstrap()
    {
    }

    public virtual void setUserID(string userID)
    {
    }

    public virtual void setUserProperty(string propertyName, string propertyValue)
    {
    }

    public virtual void logEvent(string eventName, Dictionary<string, object> eventData)
    {
    }

    public virtual void flushEvents()
    {
    }
}
