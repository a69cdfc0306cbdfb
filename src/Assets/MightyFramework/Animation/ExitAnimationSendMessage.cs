using UnityEngine;

/*
 * Uses a state machine script to send a message when an animation exits
 */
public sealed class ExitAnimationSendMessage : StateMachineBehaviour 
{
	/// <summary>
	/// Sends AnimationDidExit when this state is entered. No receiver is required.
	/// </summary>
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
	{
		animator.SendMessageUpwards ("AnimationDidExit", SendMessageOptions.DontRequireReceiver);
	}
}
