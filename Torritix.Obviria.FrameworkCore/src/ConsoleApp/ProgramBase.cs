/*
 * Entry point for console programs. Start creates the program and its arguments object, loads the
 * command line, then blocks on MainAsync and prints any unexpected exception in red.
 */
using System;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.ConsoleApp
{
    public abstract class ProgramBase<TArguments> where TArguments : ArgumentsBase, new()
    {
        protected TArguments Arguments { get; private set; }
        protected static void Start<TProgram>(String[] args) where TProgram : ProgramBase<TArguments>, new()
        {
            try
            {
                _Program = new TProgram();

                _Program.Arguments = new();
                _Program.Arguments.Load(args);

                // Wait wraps exceptions from the task in AggregateException. An
                // InvalidAppStateException thrown inside MainAsync therefore reaches the general
                // handler rather than the one below.
                _Program.MainAsync().Wait();

            }
            catch (InvalidAppStateException)
            {
                // Already written 
            }
            catch (System.Exception ex)
            {
                using (new OutputColor(ConsoleColor.Red))
                {
                    Console.WriteLine(ex.ToString());
                }
            }
        }

        private static ProgramBase<TArguments> _Program;

        protected abstract Task MainAsync();
    }
}
