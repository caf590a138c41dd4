/*
 * Creates a QueryComputerSystemProductInfo with no arguments and checks that GetPlatformName and
 * GetLOB each return a non-null, non-empty string; the actual value is never compared, so any text
 * passes.
 */
using Torritix.Digital.Delivery.ThickClient.Plugin.Core;
using NUnit.Framework;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.Tests
{
    [TestFixture]
    public class QueryComputerSystemProductInfoTests
    {
        [Test]
        public void Should_Return_Valid_PlatformName_When_GetPlatformName_Is_Called()
        {
            // Arrange
            var queryInfo = new QueryComputerSystemProductInfo();

            // Act
            var result = queryInfo.GetPlatformName();

            // Assert
            Assert.That(result, Is.Not.Null.And.Not.Empty);
        }      

        /// <summary>
        /// Each test builds its own instance, so the two tests share no state and can run in either
        /// order.
        /// </summary>
        [Test]
        public void Should_Return_Valid_LOB_When_GetLOB_Is_Called()
        {
            // Arrange
            var queryInfo = new QueryComputerSystemProductInfo();

            // Act
            var result = queryInfo.GetLOB();

            // Assert
            Assert.That(result, Is.Not.Null.And.Not.Empty);
        }
    }
}
