/*
 * Reads the BIOS user-selectable thermal table through the DA call interface.
 * GetUserSelectableThermalTable builds a ThermalTable get command, and ExecuteDACommand converts
 * it to BIOS data and sends it with the table's class and selector through the _ExecuteDACI
 * delegate. The command object then parses the reply into its own fields and status. A caller gets
 * null whenever the call throws, the agent reports failure, or the parsed status is not Success.
 */
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.BiosIntf;
using System;

namespace ModularDeploymentValidator.SMBios
{
    /// <summary>
    /// Provides access to the DA call interface.
    /// </summary>
    /// <seealso cref="IDACallInterface" />
    internal sealed class DACallInterface : IDACallInterface
    {
        /// <summary>
        /// Returns the same ThermalTable object that was sent, filled in by ParseBiosData.
        /// ParseBiosData sets the status to InvalidInterfaceBuffer for out-of-range mode bytes, so
        /// such a reply also yields null here.
        /// </summary>
        public ThermalTable GetUserSelectableThermalTable()
        {
            IDACommandData commandData = new ThermalTable
            {
                Type = ThermalTableCommandType.Get,
            };

            if (!ExecuteDACommand(ref commandData))
            {
                _Logger.Debug($"{nameof(GetUserSelectableThermalTable)}: Unable to execute DA Thermal Table command");
                return null;
            }

            if (commandData.Status != CommandReturnCode.Success)
            {
                _Logger.Debug($"{nameof(GetUserSelectableThermalTable)}: Unable to retrieve USTT information");
                return null;
            }

            return commandData as ThermalTable;
        }
        #region Private Members

        #region Helper Methods

        /// <summary>
        /// The reply is parsed into commandData only when the agent returns BiosIntfStatus.Success;
        /// a failure status or any exception gives false, and exceptions are also logged.
        /// </summary>
        private bool ExecuteDACommand(ref IDACommandData commandData)
        {
            try
            {
                var biosData = commandData.AsBiosData();
                if (_ExecuteDACI(commandData.DAClass, commandData.DASelector, ref biosData) == BiosIntfStatus.Success)
                {
                    commandData.ParseBiosData(biosData);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(ExecuteDACommand)}: Failed to execute command ", ex);
                return false;
            }
        }

        #endregion

        #endregion

        #region Private Fields

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(DACallInterface));
        /// <summary>
        /// An instance field bound to BiosIntfAgent.ExecuteDACI that passes fixed password
        /// arguments along with the caller's class, selector and data.
        /// </summary>
        private readonly ExecuteDACIReturns _ExecuteDACI = (ushort cbClass, ushort cbSelector, ref MarshalBiosData biosData) => BiosIntfAgent.ExecuteDACI(cbClass, cbSelector, ref biosData, string.Empty, PwdType.NONE);

        internal delegate BiosIntfStatus ExecuteDACIReturns(ushort cbClass, ushort cbSelector, ref MarshalBiosData biosData);

        #endregion
    }
}
