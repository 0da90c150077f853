// Stand-in for the Facebook SDK's app-invite result. It extends IResult from the first commit's
// src/Facebook/Unity/FacebookTypes.cs, so it is compiled into the game (src/Game.csproj includes this
// folder); the stand-ins project leaves it out.
namespace Facebook.Unity
{
    public interface IAppInviteResult : IResult { }
}
