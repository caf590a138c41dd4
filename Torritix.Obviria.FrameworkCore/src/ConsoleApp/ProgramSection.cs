/*
 * Section programs started by an arguments section. Start stores the section, cast to the typed
 * arguments class, in Arguments and only then runs MainAsync, so Arguments is set before MainAsync
 * begins.
 */
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.ConsoleApp
{
    public abstract class ProgramSection
    {
        public abstract Task Start(ArgumentsBase.ArgumentsSection argumentsSection);

        protected abstract Task MainAsync();
    }

    public abstract class ProgramSection<TArgumentsSection> : ProgramSection
        where TArgumentsSection : ArgumentsBase.ArgumentsSection
    {
        protected TArgumentsSection Arguments { get; private set; }

        public sealed override Task Start(ArgumentsBase.ArgumentsSection argumentsSection)
        {
            // The cast throws InvalidCastException if the section is not a TArgumentsSection.
            Arguments = (TArgumentsSection)argumentsSection;
            return MainAsync();
        }
    }
}
