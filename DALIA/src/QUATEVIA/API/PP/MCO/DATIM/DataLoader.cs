/*
 * Loads a file of RSA records into three database tables. The file is first converted to
 * rsa_rtt.txt in the working directory. Each converted line is then split into three
 * semicolon-delimited files: one for the fixed part, one for diagnoses and one for acts. Each file
 * is handed to AccesBD for import. Rows in all three files are tied together by NOBS, the line's
 * rank in rsa_rtt.txt counted from 1. A schema.ini naming and typing each file's columns is
 * written beside them first.
 */
using System;
using System.IO;
using System.Text;
using QUATEVIA.API.PP.DATIM.RSA;
using QUATEVIA.API.PP.UTILS.BD;

namespace QUATEVIA.API.PP.MCO.DATIM
{
    /// <summary>
    /// Chargement des RSA dans T_RSA, T_DIA et T_ACT à travers leur conversion par RSA2DATIM.
    /// </summary>
    public class DataLoader
    {
        private string sConnexion;
        private string sDirTrav;

        // Champs de la partie fixe d'un RSA gardés dans T_RSA : nom, position, longueur, type Jet
        private static readonly string[] tNoms = { "FINESS", "VERSION", "INDRSA", "VERCGENRSA", "GHMGENRSA", "CRGENRSA", "SEXE", "AGE", "DUREE", "MODENT", "PROV", "MODSOR", "DEST", "NBRUM", "DP", "DR" };
        /// <summary>
        /// The four arrays are read by index together, so an entry added to one must sit at the
        /// same index in all of them; index 13, for example, takes NBRUM from characters 50 and 51
        /// as a Long.
        /// </summary>
        private static readonly int[] tPos = { 0, 9, 12, 22, 24, 30, 33, 34, 37, 41, 42, 43, 44, 50, 52, 58 };
        private static readonly int[] tLong = { 9, 3, 10, 2, 6, 3, 1, 3, 4, 1, 1, 1, 1, 2, 6, 6 };
        private static readonly string[] tTypes = { "Text", "Text", "Text", "Text", "Text", "Text", "Text", "Long", "Long", "Text", "Text", "Text", "Text", "Long", "Text", "Text" };

        public DataLoader(string sCnxString, string sRepTrav)
        {
            sConnexion = sCnxString;
            sDirTrav = sRepTrav;
        }

        /// <summary>
        /// Convertit le fichier de RSA de la version donnée ("213", "214" ou "215") en rsa_rtt.txt,
        /// puis le charge : T_RSA (NOBS = n° de ligne), T_DIA (NOBS, CODE), T_ACT (NOBS, CODE,
        /// NBOCC). Rend false quand une étape échoue.
        /// </summary>
        public bool ImporterFicExt(string sFicRSA, string sVersion, int iTypBD)
        {
            // position du nombre de DAS et longueur de la partie fixe, selon la version
            int iPosNbDas, iLongFixe;
            // Each layout's two counts fill the last 6 characters of its fixed part: 168 + 2 + 4 =
            // 174, and likewise 177 and 187. Every line is parsed with the one version given here.
            switch (sVersion)
            {
                case "213": iPosNbDas = 168; iLongFixe = 174; break;
                case "214": iPosNbDas = 171; iLongFixe = 177; break;
                case "215": iPosNbDas = 181; iLongFixe = 187; break;
                default: return false;
            }
            try
            {
                // A non-zero conversion code stops the load before any file is written here; an
                // exception from the conversion reaches the catch below and also gives false.
                if (new RSA2DATIM().tt_RSA_DATIM(sFicRSA, sDirTrav) != 0)
                {
                    return false;
                }

                // Col1 is NOBS, so the 16 fixed fields become Col2 to Col17.
                StringBuilder sbSchema = new StringBuilder("[rsa_fix.txt]\r\nFormat=Delimited(;)\r\nColNameHeader=False\r\nCol1=NOBS Long\r\n");
                for (int i = 0; i < tNoms.Length; i++)
                {
                    sbSchema.AppendFormat("Col{0}={1} {2}\r\n", i + 2, tNoms[i], tTypes[i]);
                }
                sbSchema.Append("[rsa_dia.txt]\r\nFormat=Delimited(;)\r\nColNameHeader=False\r\nCol1=NOBS Long\r\nCol2=CODE Text\r\n");
                sbSchema.Append("[rsa_act.txt]\r\nFormat=Delimited(;)\r\nColNameHeader=False\r\nCol1=NOBS Long\r\nCol2=CODE Text\r\nCol3=NBOCC Long\r\n");
                File.WriteAllText(Path.Combine(sDirTrav, "schema.ini"), sbSchema.ToString(), Encoding.Default);

                // The using blocks close and flush all four files before the imports below read
                // them.
                using (StreamReader srRtt = new StreamReader(Path.Combine(sDirTrav, "rsa_rtt.txt"), Encoding.Default))
                using (StreamWriter swFix = new StreamWriter(Path.Combine(sDirTrav, "rsa_fix.txt"), false, Encoding.Default))
                using (StreamWriter swDia = new StreamWriter(Path.Combine(sDirTrav, "rsa_dia.txt"), false, Encoding.Default))
                using (StreamWriter swAct = new StreamWriter(Path.Combine(sDirTrav, "rsa_act.txt"), false, Encoding.Default))
                {
                    string sLigne;
                    int iNobs = 0;
                    while ((sLigne = srRtt.ReadLine()) != null)
                    {
                        iNobs++;
                        StringBuilder sbFix = new StringBuilder(iNobs.ToString());
                        for (int i = 0; i < tNoms.Length; i++)
                        {
                            // A line shorter than 64 characters, the end of DR, throws here and
                            // the whole load returns false.
                            sbFix.Append(';').Append(sLigne.Substring(tPos[i], tLong[i]));
                        }
                        swFix.WriteLine(sbFix.ToString());

                        // après la partie fixe : les DAS sur 6, puis chaque acte (code sur 8, nombre sur 2)
                        int iNbDas = Convert.ToInt32(sLigne.Substring(iPosNbDas, 2));
                        int iNbAct = Convert.ToInt32(sLigne.Substring(iPosNbDas + 2, 4));
                        for (int i = 0; i < iNbDas; i++)
                        {
                            swDia.WriteLine("{0};{1}", iNobs, sLigne.Substring(iLongFixe + i * 6, 6));
                        }
                        for (int i = 0; i < iNbAct; i++)
                        {
                            // Converted acts take 10 characters each after the diagnoses: with
                            // version 214, 2 diagnoses and i = 1, the code is read at 199 and its
                            // count at 207.
                            int iPos = iLongFixe + iNbDas * 6 + i * 10;
                            swAct.WriteLine("{0};{1};{2}", iNobs, sLigne.Substring(iPos, 8), sLigne.Substring(iPos + 8, 2));
                        }
                    }
                }

                AccesBD oAccesBD = new AccesBD(sConnexion);
                // The && chain stops at the first failed import, so T_DIA and T_ACT are not loaded
                // when T_RSA fails.
                return oAccesBD.ImporterFichier(Path.Combine(sDirTrav, "rsa_fix.txt"), "T_RSA", iTypBD)
                    && oAccesBD.ImporterFichier(Path.Combine(sDirTrav, "rsa_dia.txt"), "T_DIA", iTypBD)
                    && oAccesBD.ImporterFichier(Path.Combine(sDirTrav, "rsa_act.txt"), "T_ACT", iTypBD);
            }
            catch
            {
                return false;
            }
        }
    }
}
