using System;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.Interop;

/// <summary>
/// Native structures, enumerations and constants shared by the Win32 declarations of this assembly.
/// </summary>
public static class Global {
    public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

    public const uint IO_REPARSE_TAG_MOUNT_POINT = 0xA0000003;
    public const uint IO_REPARSE_TAG_SYMLINK = 0xA000000C;
    public const uint FSCTL_GET_REPARSE_POINT = 0x900A8;
    public const uint FSCTL_DELETE_REPARSE_POINT = 0x900AC;

    [Flags]
    public enum FinalPathFlags : uint {
        NONE = 0x0,
        FILE_NAME_OPENED = 0x8,
        VOLUME_NAME_GUID = 0x1,
        VOLUME_NAME_NT = 0x2,
        VOLUME_NAME_NONE = 0x4
    }

    public enum NTSTATUS : uint {
        SUCCESS = 0x00000000,
        BUFFER_OVERFLOW = 0x80000005,
        INFO_LENGTH_MISMATCH = 0xC0000004,
        ACCESS_DENIED = 0xC0000022,
        BUFFER_TOO_SMALL = 0xC0000023
    }

    public enum SYSTEM_INFORMATION_CLASS : uint {
        SystemHandleInformation = 16
    }

    public enum OBJECT_INFORMATION_CLASS : uint {
        BasicInformation = 0,
        NameInformation = 1,
        TypeInformation = 2
    }

    [Flags]
    public enum ACCESS_MASK : uint {
        DELETE = 0x00010000,
        READ_CONTROL = 0x00020000,
        WRITE_DAC = 0x00040000,
        WRITE_OWNER = 0x00080000,
        SYNCHRONIZE = 0x00100000,
        STANDARD_RIGHTS_ALL = 0x001F0000,
        SPECIFIC_RIGHTS_ALL = 0x0000FFFF,
        GENERIC_ALL = 0x10000000,
        GENERIC_EXECUTE = 0x20000000,
        GENERIC_WRITE = 0x40000000,
        GENERIC_READ = 0x80000000
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEM_HANDLE {
        public uint ProcessID;
        public byte ObjectTypeNumber;
        public byte Flags;
        public ushort Handle;
        public IntPtr Object_Pointer;
        public ACCESS_MASK GrantedAccess;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEM_HANDLE_INFO {
        public IntPtr HandleCount;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct UNICODE_STRING {
        public ushort Length;
        public ushort MaximumLength;
        public IntPtr Buffer;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct OBJECT_BASIC_INFORMATION {
        public uint Attributes;
        public ACCESS_MASK GrantedAccess;
        public uint HandleCount;
        public uint PointerCount;
        public uint PagedPoolUsage;
        public uint NonPagedPoolUsage;
        public uint Reserved1;
        public uint Reserved2;
        public uint Reserved3;
        public uint NameInformationLength;
        public uint TypeInformationLength;
        public uint SecurityDescriptorLength;
        public long CreateTime;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct OBJECT_NAME_INFORMATION {
        public UNICODE_STRING Name;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct GENERIC_MAPPING {
        public uint GenericRead;
        public uint GenericWrite;
        public uint GenericExecute;
        public uint GenericAll;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct OBJECT_TYPE_INFORMATION {
        public UNICODE_STRING Name;
        public uint TotalNumberOfObjects;
        public uint TotalNumberOfHandles;
        public uint TotalPagedPoolUsage;
        public uint TotalNonPagedPoolUsage;
        public uint TotalNamePoolUsage;
        public uint TotalHandleTableUsage;
        public uint HighWaterNumberOfObjects;
        public uint HighWaterNumberOfHandles;
        public uint HighWaterPagedPoolUsage;
        public uint HighWaterNonPagedPoolUsage;
        public uint HighWaterNamePoolUsage;
        public uint HighWaterHandleTableUsage;
        public uint InvalidAttributes;
        public GENERIC_MAPPING GenericMapping;
        public uint ValidAccess;
        public byte SecurityRequired;
        public byte MaintainHandleCount;
        public ushort MaintainTypeList;
        public uint PoolType;
        public uint PagedPoolUsage;
        public uint NonPagedPoolUsage;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct REPARSE_DATA_BUFFER {
        public uint ReparseTag;
        public ushort ReparseDataLength;
        public ushort Reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        public byte[] PathBuffer;
    }

    public enum SECURITY_IMPERSONATION_LEVEL {
        SecurityAnonymous = 0,
        SecurityIdentification = 1,
        SecurityImpersonation = 2,
        SecurityDelegation = 3
    }

    [Flags]
    public enum STARTF : uint {
        STARTF_USESHOWWINDOW = 0x00000001
    }

    public enum TOKEN_TYPE {
        TokenPrimary = 1,
        TokenImpersonation = 2
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_ATTRIBUTES {
        public int nLength;
        public IntPtr lpSecurityDescriptor;
        public bool bInheritHandle;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct STARTUPINFO {
        public int cb;
        public string lpReserved;
        public string lpDesktop;
        public string lpTitle;
        public uint dwX;
        public uint dwY;
        public uint dwXSize;
        public uint dwYSize;
        public uint dwXCountChars;
        public uint dwYCountChars;
        public uint dwFillAttribute;
        public uint dwFlags;
        public short wShowWindow;
        public short cbReserved2;
        public IntPtr lpReserved2;
        public IntPtr hStdInput;
        public IntPtr hStdOutput;
        public IntPtr hStdError;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PROCESS_INFORMATION {
        public IntPtr hProcess;
        public IntPtr hThread;
        public uint dwProcessId;
        public uint dwThreadId;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct QUERY_SERVICE_CONFIG {
        public uint dwServiceType;
        public uint dwStartType;
        public uint dwErrorControl;
        public string lpBinaryPathName;
        public string lpLoadOrderGroup;
        public uint dwTagId;
        public string lpDependencies;
        public string lpServiceStartName;
        public string lpDisplayName;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SERVICE_STATUS {
        public uint dwServiceType;
        public uint dwCurrentState;
        public uint dwControlsAccepted;
        public uint dwWin32ExitCode;
        public uint dwServiceSpecificExitCode;
        public uint dwCheckPoint;
        public uint dwWaitHint;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LUID {
        public uint LowPart;
        public int HighPart;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LUID_AND_ATTRIBUTES {
        public LUID Luid;
        public uint Attributes;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TOKEN_PRIVILEGES {
        public uint PrivilegeCount;
        public LUID_AND_ATTRIBUTES Privileges;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FILETIME {
        public int dwLowDateTime;
        public int dwHighDateTime;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WINTRUST_FILE_INFO {
        public int cbStruct;
        public IntPtr pcwszFilePath;
        public IntPtr hFile;
        public IntPtr pgKnownSubject;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WINTRUST_SIGNATURE_SETTINGS {
        public int cbStruct;
        public int dwIndex;
        public int dwFlags;
        public int cSecondarySigs;
        public int dwVerifiedSigIndex;
        public IntPtr pCryptoPolicy;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WINTRUST_DATA {
        public int cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public int dwUIChoice;
        public int fdwRevocationChecks;
        public int dwUnionChoice;
        public IntPtr pFile;
        public int dwStateAction;
        public IntPtr hWVTStateData;
        public IntPtr pwszURLReference;
        public int dwProvFlags;
        public int dwUIContext;
        public IntPtr pSignatureSettings;
    }

    /// <summary>Leading fields of the provider data, up to the verification system time.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CRYPT_PROVIDER_DATA {
        public int cbStruct;
        public IntPtr pWintrustData;
        public bool fOpenedFile;
        public IntPtr hWndParent;
        public IntPtr pgActionID;
        public IntPtr hProv;
        public int dwError;
        public int dwRegSecuritySettings;
        public int dwRegPolicySettings;
        public IntPtr psPfns;
        public int cdwTrustStepErrors;
        public IntPtr padwTrustStepErrors;
        public int chStores;
        public IntPtr pahStores;
        public int dwEncoding;
        public IntPtr hMsg;
        public int csSigners;
        public IntPtr pasSigners;
        public int csProvPrivData;
        public IntPtr pasProvPrivData;
        public int dwSubjectChoice;
        public IntPtr pPDSip;
        public IntPtr pszUsageOID;
        public bool fRecallWithState;
        public FILETIME sftSystemTime;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CRYPT_PROVIDER_SGNR {
        public int cbStruct;
        public FILETIME sftVerifyAsOf;
        public int csCertChain;
        public IntPtr pasCertChain;
        public int dwSignerType;
        public IntPtr psSigner;
        public int dwError;
        public int csCounterSigners;
        public IntPtr pasCounterSigners;
        public IntPtr pChainContext;
    }

    /// <summary>Leading fields of a chain certificate entry.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CRYPT_PROVIDER_CERT {
        public int cbStruct;
        public IntPtr pCert;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CRYPTOAPI_BLOB {
        public int cbData;
        public IntPtr pbData;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CRYPT_ALGORITHM_IDENTIFIER {
        public IntPtr pszObjId;
        public CRYPTOAPI_BLOB Parameters;
    }

    /// <summary>Leading fields of the signer information, up to the hash algorithm.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CMSG_SIGNER_INFO {
        public int dwVersion;
        public CRYPTOAPI_BLOB Issuer;
        public CRYPTOAPI_BLOB SerialNumber;
        public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
    }
}
