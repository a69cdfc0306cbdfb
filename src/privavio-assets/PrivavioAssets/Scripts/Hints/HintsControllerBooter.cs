/*
 * Boot step: uses the HintsController singleton if unassigned, registers its hint command, then
 * calls completion.
 */
using UnityEngine;

public class HintsControllerBooter : BootableMonoBehaviour {
	public HintsController hintController;
	
	public override void bootstrap(System.Action completion){
		if (hintController == null) {
			hintController = HintsController.instance;
		}
		hintController.bootstrap();
		
		completion ();
	}
}
