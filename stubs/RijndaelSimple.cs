// STAND-IN that always refuses: QUATEVIA.API.PP.MCO.DATIM.UTILS.RijndaelSimple (shared/DESIGN.md,
// section 7). The DATIM rules are kept enciphered in the reference kit (rules.cyp) and deciphered
// with the licence key, whose value in the program is a placeholder. No decoder is written and no
// key is made: decipherRules throws, so a DATIM run stops at frDalia.RecupTDATIM with "Problème dans
// la récupération des règles DATIM".
using System;

namespace QUATEVIA.API.PP.MCO.DATIM.UTILS
{
    public class RijndaelSimple
    {
        public string decipherRules(string sKey, string sCipherText)
        {
            throw new NotSupportedException("Déchiffrement des règles DATIM non disponible (licence)");
        }
    }
}
