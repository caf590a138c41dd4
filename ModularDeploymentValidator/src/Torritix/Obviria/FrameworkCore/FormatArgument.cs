/*
 * Callback shape that turns a named argument and format string into text.
 */
namespace Torritix.Obviria.FrameworkCore
{
    public delegate string FormatArgument(string strName, string strFormat);
}
