namespace Torritix.Enterprise.Client.Framework.Contract.AppPerformance
{
    /// <summary>
    /// Application performance (the CLI's /appperformance): restores its application profiles to their defaults.
    /// </summary>
    public interface IAppPerformance : IContract
    {
        bool RestoreToDefault();
    }
}
