namespace Torritix.UUE.SystrayPlugin.Core.Interfaces
{
    public interface INetworkSettings
    {
    }
}
