/*
 * Command-line framework for console programs: a derived arguments class loads args and picks a
 * named section, and that section starts its matching ProgramSection. Optional and section objects
 * keep a reference to the owning arguments object, so their errors print through its
 * WriteDescription. Each of them is created by reflection with that object as its only constructor
 * argument.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.ConsoleApp
{
    public abstract class ArgumentsBase
    {
        public abstract void Load(string[] args);

        protected abstract void WriteDescription();

        /// <summary>
        /// Prints the message and the usage text, then returns an exception for the caller to
        /// throw. ProgramBase catches that exception type without printing again.
        /// </summary>
        protected InvalidAppStateException Invalid(String message)
        {
            Console.WriteLine();
            Console.WriteLine(message);
            Console.WriteLine();

            WriteDescription();

            return new();
        }
        /// <summary>
        /// Searches the public nested types of the derived class that subclass ArgumentsSection and
        /// creates the first whose name starts with sectionName. A short prefix can therefore match
        /// whichever such type is listed first.
        /// </summary>
        protected ArgumentsSection CreateSection(String sectionName)
        {
            foreach (var type in this.GetType().GetNestedTypes()
                                                .Where(item => item.IsSubclassOf(typeof(ArgumentsSection))))
            {
                if (type.Name.StartsWith(sectionName))
                {
                    return (ArgumentsSection)Activator.CreateInstance(type, this);
                }
            }

            throw Invalid($"Unable to find '{sectionName}' arguments section");
        }

        protected ArgumentsOptional CreateOptional<T>() where T : ArgumentsOptional
        {
            return (ArgumentsOptional)Activator.CreateInstance(typeof(T), this);
        }

        public abstract class ArgumentsOptional
        {
            private readonly ArgumentsBase _Arguments;

            public abstract void Load(ArraySegment<string> args);

            protected ArgumentsOptional(ArgumentsBase arguments)
            {
                _Arguments = arguments;
            }

            protected InvalidAppStateException Invalid(String message)
            {
                return _Arguments.Invalid(message);
            }

            protected T CreateOptional<T>() where T : ArgumentsOptional
            {
                return (T)Activator.CreateInstance(typeof(T), _Arguments);
            }
        }


        public abstract class ArgumentsSection : ArgumentsOptional
        {
            public abstract Task StartSection();

            protected ArgumentsSection(ArgumentsBase arguments) : base(arguments)
            { }
        }

        public abstract class ArgumentsSection<TSection> : ArgumentsSection
                                                                where TSection : ProgramSection, new()
        {
            protected ArgumentsSection(ArgumentsBase arguments) : base(arguments)
            { }

            /// <summary>
            /// Creates a new TSection on each call and hands it this section as its arguments.
            /// </summary>
            public sealed override Task StartSection()
                => new TSection().Start(this);
        }
    }
}
