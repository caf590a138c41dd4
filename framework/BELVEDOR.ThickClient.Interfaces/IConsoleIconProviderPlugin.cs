namespace BELVEDOR.ThickClient.Interfaces
{
    /// <summary>A console page plugin that puts an icon in the console frame.</summary>
    public interface IConsoleIconProviderPlugin
    {
        ConsoleIconModel IconUpdateModel { get; }
    }
}
