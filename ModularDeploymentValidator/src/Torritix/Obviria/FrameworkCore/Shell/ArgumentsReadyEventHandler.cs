/*
 * Handler signature for events carrying arguments-ready data from a sender.
 */
namespace Torritix.Obviria.FrameworkCore.Shell
{
    public delegate void ArgumentsReadyEventHandler(object sender, ArgumentsReadyEventArgs e);
}
