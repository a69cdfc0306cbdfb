/*
 * Forwards both boot phases to the NarrativeController singleton, logging when it is absent.
 * Completion is called in every case, so a missing controller never stalls the boot sequence.
 */
using System;

public sealed class NarrativeControllerBooter : BootableMonoBehaviour {
    public override void bootstrap(System.Action completion) {
        var theController = SingletonMono<NarrativeController>.instance;
        if (theController == null) {
            MDebug.LogError("[NarrativeControllerBooter] Cannot find NarrativeController to boot it.");
        } else {
            theController.bootstrap();
        }
        completion();
    }

	public override void bootstrapDidComplete(System.Action completion) {
		var theController = SingletonMono<NarrativeController>.instance;
		if (theController == null) {
			MDebug.LogError("[NarrativeControllerBooter] Cannot find NarrativeController to boot it.");
		} else {
			theController.bootstrapDidComplete();
		}
		completion();
	}
}
