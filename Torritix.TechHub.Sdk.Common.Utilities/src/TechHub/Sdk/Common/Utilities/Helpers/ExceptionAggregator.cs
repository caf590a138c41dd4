namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary>Runs several steps to their end, keeping each step's exception, and throws them together afterwards.</summary>
public class ExceptionAggregator
{
    private readonly List<Exception> _exceptions = [];

    public async Task ExecuteAsync(Func<Task> step)
    {
        try
        {
            await step();
        }
        catch (Exception e)
        {
            _exceptions.Add(e);
        }
    }

    public void ThrowIfExceptionsPresent(string message)
    {
        if (_exceptions.Count > 0)
        {
            throw new AggregateException(message, _exceptions);
        }
    }
}
