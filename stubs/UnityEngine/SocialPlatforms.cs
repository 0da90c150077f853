// Stand-in for Unity's engine: the UnityEngine.SocialPlatforms namespace, which the client library
// imports but takes nothing from (nobody is signed in).
namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
    }
}
