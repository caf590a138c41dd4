using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Torritix.Obviria.FrameworkCore.Storage;
using Torritix.Enterprise.Client.Framework.Client;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using RalveZa.Cli.Exceptions;
using RalveZa.Endpoint;

namespace RalveZa.Cli
{
    /// <summary>
    /// Abstract class BaseAction, implement interface ICommandAction. Is the base class for all option action class.
    /// Derived class are AppPerformanceCommand.RestoreToDefaultAction,
    /// ConfigureCommand.SetAction, ConfigureCommand.ResetAction,
    /// GetCommand.GetHealthCheckAction, GetCommand.TorritixSmartPowerAction, GetCommand.PlugInAction
    /// </summary>
    abstract internal class BaseAction : ICommandAction
    {
        /// <summary>
        /// Guid for storing import/export .json files.
        /// </summary>
        private static readonly object guid = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\TORRITIX\\RalveZa\\DataFolderName", string.Empty);

        /// <summary>
        /// Path for storing import/export .json files.
        /// </summary>
        public static readonly string ImportExportPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), guid.ToString(), @"RalveZa", "ImportExport") + Path.DirectorySeparatorChar;

        /// <summary>
        /// This can be null when the constructor is called with no argument. Help() would then
        /// throw, and Verify overrides must not use it.
        /// </summary>
        protected readonly CommandOptionRule CommandOptionRule;

        /// <summary>
        /// ParameterArray, will be use to pass the parameter needed for the request to plugin
        /// </summary>
        protected object[] ParameterArray;

        /// <summary>
        /// Main routine, calling the request.
        /// </summary>
        /// <returns></returns>
        public abstract ReturnCodes DoAction();

        /// <summary>
        /// Verify if the options and its value in commandOptions are recognized valid options.
        /// </summary>
        /// <param name="commandOptions">options and their values</param>
        /// <returns></returns>
        public abstract bool Verify(IReadOnlyDictionary<string, string> commandOptions);

        /// <summary>
        /// Print the right format of options user input.
        /// </summary>
        /// <returns></returns>
        public virtual string Help()
        {
            // Throws if the action was built without a rule.
            return CommandOptionRule.GetHelpString();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="commandOptionRule">command option rule used to verify the options and its values are right</param>
        protected BaseAction(CommandOptionRule commandOptionRule = null)
        {
            CommandOptionRule = commandOptionRule;
        }

        /// <summary>
        /// Make string item, mainly modify them for friendly display.
        /// </summary>
        /// <param name="stringItem">Input strings</param>
        /// <returns></returns>
        protected static string StringItemBuilder(string stringItem)
        {
            // Remove last part of Reason: xxx message.
            stringItem = Regex.Replace(stringItem, @"\s{3}Reason:\s(?<invariantReason>[\s\S]*?)[(][\s\S]*?[)]", "   Reason: ${invariantReason}", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return stringItem;
        }

        /// <summary>
        /// Handle the response from plugin, print out the result.
        /// </summary>
        /// <param name="result">Response from plugin</param>
        /// <returns></returns>
        /// <exception cref="UnsupportedSettingException">
        /// Unsupported setting custom exception, exception does not set the exit code
        /// </exception>
        /// <remarks>Result from plugin will be: Array, SettingItem or bool, except cases that we return <c>ReturnCodes.Failure</c> directly</remarks>
        protected static ReturnCodes HandleResultFromPlugins(string contractName, object result)
        {
            // Strings are IEnumerable too, so they are excluded here to avoid printing them one
            // character at a time.
            if (result is IEnumerable && !(result is string))
            {
                int i = 0;
                foreach (var obj in (result as IEnumerable))
                {
                    string resultString;

                    if (obj is SettingsItem)
                    {
                        // SettingsItem has its own formatting; other types go through their
                        // TypeConverter and the Reason cleanup.
                        resultString = ConvertSettingsItem.ToString(obj as SettingsItem);
                    }
                    else
                    {
                        // ConvertToString can return null, so "null" is printed in its place;
                        // items in the collection are assumed to be non-null, because
                        // obj.GetType() would throw on a null.
                        resultString = TypeDescriptor.GetConverter(obj.GetType()).ConvertToString(obj) ?? "null";
                        resultString = StringItemBuilder(resultString);
                    }

                    // Empty renderings are skipped and do not use up an index, so the numbering
                    // stays consecutive.
                    if (!string.IsNullOrEmpty(resultString))
                    {
                        Console.Write(i++);
                        Console.Write(":");

                        //if it is a multi-line string, Print it after an line break.
                        //doesn't really matter for now, since we're not expecting any IEnumerable results
                        //to contain anything but SettingsItems, so they will always get passed to ConvertSettingsItem.ToString.
                        if (resultString.Contains(Environment.NewLine))
                        {
                            Console.WriteLine();
                            Console.WriteLine(resultString);
                        }
                        else
                        {
                            Console.Write(" ");
                            Console.WriteLine(resultString);
                        }
                    }
                }

                // If an ISettings query printed nothing, it is reported as an unsupported setting;
                // this throws instead of returning an exit code.
                if (contractName == "ISettings" && i == 0)
                {
                    throw new UnsupportedSettingException("The setting name(s) may be invalid or not present at this time because the parent feature has been disabled.");
                }
            }
            else if (result != null)
            {
                //single results need to be handled here.. but we don't know what they are for sure.. check types.
                string resultString;
                if (result is SettingsItem)
                {
                    resultString = ConvertSettingsItem.ToString(result as SettingsItem);
                }
                else
                {
                    resultString = TypeDescriptor.GetConverter(result.GetType()).ConvertToString(result) ?? "null";
                    resultString = StringItemBuilder(resultString);
                }
                Console.WriteLine(resultString);
            }

            // This runs after printing, so the output appears even when the exit code is a
            // failure. A null result reaches none of these cases and counts as success.
            switch (result)
            {
                // This constant pattern matches only a boxed bool false; a true result counts as
                // success.
                case false:
                case FailResult _:
                case FailChangeResult _:
                case CancelChangeResult _:
                    return ReturnCodes.Failure;

                case ReadOnlyChangeResult _:
                    return ReturnCodes.FailedToConfigureReadOnlySetting;

                case SuccessChangeResult successChangeResult:
                    // Any success state other than RebootRequired falls through to Success.
                    if (successChangeResult.State == ValueSetState.RebootRequired)
                    {
                        return ReturnCodes.RebootRequired;
                    }

                    break;
            }

            //All other results are successes.
            return ReturnCodes.Success;
        }

        /// <summary>
        /// Get MethodInfo for a given methodName value within a given Contract type or its interfaces.
        /// </summary>
        /// <param name="contractType">Contract type</param>
        /// <param name="methodName">Method name</param>
        /// <param name="parameterCount">Index of method param array</param>
        /// <returns></returns>
        protected static MethodInfo GetContractMethod(Type contractType, string methodName, int parameterCount)
        {
            // Methods are searched on the contract type and all of its inherited interfaces,
            // because GetMethods on an interface does not return members it inherits from other
            // interfaces.
            var methods = new[] { contractType }.Concat(contractType.GetInterfaces())
                .SelectMany(item => item.GetMethods(),
                    (item, subItem) => new { subItem })
                .Select(t => t.subItem);

            // Overloads are told apart only by parameter count; if two overloads have the same
            // count, the first one found is used.
            var contractMethod = methods.Where(method => method.Name == methodName && method.GetParameters().Length == parameterCount).FirstOrDefault();
            if (contractMethod != null)
            {
                return contractMethod;
            }

            // An exception with no message is thrown when no method matches the name and count.
            throw new InvalidOptionSyntaxException();
        }

        /// <summary>
        /// Get specific contract from router by passing the contractName, with reflection get the contract type and with given methodName find the 
        /// method user request and pass the parameterArray to contract to conduct the action.
        /// </summary>
        /// <param name="contractName">contract name, which one will be use to fetch the contract}</param>
        /// <param name="methodName">method name</param>
        /// <param name="parameterArray">parameter list</param>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        protected static object InvokeContractMethod(string contractName, string methodName, params object[] parameterArray)
        {
            // Point to router
            var router = new CommandRouterClient(RalveZaCommandRouterId.System, AutoActivate.None);

            // Get agent interface
            Type contractType = ContractManager.GetContract(contractName);

            // Find the interface method
            MethodInfo contractMethod = GetContractMethod(contractType, methodName, parameterArray.Length);

            // Connect to the router
            var assemblyName = Assembly.GetExecutingAssembly().GetName();
            // The component returned by the router is expected to implement contractType so the
            // reflected MethodInfo can be invoked on it.
            var component = router.Create(new ClientInfo(assemblyName.Name, assemblyName.Version), contractType);

            //Invoke the method
            return contractMethod.Invoke(component, parameterArray);
        }

        /// <summary>
        /// Use the parameter passed in and handle it to the correct currency following its logic and get response.
        /// </summary>
        /// <param name="contractName">Contract name</param>
        /// <param name="methodName">Method name</param>
        /// <param name="parameterArray"><c>Array</c>, will be use to pass the parameter needed for the request to plugin</param>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        protected static ReturnCodes Invoke(string contractName, string methodName, object[] parameterArray)
        {
            // Any exception thrown by the contract method comes through reflection wrapped in a
            // TargetInvocationException.
            var result = InvokeContractMethod(contractName, methodName, parameterArray);
            return HandleResultFromPlugins(contractName, result);
        }

        /// <summary>
        /// Verify if the file is either valid or not.
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <returns></returns>
        public static bool IsValidFileName(string fileName)
        {
            // Check to see if the file name is not empty, and their aren't any invalid file name characters.
            return !String.IsNullOrEmpty(fileName) && !new Regex("[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]").IsMatch(fileName);
        }
    }
}
