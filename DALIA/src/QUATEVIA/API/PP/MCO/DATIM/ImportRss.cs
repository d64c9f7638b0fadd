using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using QUATEVIA.API.PP.MCO.DALIA;
using QUATEVIA.API.PP.UTILS.BD;

namespace QUATEVIA.API.PP.MCO.DATIM
{
    /// <summary>
    /// Chargement des RSS groupés, du fichier de chaînage (TRA) et pré-traitement des RSF.
    /// </summary>
    public class ImportRss
    {
        public ImportRss()
        {
        }

        /// <summary>
        /// La chaîne de connexion est aussi passée à chaque appel, qui est celle utilisée.
        /// </summary>
        public ImportRss(string sCnxString)
        {
        }

        /// <summary>
        /// Longueur du n° de RSS selon la version du RSS (position 9) : 20 en 113, 7 sinon.
        /// </summary>
        private static int LongNumRss(string sLigne)
        {
            return (sLigne.Length >= 12 && sLigne.Substring(9, 3) == "113") ? 20 : 7;
        }

        /// <summary>
        /// Découpe le fichier de RSS (version "111" ou "113") en partie fixe, DAS et actes dans
        /// sDirWks, puis les charge dans T_RSS, T_RSS_DIA et T_RSS_ACT avec le schema.ini de la
        /// version pris dans sDirFmt. Lève une exception si un chargement échoue.
        /// </summary>
        public void ImporteFicRSS(string sCnxString, string sFicRSS, string sDirWks, string sDirFmt, string sVersion)
        {
            DecRSS oDecRSS = new DecRSS();
            oDecRSS.FileToProcess = sFicRSS;
            oDecRSS.ResultDir = sDirWks;
            oDecRSS.DecouperRSS(sVersion);

            File.Copy(Path.Combine(sDirFmt, "schema" + sVersion + ".ini"), Path.Combine(sDirWks, "schema.ini"), true);

            AccesBD oAccesBD = new AccesBD(sCnxString);
            string[,] tFichiers = { { "rss_fix.txt", "T_RSS" }, { "rss_das.txt", "T_RSS_DIA" }, { "rss_act.txt", "T_RSS_ACT" } };
            for (int i = 0; i < tFichiers.GetLength(0); i++)
            {
                if (!oAccesBD.ImporterFichier(Path.Combine(sDirWks, tFichiers[i, 0]), tFichiers[i, 1], 1))
                {
                    throw new Exception("Importation des RSS impossible (" + tFichiers[i, 1] + ")");
                }
            }
        }

        /// <summary>
        /// Écrit sFicRSF.tmp sans les lignes de RSF dont le n° de séjour (position 10, 20
        /// caractères) n'est dans aucun RSS, l'en-tête de 59 caractères gardé, et sFicRSS.tmp avec
        /// les lignes de RSS.
        /// </summary>
        public void TraitPreRSFsansRSS(string sFicRSS, string sFicRSF)
        {
            HashSet<string> hsNumRss = new HashSet<string>();
            using (StreamReader srRss = new StreamReader(sFicRSS, Encoding.Default))
            using (StreamWriter swRss = new StreamWriter(sFicRSS + ".tmp", false, Encoding.Default))
            {
                string sLigne;
                while ((sLigne = srRss.ReadLine()) != null)
                {
                    int iLong = LongNumRss(sLigne);
                    if (sLigne.Length >= 27 + iLong)
                    {
                        hsNumRss.Add(sLigne.Substring(27, iLong).Trim());
                    }
                    swRss.WriteLine(sLigne);
                }
            }

            using (StreamReader srRsf = new StreamReader(sFicRSF, Encoding.Default))
            using (StreamWriter swRsf = new StreamWriter(sFicRSF + ".tmp", false, Encoding.Default))
            {
                string sLigne;
                bool bPremiere = true;
                while ((sLigne = srRsf.ReadLine()) != null)
                {
                    if ((bPremiere && sLigne.Length == 59)
                        || (sLigne.Length >= 30 && hsNumRss.Contains(sLigne.Substring(10, 20).Trim())))
                    {
                        swRsf.WriteLine(sLigne);
                    }
                    bPremiere = false;
                }
            }
        }

        /// <summary>
        /// Charge le fichier TRA écrit à côté du RSA (rsa.txt donne rsa.tra.txt) dans T_TRA
        /// (CLERSA, NUMRSS, NUMLIGRSS) ; le n° de RSS a 20 caractères en 215, 7 sinon.
        /// </summary>
        public bool ImportTTra(string sCnxString, string sDirTrav, string sFicRSA, string sVersion, int iTypBD)
        {
            try
            {
                FileInfo oFicRSA = new FileInfo(sFicRSA);
                string sFicTra = Path.Combine(oFicRSA.DirectoryName, Path.GetFileNameWithoutExtension(oFicRSA.Name) + ".tra" + oFicRSA.Extension);
                int iLongNumRss = sVersion == "215" ? 20 : 7;
                File.Copy(sFicTra, Path.Combine(sDirTrav, "tra.txt"), true);
                File.WriteAllText(Path.Combine(sDirTrav, "schema.ini"),
                    "[tra.txt]\r\nFormat=FixedLength\r\nColNameHeader=False\r\n"
                    + "Col1=CLERSA Text Width 10\r\nCol2=NUMRSS Text Width " + iLongNumRss + "\r\nCol3=NUMLIGRSS Long Width 10\r\n",
                    Encoding.Default);
                return new AccesBD(sCnxString).ImporterFichier(Path.Combine(sDirTrav, "tra.txt"), "T_TRA", iTypBD);
            }
            catch
            {
                return false;
            }
        }
    }
}
