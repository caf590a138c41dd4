namespace Torritix.Digital.Delivery.SvcPlugin.D3Svc
{
    public partial class D3Service
    {
        // The name D3Service.Downloads.cs's log lines start with.
        private const string ClassName = nameof(D3Service);
    }
}
