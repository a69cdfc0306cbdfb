using System;
using UnityEngine;

public sealed class SpecialOfferControllerBooter : BootableMonoBehaviour 
{
	/// <summary>
	/// If no SpecialOfferController exists in the scene, the error is logged and completion is not
	/// invoked.
	/// </summary>
	public override void bootstrap (System.Action completion)
	{
		SpecialOfferController theController = GameObject.FindObjectOfType<SpecialOfferController>();
		if (theController == null)
		{
			MDebug.LogError("[SpecialOfferControllerBooter] Cannot find SpecialOfferController to boot it.");
			return;
		}
		
		theController.bootstrap();

		completion();
	}
}
