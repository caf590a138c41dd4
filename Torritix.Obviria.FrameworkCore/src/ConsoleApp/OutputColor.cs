/*
 * Scoped console color change: the constructor saves and sets the colors, and Dispose puts back
 * the saved ones, so it is meant for a using block.
 */
using System;

namespace Torritix.Obviria.FrameworkCore.ConsoleApp
{
    public sealed class OutputColor : IDisposable
    {
        private readonly ConsoleColor _Foreground;
        private readonly ConsoleColor? _Background;

        public OutputColor(ConsoleColor eForeground, ConsoleColor? eBackground = null)
        {
            _Foreground = Console.ForegroundColor;
            Console.ForegroundColor = eForeground;

            // The background is saved only when one is given, so Dispose restores it only in that
            // case.
            if(eBackground.HasValue)
            {
                _Background = Console.BackgroundColor;
                Console.BackgroundColor = eBackground.Value;
            }
        }

        public void Dispose()
        {
            Console.ForegroundColor = _Foreground;

            if(_Background.HasValue)
            {
                Console.BackgroundColor = _Background.Value;
            }
        }
    }
}
