// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity is not on this machine): plain; scenes are not written, so loading one is only logged.
namespace UnityEngine.SceneManagement
{
    public static partial class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex)
        {
            Debug.Log("[SceneManager] LoadScene " + sceneBuildIndex);
        }
    }
}
