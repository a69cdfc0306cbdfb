// Stand-in for the game's PushNotificationController, which hands on to Firebase Cloud Messaging (no push service is reachable from this machine): a stand-in where nothing registers for push, so there is no device token and no push ever arrives.
using UnityEngine;

public sealed class PushNotificationController : MonoBehaviour
{
    static PushNotificationController sharedInstance;

    public static PushNotificationController instance
    {
        get
        {
            if (sharedInstance == null)
            {
                sharedInstance = FindObjectOfType<PushNotificationController>();
            }
            if (sharedInstance == null)
            {
                sharedInstance = new GameObject("PushNotificationController").AddComponent<PushNotificationController>();
            }
            return sharedInstance;
        }
    }

    public string FirebaseDeviceToken
    {
        get { return string.Empty; }
    }

    void Awake()
    {
        if (sharedInstance == null)
        {
            sharedInstance = this;
        }
    }

    void OnDestroy()
    {
        if (sharedInstance == this)
        {
            sharedInstance = null;
        }
    }

    public void SetupPushNotifications()
    {
        Debug.Log("[PushNotificationController] No push service here: nothing is registered, there is no device token");
    }
}
