namespace BELVEDOR.ThickClient.AboutPlugin
{
    /// <summary>
    /// Implementations fill in and return an IProductInfo. ProductInfoService returns its injected
    /// instance and does not create a new one.
    /// </summary>
    public interface IProductInfoService
    {
        /// <summary>
        /// Get the product info
        /// </summary>
        /// <returns><see cref="IProductInfo"/></returns>
        IProductInfo GetProductInfo();
    }
}
