/*
 * Wraps an action so that disposing runs it, and it runs again on every Dispose call. Create
 * rejects null, while a default instance holds no action and does nothing.
 */
namespace Torritix.Obviria.FrameworkCore
{
    public struct Disposable : IDisposable
    {
        public static IDisposable Empty { get; } = new Disposable(() => { });

        private readonly Action? _Action;

        private Disposable(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            _Action = action;
        }

        public void Dispose()
        {
            _Action?.Invoke();
        }

        public static IDisposable Create(Action? action)
        {
            return new Disposable(action!);
        }
    }
}
