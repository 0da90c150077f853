// Stand-in for the HTTP plug-in's request and response classes that src/Extensions_5_0/Core.cs names in its
// delegates. Nothing in the game sends requests through that plug-in (the client uses WWW), so they carry no members.
namespace Extensions_5_0
{
    public class HTTPRequest { }

    public class HTTPResponse { }
}
