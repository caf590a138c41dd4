/*
 * Runs BIOS commands through one helper. Each public method builds a command object, and
 * ExecuteDACommand marshals it, calls the native interface with the command's class and selector,
 * and parses the reply back into that same object. Callers then check two layers: the transport
 * result from the helper and the Status the command set while parsing. Failures are logged and
 * returned as null, false or the unknown charging mode rather than thrown.
 */
using System;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.BiosIntf;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManager.SMBios
{
    internal sealed class DACallInterface : IDACallInterface
    {
        internal delegate BiosIntfStatus ExecuteDACIReturns(ushort cbClass, ushort cbSelector, ref MarshalBiosData biosData);

        static readonly ILog _Logger = LogManager.GetLogger(typeof(DACallInterface));

        /// <summary>
        /// Through this delegate the helper invokes BiosIntfAgent.ExecuteDACI from a single field,
        /// and the two trailing arguments are fixed for every command.
        /// </summary>
        readonly ExecuteDACIReturns _ExecuteDACI = (ushort cbClass, ushort cbSelect, ref MarshalBiosData data) => BiosIntfAgent.ExecuteDACI(cbClass, cbSelect, ref data, "", 0);

        public ThermalTable GetUserSelectableThermalTable()
        {
            IDACommandData commandData = new ThermalTable { Type = ThermalTableCommandType.Get };

            if (!ExecuteDACommand(ref commandData))
            {
                _Logger.Error(@"GetUserSelectableThermalTable: Unable to execute DA Thermal Table command");
                return null;
            }

            // A successful transport can still carry a BIOS error code, which ThermalTable's
            // parsing stores in Status.
            if (commandData.Status != CommandReturnCode.NoError)
            {
                _Logger.Error(@"GetUserSelectableThermalTable: Unable to retrieve USTT information");
                return null;
            }

            // The object was created as a ThermalTable, so this cast yields it, now holding the
            // parsed modes.
            return commandData as ThermalTable;
        }

        public bool SetUserSelectableThermalTable(ThermalMode thermalMode)
        {
            IDACommandData commandData = new ThermalTable { Type = ThermalTableCommandType.Set, ThermalMode = thermalMode };

            if (!ExecuteDACommand(ref commandData))
            {
                _Logger.Error(@"SetUserSelectableThermalTable: Unable to execute DA command");
                return false;
            }

            if (commandData.Status != CommandReturnCode.NoError)
            {
                _Logger.Error(@"SetUserSelectableThermalTable: Unable to set USTT.");
                return false;
            }

            return true;
        }


        public ChargingModes GetChargeMode()
        {
            IDACommandData commandData = new ChargeModeTable { Type = ChargeModeTable.ChargeModeTableCommandType.Get };

            if (!ExecuteDACommand(ref commandData))
            {
                _Logger.Error(@"GetChargeMode: Unable to execute DA GetChargeMode command");
                // Both failure paths return the same unknown sentinel, so callers cannot tell a
                // transport failure from a BIOS error.
                return (ChargingModes)Behaviour.ChargingModeUnKnown;
            }

            if (commandData.Status != CommandReturnCode.NoError)
            {
                _Logger.Error(@"GetUserSelectableThermalTable: Unable to retrieve GetChargeMode information");
                return (ChargingModes)Behaviour.ChargingModeUnKnown;
            }

            // The cast holds because commandData was built as a ChargeModeTable; ChargeMode now
            // carries the value parsed from the reply.
            return ((ChargeModeTable)commandData).ChargeMode;
        }

        /// <summary>
        /// Only the mode is assigned here; NewStartChargeLimit and NewStopChargeLimit keep their
        /// default of 0 and are sent with it.
        /// </summary>
        public bool SetChargeMode(ChargingModes thermalMode)
        {
            IDACommandData commandData = new ChargeModeTable { Type = ChargeModeTable.ChargeModeTableCommandType.Set, ChargeMode = thermalMode  };

            if (!ExecuteDACommand(ref commandData))
            {
                _Logger.Error(@"SetUserSelectableThermalTable: Unable to execute DA chargeModeTable command");
                return false;
            }

            if (commandData.Status != CommandReturnCode.NoError)
            {
                _Logger.Error(@"SetUserSelectableThermalTable: Unable to set chargeModeTable.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parsing changes the object the caller holds, so after a true return the caller reads
        /// results from it.
        /// </summary>
        private bool ExecuteDACommand(ref IDACommandData commandData)
        {
            try
            {
                MarshalBiosData biosData = commandData.AsBiosData();

                // Parsing runs only when the native call reports success; on any other status the
                // command object keeps its initial Status and the method returns false.
                if (_ExecuteDACI(commandData.DAClass, commandData.DASelector, ref biosData) == BiosIntfStatus.BIOSINTF_SUCCESS)
                {
                    commandData.ParseBiosData(biosData);

                    return true;
                }
            }
            catch (Exception e)
            {
                // Exceptions from marshalling, the native call or parsing are logged here and
                // reported as false, just like a non-success status.
                _Logger.Error("ExecuteDACommand: Failed to execute command ", e);
            }

            return false;
        }
    }
}
