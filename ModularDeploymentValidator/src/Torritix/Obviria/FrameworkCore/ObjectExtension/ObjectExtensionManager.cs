/*
 * Delegate shapes for getting and setting static or instance values; the instance setter takes its
 * owner by ref.
 */
using System.Reflection.Emit;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    public delegate void SetStaticValueHandler(object objValue);

    public delegate object GetStaticValueHander();

    public delegate void SetInstanceValueHandler(ref object objOwner, object objValue);

    public delegate object GetInstanceValueHandler(object objOwner);
}
