// Stand-in for UnityEngine.ScriptableObject and StateMachineBehaviour (Unity is not on this machine): plain; a state machine behaviour's messages arrive only when a caller sends them, as nothing plays an Animator's states here.
namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
    }

    public abstract partial class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
