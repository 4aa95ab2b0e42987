// Stand-in for CefSharp, the browser engine (plain stand-in: src/ only hands the request handler on).
namespace CefSharp
{
    public interface IRequestHandler
    {
    }
}
