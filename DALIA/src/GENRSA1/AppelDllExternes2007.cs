using System.Runtime.InteropServices;
using System;

namespace GENRSA1
{
    /// <summary>
    /// Classe permettant d'appeler la dll genrsa2007.dll
    /// </summary>
    public class AppelDllExternes2007
    {
        /// <summary>
        /// Stdcall entry point; the DLL must be found on the standard DLL search path at first
        /// call.
        /// </summary>
        [DllImport("genrsa2007.dll", EntryPoint="genrsa", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int genrsa(string ficEntree, string ficSortie, int chainage, string ficDiff, string ficLog, string dirTab, string ficUM, int statut, string verGenrsa, string ficTra);

        /// <summary>
        /// méthode permettant d'appeler la dll genrsa2007.dll
        /// </summary>
        /// <param name="ficEntree"></param>
        /// <param name="ficSortie"></param>
        /// <param name="chainage"></param>
        /// <param name="ficDiff"></param>
        /// <param name="ficLog"></param>
        /// <param name="dirTab"></param>
        /// <param name="ficUM"></param>
        /// <param name="statut"></param>
        /// <param name="verGenrsa"></param>
        /// <param name="ficTra"></param>
        /// <returns></returns>
        public static int goGenrsa(string ficEntree, string ficSortie, int chainage, string ficDiff, string ficLog, string dirTab, string ficUM, int statut, string verGenrsa, string ficTra)
        {
            // A load or marshalling failure is rethrown with its message only; the stack and inner
            // exception are dropped.
            try
            {
                // The native return code is passed back unchanged for the caller to interpret.
                return genrsa(ficEntree, ficSortie, chainage, ficDiff, ficLog, dirTab, ficUM, statut, verGenrsa, ficTra);
            }
            catch(Exception ex)
            {
                throw new Exception("Problème lors de l'anonymisation du fichier" + Environment.NewLine + ex.Message);
            }
        }
    }
}
