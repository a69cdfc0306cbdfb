/*
 * Boot step for the events system: it marks that a completion pass is needed, bootstraps
 * EventsController, then finishes that pass once boot completes.
 */
using System;

public sealed class EventsControllerBooter : BootableMonoBehaviour
{
    public override void bootstrap(Action completion)
    {
        needsCompletion = true;
        SingletonMono<EventsController>.instance.bootstrap();
        completion();
    }

    public override void bootstrapDidComplete(Action completion)
    {
        SingletonMono<EventsController>.instance.bootstrapComplete();
        completion();
    }
}
