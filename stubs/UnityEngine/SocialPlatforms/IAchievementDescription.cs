// Stand-in for UnityEngine.SocialPlatforms (Unity is not on this machine): the achievement description a platform hands over; no platform is signed in here.
namespace UnityEngine.SocialPlatforms
{
    public partial interface IAchievementDescription
    {
        string id { get; }
    }
}
