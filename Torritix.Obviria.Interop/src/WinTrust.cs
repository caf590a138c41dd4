using System.Runtime.InteropServices;

using sb = System.Text.StringBuilder;
using ss = System.String;
using b = System.Boolean;
using h = System.IntPtr;
using dw = System.UInt32;
using w = System.UInt16;
using i = System.Int32;
using sdw = System.Int32;
using ulong_ptr = System.UIntPtr;

namespace Torritix.Obviria.Interop;

/// <summary>
/// Code-signature trust checks. WinVerifyTrust returns zero when the file is trusted, and any other
/// value is an error code.
/// </summary>
public static class WinTrust {
    [DllImport("wintrust.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern i WinVerifyTrust(h hWnd, h pgActionID, h pWVTData);

    [DllImport("wintrust.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern h WTHelperProvDataFromStateData(h hStateData);

    [DllImport("wintrust.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern h WTHelperGetProvSignerFromChain(h pProvData, i idxSigner, b fCounterSigner, i idxCounterSigner);

    [DllImport("wintrust.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern h WTHelperGetProvCertFromChain(h pSgnr, i idxCert);
}
