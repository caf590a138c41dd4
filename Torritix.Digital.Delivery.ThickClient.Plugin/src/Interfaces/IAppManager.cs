namespace Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces
{
    /// <summary>
    /// Holds the AppInfo set the UI shows; callers add items first, then run detection, then sort.
    /// </summary>
    public interface IAppManager
    {
        /// <summary>
        /// Returns a list of AppInfo objects, one for each internal item to install.        
        /// </summary>
        /// <returns></returns>
        List<IAppInfo> GetAppInfos();        

        /// <summary>
        /// Nothing in this contract rejects an item whose Id is already present, so callers should
        /// avoid duplicates.
        /// </summary>
        void Add(IAppInfo appInfo);

        /// <summary>
        /// Callers should be ready for no match for an unknown Id.
        /// </summary>
        IAppInfo Find(Guid id);

        /// <summary>
        /// After determining the correct sku's and thinclient apps that need to be installed, we need
        /// to also check to each sku's ncs, ispp, and other client side software that if it needs to
        /// be detected for installation. This method will be used to execute the installation detection
        /// after everything else is set.
        /// </summary>
        /// <returns>true or false has anything to do with it being sucessfully download, but this has
        /// nothing to do with installation detection. If something is false, it really means something
        /// has gone wrong and needs to be logged.</returns>
        bool RunInstallDetection();

        /// <summary>
        /// This method is used to sort the app info grid order by alphabet and showing installed apps first
        /// and other pending installation apps followed by it. 
        /// </summary>
        void SortAppInfos();
    }
}
