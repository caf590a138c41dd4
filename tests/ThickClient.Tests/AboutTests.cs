using BELVEDOR.ThickClient.AboutPlugin;
using BELVEDOR.ThickClient.Interfaces;

namespace ThickClient.Tests;

[Collection("LocalizationManager")]
public class AboutTests
{
    [Fact]
    public void ProductInfo_NamesTheLocalizedProductAndTheBuild()
    {
        LocalizationManager.Instance = new LocalizationManager { ResourceManager = BELVEDOR.Resources.Resources.ResourceManager };
        try
        {
            var info = new ProductInfoService(new ProductInfo()).GetProductInfo();

            Assert.Equal("SytaNix Console", info.ProductName);
            Assert.Equal(BELVEDOR.Resources.Resources.AboutView_Version_Text, info.Version);
            Assert.True(DateTime.TryParse(info.BuildDate, new System.Globalization.CultureInfo("en-US"), out _));
        }
        finally
        {
            LocalizationManager.Instance = null;
        }
    }
}
