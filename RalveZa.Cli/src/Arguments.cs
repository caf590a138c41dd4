/*
 * Turns the raw command-line arguments into one CommandInfo. ParseCommands checks and maps each
 * argument, glues pieces that start with '.' onto the previous argument and rejects duplicates.
 * SplitArgs then cuts the list into groups that each begin with a '/' command, and GetCommandInfo
 * turns the one allowed group into a command name plus a dictionary of lower-cased options. Every
 * syntax problem is reported by throwing, so a returned list holds exactly one entry.
 */
using System.Collections.Generic;
using System.Linq;
using RalveZa.Cli.Exceptions;

namespace RalveZa.Cli
{
    /// <summary>
    /// Class Arguments
    /// </summary>
    static internal class Arguments
    {
        /// <summary>
        /// Command identifier, identify a string is a command.
        /// </summary>
        private const string COMMAND_IDENTIFIER = "/";

        /// <summary>
        /// Option identifier, identify a string is an option.
        /// </summary>
        private const string OPTION_IDENTIFIER = "-";

        /// <summary>
        /// An argument containing any of these characters is rejected before mapping or any other
        /// check.
        /// </summary>
        private static readonly char[] INVALID_CHARACTERS = new char[] { '*', '?', '<', '>', '|' };

        /// <summary>
        /// parse commands provided by user
        /// </summary>
        /// <param name="args">arguments provided by user</param>
        public static List<CommandInfo> ParseCommands(string[] args)
        {
            var arguments = new List<string>();
            foreach (string arg in args)
            {
                if (arg.IndexOfAny(INVALID_CHARACTERS) >= 0)
                {
                    throw new InvalidCommandSyntaxException("Invalid characters (" + new string(INVALID_CHARACTERS) + ") are found in Argument " + arg + ".");
                }

                // The mapping runs before the gluing and duplicate checks, so both checks see the
                // mapped text.
                string pArg = CliContractMapping.PreProcessNameMapping(arg);
                // A piece starting with "." is glued onto the previous argument; as the very first
                // argument it stands alone and is rejected below as not starting with '/'.
                if (pArg.StartsWith(".") && arguments.Count > 0)
                {
                    // If mapping leaves the pieces unchanged, [/get, -a, .b] becomes [/get, -a.b].
                    arguments[arguments.Count - 1] += pArg;
                }
                else
                {
                    // This is an exact, case-sensitive match against entries that may already be
                    // glued. Options that differ only in case pass here and are caught later in
                    // GetCommandInfo.
                    if (arguments.Contains(pArg))
                    {
                        throw new InvalidCommandSyntaxException("Argument " + pArg + " is provided more than once.");
                    }

                    arguments.Add(pArg);
                }
            }

            //No command is provided.
            if (0 == arguments.Count)
            {
                throw new NoCommandProvidedException();
            }

            if (!arguments[0].StartsWith(COMMAND_IDENTIFIER))
            {
                throw new InvalidCommandSyntaxException("The first argument is not started with '/'.");
            }

            // Each group starts at an argument beginning with '/'. The first argument was just
            // checked to be one, so there is at least one group.
            var splitedArgs = SplitArgs(arguments.ToArray(), COMMAND_IDENTIFIER);

            if (splitedArgs.Count > 1)
            {
                throw new InvalidCommandSyntaxException("Multiple commands are not supported.");
            }

            // Only one group can reach this line, so the list holds a single CommandInfo.
            return splitedArgs.Select(GetCommandInfo).ToList();
        }

        private static CommandInfo GetCommandInfo(string[] cmdData)
        {
            var commandInfo = new CommandInfo();
            if (!cmdData[0].StartsWith("/"))
            {
                throw new InvalidCommandSyntaxException("The first argument is not started with '/'.");
            }
            // The command name is everything after the leading '/', kept in the case it was given.
            commandInfo.Command = cmdData[0].Substring(1);

            //if nothing more found after first command, means arguments only contains one command
            if (cmdData.Length == 1)
            {
                // CommandOption stays null here, which CommandOptionRule.Verify and the commands'
                // GetCommandAction treat as no options.
                return commandInfo;
            }

            var options = cmdData.Skip(1).ToList();
            if (!options.All(x => x.StartsWith("-")))
            {
                throw new InvalidOptionSyntaxException("All arguments shall start with '-' for the options.");
            }

            commandInfo.CommandOption = new Dictionary<string, string>();
            // Splitting on '=' gives one part for a flag and two parts for -type=x. The input
            // -type= gives an empty second part, which is stored as an empty string, not null.
            foreach (var option in options.Select(option => option.Split('=')))
            {
                if (option.Length > 2)
                {
                    throw new InvalidOptionSyntaxException("Arguments shall not contain more than one '='");
                }

                //removing '-' prefix
                var op = option[0].Substring(1);
                // Keys are lower-cased, so -Type followed by -type counts as a repeat and throws.
                if (!commandInfo.CommandOption.ContainsKey(op.ToLowerInvariant()))
                {
                    //if it is a flag (option with no "=[value]" part) store null as the value
                    commandInfo.CommandOption.Add(op.ToLowerInvariant(), option.Length == 1 ? null : option[1]);
                }
                else
                {
                    throw new InvalidOptionSyntaxException("Option " + op + " is provided more than once.");
                }
            }

            return commandInfo;
        }

        private static List<string[]> SplitArgs(string[] givenArgs, string splitChar)
        {
            var result = new List<string[]>();

            // Collects the position of each argument starting with splitChar, for example [/get,
            // -a, /x, -b] gives [0, 2].
            var cmdIndices = givenArgs.Select((value, index) => value.StartsWith(splitChar) ? index : -1).Where(index => index != -1).ToArray();
            var tempArgs = givenArgs;

            for (int i = 0; i < cmdIndices.Length; i++)
            {
                if (i + 1 < cmdIndices.Length)
                {
                    // len is the size of the current group, the distance to the next command
                    // index. With [0, 2] it is 2, which takes [/get, -a].
                    int len = cmdIndices[i + 1] - cmdIndices[i];
                    result.Add(tempArgs.Take(len).ToArray());
                    // Dropping the taken group leaves tempArgs starting at the next command, so
                    // Take(len) reads from the front each time.
                    tempArgs = RemoveElements(tempArgs, 0, len);
                }
                else
                {
                    // The last group is whatever remains, in the example [/x, -b].
                    result.Add(tempArgs);
                }
            }

            return result;
        }

        private static string[] RemoveElements(string[] args, int startIndex, int length)
        {
            // With startIndex 0 and a positive length, as SplitArgs passes, nothing before the
            // start is kept and the result is the array after the first length items.
            return length <= 0
                ? args.TakeWhile((x, ind) => ind < startIndex + length + 1).Concat(args.Skip(startIndex + 1)).ToArray()
                : args.TakeWhile((x, ind) => ind < startIndex).Concat(args.Skip(startIndex + length)).ToArray();
        }
    }
}
