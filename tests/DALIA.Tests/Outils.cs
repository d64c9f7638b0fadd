/*
 * Shared set-up for the test assembly. An assembly fixture gives the whole run a fresh temporary
 * root and removes the database and ini files before any test starts. The static helpers reach
 * that database through a connection string rebuilt from a new OConfig on each call. Tests write
 * their inputs into unique temporary folders, copy the install's format files, import the
 * reference kit, and build fixed-width RSS lines with Rum. The assembly attribute runs tests one
 * at a time, so the shared database, config folders and static program state are used by one test
 * at a time.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using commun;
using QUATEVIA.API.PP.MCO.DATIM;
using QUATEVIA.API.PP.UTILS.BD;
using REQDATIM;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: AssemblyFixture(typeof(DALIA.Tests.Installation))]

namespace DALIA.Tests
{
    /// <summary>
    /// The run gets user folders of its own and a database made anew from sys/bd/dalia.sql.
    /// </summary>
    public sealed class Installation : IDisposable
    {
        public Installation()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each run gets a root of its
            // own under the temp folder.
            string sRacine = Path.Combine(Path.GetTempPath(), "dalia-tests-" + Guid.NewGuid().ToString("N"));
            // Set before the first OConfig below. Under Mono, Environment.GetFolderPath takes the
            // application-data folders from these variables, so folders derived from them land
            // under sRacine.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(sRacine, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(sRacine, "data"));
            OConfig oConf = new OConfig();
            // File.Delete does nothing when the file is absent, so a first run and a rerun both
            // start without the database or ini file.
            File.Delete(oConf.sFicBd);
            File.Delete(oConf.sFicIni);
        }

        public void Dispose() { }
    }

    internal static class Outils
    {
        public static string Cnx
        {
            // A new OConfig is read each time, so the string follows the configuration paths of
            // the moment.
            get { return new ORequetes(new OConfig().sFicBd).sConnexion; }
        }

        public static DataTable Lire(string sRequete)
        {
            return new AccesBD(Cnx).doREQ_SEL_DT(sRequete, "T");
        }

        public static object Valeur(string sRequete)
        {
            return new AccesBD(Cnx).doREQ_SEL(sRequete);
        }

        public static string Dossier()
        {
            string sDir = Path.Combine(Path.GetTempPath(), "dalia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sDir);
            return sDir;
        }

        public static string Fichier(string sDir, string sNom, params string[] tLignes)
        {
            string sFic = Path.Combine(sDir, sNom);
            // WriteAllLines overwrites the file and ends every line with a newline;
            // Encoding.Default is UTF-8 under Mono.
            File.WriteAllLines(sFic, tLignes, Encoding.Default);
            return sFic;
        }

        /// <summary>
        /// The format files of the install copied into the user's format folder, as frDalia_Load does.
        /// </summary>
        public static void CopierFormats()
        {
            OConfig oConf = new OConfig();
            foreach (string sFic in Directory.GetFiles(oConf.sDirSys + "\\fmt"))
            {
                // The overwrite flag lets every test call this again without failing on files
                // copied earlier.
                File.Copy(sFic, Path.Combine(oConf.sDirFmt, Path.GetFileName(sFic)), true);
            }
        }

        public static RefDATIM ImporterKit()
        {
            OConfig oConf = new OConfig();
            // The properties are set before ImporterKitRef runs. The object is returned so a
            // caller can read ReferencesVersionInfo or point FileName at another kit.
            RefDATIM oRef = new RefDATIM();
            oRef.ConnectionString = Cnx;
            oRef.FileName = oConf.sDirRef + "\\refpub2006T1.zip";
            oRef.ReferenceDir = oConf.sDirWks;
            oRef.ImporterKitRef();
            return oRef;
        }

        /// <summary>
        /// One unit (RUM) of a grouped RSS line, version "111" or "113" (shared/DESIGN.md, 4.1).
        /// An act is its 7-character CCAM code.
        /// </summary>
        public static string Rum(string sVersion, string sNumRss, string sUM, string sDP, string[] tDas, string[] tActes,
                                 string sClassif = "11", string sGhm = "05M09V", string sDatEnt = "01032008", string sDatSor = "05032008")
        {
            // In 113 the stay number takes 20 characters instead of 7, and nine spaces follow the
            // zero fields. The DAS count therefore starts at offset 125 instead of 103: for 111,
            // 27 leading characters, then 7, 20, 10, 8, 1, 4, 8, 2, 8, 2, 4 and 2 sum to 103.
            bool b113 = sVersion == "113";
            StringBuilder sb = new StringBuilder();
            sb.Append(sClassif).Append(sGhm).Append(' ').Append(sVersion).Append("000").Append("750000001").Append(b113 ? "013" : "011");
            sb.Append(sNumRss.PadRight(b113 ? 20 : 7)).Append(("ADM" + sNumRss).PadRight(20)).Append("0000000001");
            sb.Append("15061950").Append('2').Append(sUM.PadRight(4)).Append(sDatEnt).Append("81").Append(sDatSor).Append("81");
            sb.Append("0000").Append("00").Append(b113 ? new string(' ', 9) : "");
            // Counts are written with two digits; a count of 100 or more yields three digits and
            // shifts every later field.
            sb.Append(tDas.Length.ToString("00")).Append("00").Append(tActes.Length.ToString("00"));
            // With no DAS and no acts the line ends here, at 143 characters in 111 and 165 in 113.
            sb.Append(sDP.PadRight(8)).Append("R69".PadRight(8)).Append("000").Append(new string(' ', 15));
            foreach (string sDas in tDas)
            {
                // Each DAS takes 8 characters.
                sb.Append(sDas.PadRight(8));
            }
            foreach (string sActe in tActes)
            {
                // Each act takes 26 characters: the entry date, the 7-character code and fixed
                // fill.
                sb.Append(sDatEnt).Append(sActe).Append("01").Append(new string(' ', 7)).Append("01");
            }
            return sb.ToString();
        }
    }
}
