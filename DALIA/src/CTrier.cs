/*
 * Exposes the native cdecl routine trific from trific.dll through one instance method that
 * forwards the file name and returns its result and both 64-bit counts unchanged.
 */
using System;
using System.Runtime.InteropServices;

public class CTrier
{
    [DllImport("trific.dll", EntryPoint="trific", CallingConvention=CallingConvention.Cdecl)]
    static extern int trific(string sNomFicSSP, out UInt64 dNbLigTT, out UInt64 dNbLigFilt);

    public int LanceTri(string sNomFicSSP, out UInt64 dNbLigTT, out UInt64 dNbLigFilt)
    {
        return trific(sNomFicSSP, out dNbLigTT, out dNbLigFilt);
    }
}
