/*
 * Status codes such as those SetPeakShift returns. A member without a value counts up from the one
 * before it, so InvalidInterfaceBuffer is 0xFC and InterfaceFunctionNotSupported is 0xFFFFFFFE.
 */
namespace Torritix.UUE.CoreCommon.Power.Models;

public enum Error : uint
{
    NoError = 0,
    InvalidService,
    ChargingModeNotSupported = 0xFB,
    InvalidInterfaceBuffer,
    NullInterfaceBuffer,
    InvalidBatteryNumber,
    MemoryAllocationError,
    Unknown,
    SmbiosTokenNotFound = 0x101,
    InterfaceBufferTooSmall = 0xFFFFFFFA,
    InterfaceBufferFormatError,
    InterfaceNotExecuted = 0xFFFFFFFD,
    InterfaceFunctionNotSupported,
    InterfaceError = 0xFFFFFFFF
};
