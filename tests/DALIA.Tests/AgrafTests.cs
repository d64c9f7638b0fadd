/*
 * Checks what AGRAF is handed. PreparFic gets an RSS, an RSF and a UM file built in a fresh
 * folder, and the test compares its copies and the RSF log. It then empties the list of rejected
 * stays and runs again, expecting the RSF copied whole and the log gone. Two smaller tests expect
 * an exception from the constructor for status "1" and from a result lookup made before any result
 * exists.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using commun;
using dalia;
using FICDATIM;
using Xunit;

namespace DALIA.Tests
{
    /// <summary>
    /// The files handed to AGRAF, and the last result shown.
    /// </summary>
    public class AgrafTests
    {
        [Fact]
        public void PreparFic_CopiesTheFiles_AndLeavesOutTheBillsOfRejectedStays()
        {
            OConfig oConf = new OConfig();
            string sDir = Outils.Dossier();
            // The RSF holds a header padded to 59 characters, two bills with the same leading
            // number for stays 1111111 and 2222222 (each padded to 20), and a short line "COURT".
            string sRsf = Outils.Fichier(sDir, "rsf.txt", "ENTETE".PadRight(59), "2750000001" + "1111111".PadRight(20) + "FACTURE",
                                         "2750000001" + "2222222".PadRight(20) + "FACTURE", "COURT");
            AppeLogicielAno oAno = new AppeLogicielAno("2");
            oAno.OConfCurr = oConf;
            oAno.sFicRSS = Outils.Fichier(sDir, "rss.txt", Outils.Rum("113", "1111111", "UM01", "I10", new string[0], new string[0]));
            oAno.sFicRSF = sRsf;
            oAno.sFicUM = Outils.Fichier(sDir, "um.txt", "UM01");
            // Only the second stay is listed for removal, so its bill is expected in the log as
            // not taken into account, next to the malformed short line.
            oAno.OarlSejASupp = new ArrayList { "2222222".PadRight(20) };

            // the log is then opened with Process.Start, which Mono refuses for a text file
            Record.Exception(() => oAno.PreparFic());

            Assert.Equal(File.ReadAllLines(oAno.sFicRSS), File.ReadAllLines(oAno.sFicRSS_Ano));
            Assert.Equal(new[] { "UM01" }, File.ReadAllLines(oAno.sFicUM_Ano));
            string[] tLog = File.ReadAllLines(oConf.sDirLog + "\\rsf_prett.txt");
            // The first four log lines are not checked; only the two flagged RSF lines after them
            // are compared.
            Assert.Equal(new[] { "[SEJOUR NON PRIS EN COMPTE]   ;2750000001" + "2222222".PadRight(20) + "FACTURE", "[LIGNE NON CONFORME]   ;COURT" },
                         tLog.Skip(4));

            // With nothing to remove, the second run should copy the RSF unchanged and write no
            // log.
            oAno.OarlSejASupp = new ArrayList();
            oAno.PreparFic();
            Assert.Equal(File.ReadAllLines(sRsf), File.ReadAllLines(oAno.sFicRSF_Ano));
            Assert.False(File.Exists(oConf.sDirLog + "\\rsf_prett.txt"));
            oAno.Dispose();
        }

        [Fact]
        public void AppeLogicielAno_IsRefusedToPublicEstablishments()
        {
            Assert.Throws<OException>(() => new AppeLogicielAno("1"));
        }

        [Fact]
        public void FicResulDatim_IsRefusedBeforeAnyResult()
        {
            OConfig oConf = new OConfig();
            oConf.RefreshRes();

            // Assert.Throws needs the exact type, so the lookup must throw a plain Exception and
            // not a subclass.
            Assert.Throws<Exception>(() => new OFichiersXml(oConf).FicResulDatim);
        }
    }
}
