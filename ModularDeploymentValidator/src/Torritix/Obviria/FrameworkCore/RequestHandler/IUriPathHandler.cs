/*
 * A factory picks a handler per URI scheme; the handler maps an absolute path to an object.
 */
namespace Torritix.Obviria.FrameworkCore.RequestHandler
{
    public interface IUriPathHandler
    {
        object Handle(string strAbsolutePath);
    }

    public interface IUriPathHandlerFactory
    {
        IUriPathHandler GetUriPathHandler(string strSchema);
    }
}
