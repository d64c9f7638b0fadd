/*
 * Runs the DATIM chain piece by piece on small RSS files built by Outils.Rum: RSS import into the
 * T_RSS tables, a pre-check of the lines, removal of bills without a stay, RSA building with its
 * chaining file, then the rule run and the result files. Each test writes into its own temporary
 * folder but shares the run's database, config folders and the static frDalia.Annee. Rows and Lire
 * turn tables and XML output into plain values for the assertions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using commun;
using dalia;
using FICDATIM;
using QUATEVIA.API.PP.MCO.DATIM;
using Xunit;

namespace DALIA.Tests
{
    /// <summary>
    /// The DATIM treatment of btLanct_Click, step by step, as the program joins its parts.
    /// </summary>
    public class TraitementTests
    {
        private static string[] Rows(string sRequete)
        {
            // Each row becomes one string of its columns joined by '|'. DBNull prints as empty, so
            // a null column shows as two bars in a row, as ALERTE does below.
            return Outils.Lire(sRequete).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray.Select(o => o.ToString()))).ToArray();
        }

        [Theory]
        [InlineData("111")]
        [InlineData("113")]
        public void ImporteFicRSS_LoadsUnitsDiagnosesAndActs(string sVersion)
        {
            string sDir = Outils.Dossier();
            string sFic = Outils.Fichier(sDir, "rss.txt",
                Outils.Rum(sVersion, "1111111", "UM01", "I10", new[] { "E119", "J189" }, new[] { "DEQP003" }),
                Outils.Rum(sVersion, "1111111", "UM02", "K359", new string[0], new[] { "HHFA016", "ZBQK002" }),
                Outils.Rum(sVersion, "2222222", "UM01", "S7200", new string[0], new string[0]));

            // The connection string goes both to the constructor and to the call, and formats are
            // read straight from the install's sys folder rather than the user's copy.
            new ImportRss(Outils.Cnx).ImporteFicRSS(Outils.Cnx, sFic, sDir, new OConfig().sDirSys + "\\fmt", sVersion);

            // NUMSEQRUM counts units within a stay, giving 01 and 02 for 1111111 and restarting at
            // 01 for 2222222. NBDAS and NBACT are the two-digit counts Rum wrote.
            Assert.Equal(new[] { "01|1111111|UM01|I10|02|01|01032008", "02|1111111|UM02|K359|00|02|01032008", "01|2222222|UM01|S7200|00|00|01032008" },
                         Rows("SELECT NUMSEQRUM, NUMRSS, UM, DP, NBDAS, NBACT, DATENT FROM T_RSS ORDER BY NUMRSS, NUMSEQRUM"));
            // Only the DAS reach T_RSS_DIA; the DP I10 stays in T_RSS.
            Assert.Equal(new[] { "1111111|01|01|E119", "1111111|01|02|J189" },
                         Rows("SELECT NUMRSS, NUMSEQRUM, NUMSEQCODE, CODE FROM T_RSS_DIA ORDER BY NUMSEQCODE"));
            // Acts are numbered within their unit, so HHFA016 and ZBQK002 are 01 and 02 of unit
            // 02.
            Assert.Equal(new[] { "1111111|01|01|DEQP003", "1111111|02|01|HHFA016", "1111111|02|02|ZBQK002" },
                         Rows("SELECT NUMRSS, NUMSEQRUM, NUMSEQCODE, CODE FROM T_RSS_ACT ORDER BY NUMSEQRUM, NUMSEQCODE"));
        }

        [Theory]
        [InlineData("2006", "111", 103)]
        [InlineData("2007", "111", 103)]
        [InlineData("2008", "113", 125)]
        public void PreTtFichier_LeavesOutAndLogsTheStaysOfWrongLengthCountOrNumberOfUnits(string sAnnee, string sVersion, int iPosNbDas)
        {
            frDalia oDalia = new frDalia();
            // Annee is static, so the year set here stays for any later frDalia in the run.
            frDalia.Annee = sAnnee;
            // The DAS count at iPosNbDas (103 in 111, 125 in 113, see Rum) is replaced by "XX".
            // The line keeps its length, yet the test expects it logged as a wrong length.
            string sSansCompte = Outils.Rum(sVersion, "3333333", "UM01", "I10", new string[0], new string[0]);
            // Stay 1111111 is valid; 2222222 gets one extra character.
            List<string> lLignes = new List<string>
            {
                Outils.Rum(sVersion, "1111111", "UM01", "I10", new[] { "E119" }, new[] { "DEQP003" }),
                Outils.Rum(sVersion, "1111111", "UM02", "K359", new string[0], new string[0]),
                Outils.Rum(sVersion, "2222222", "UM01", "I10", new string[0], new string[0]) + "X",
                sSansCompte.Substring(0, iPosNbDas) + "XX" + sSansCompte.Substring(iPosNbDas + 2),
            };
            // One hundred units of one stay, which the test expects to be refused for their number
            // of units.
            lLignes.AddRange(Enumerable.Repeat(Outils.Rum(sVersion, "4444444", "UM01", "I10", new string[0], new string[0]), 100));
            string sFic = Outils.Fichier(Outils.Dossier(), "rss.txt", lLignes.ToArray());
            int iNbErr;

            string sSortie = oDalia.PreTtFichier(sFic, out iNbErr);

            // Three of the four stays read are in error (2222222, 3333333, 4444444). Only the two
            // lines of 1111111 reach the output.
            Assert.Equal(3, iNbErr);
            Assert.Equal(lLignes.Take(2), File.ReadAllLines(sSortie));
            string[] tErr = File.ReadAllLines(oDalia.sLogFmtErr);
            // Width of the stay number field: 20 in 113, 7 in 111.
            int k = sVersion == "113" ? 20 : 7;
            // Both labels, semicolon included, are 22 characters long, so the first 22+k
            // characters hold the label and the padded stay number.
            Assert.Equal(new[] { "[LONGUEUR INCORRECTE];" + "2222222".PadRight(k), "[LONGUEUR INCORRECTE];" + "3333333".PadRight(k), "[NB RUM INCORRECT]   ;" + "4444444".PadRight(k) },
                         tErr.Select(l => l.Substring(0, 22 + k)));
            string sRapport = File.ReadAllText(oDalia.sLogFmt);
            Assert.Contains("NB SEJOURS LUS : 4", sRapport);
            Assert.Contains("NB RUM ERRONES : 3", sRapport);
            // The list keeps the padded numbers in the order the stays were found.
            Assert.Equal(new[] { "2222222".PadRight(k), "3333333".PadRight(k), "4444444".PadRight(k) }, oDalia.OalNumRssErr.Cast<string>());
        }

        [Fact]
        public void TraitPreRSFsansRSS_DropsTheBillsOfStaysWithoutRSS()
        {
            string sDir = Outils.Dossier();
            string sRss = Outils.Fichier(sDir, "rss.txt", Outils.Rum("113", "1111111", "UM01", "I10", new string[0], new string[0]));
            // The header is padded to 59 characters. Each bill has a 10-character lead, then the
            // stay number, 20 wide.
            string sEntete = "ENTETE RSF".PadRight(59);
            string sFactOK = "2750000001" + "1111111".PadRight(20) + "FACTURE 1";
            string sFactKO = "2750000001" + "9999999".PadRight(20) + "FACTURE 2";
            string sRsf = Outils.Fichier(sDir, "rsf.txt", sEntete, sFactOK, sFactKO);

            // Results are read from .tmp files beside both inputs.
            new ImportRss(Outils.Cnx).TraitPreRSFsansRSS(sRss, sRsf);

            // The header survives, and the bill of 9999999, which has no RSS line, is dropped.
            Assert.Equal(new[] { sEntete, sFactOK }, File.ReadAllLines(sRsf + ".tmp"));
            Assert.Equal(File.ReadAllLines(sRss), File.ReadAllLines(sRss + ".tmp"));
        }

        private static string FichierRss(string sVersion, string sDir)
        {
            // Three stays over four units. The second unit of 1111111 enters and leaves later than
            // the first, 2222222 has classification 09, and 3333333 has a single unit in UM03.
            return Outils.Fichier(sDir, "rss.txt",
                Outils.Rum(sVersion, "1111111", "UM01", "I10", new[] { "E119", "J189" }, new[] { "DEQP003" }),
                Outils.Rum(sVersion, "1111111", "UM02", "K359", new string[0], new[] { "HHFA016", "ZBQK002" }, sDatEnt: "03032008", sDatSor: "07032008"),
                Outils.Rum(sVersion, "2222222", "UM01", "S7200", new[] { "Z515" }, new string[0], sClassif: "09"),
                Outils.Rum(sVersion, "3333333", "UM03", "J189", new string[0], new string[0]));
        }

        [Theory]
        [InlineData("2007", "111", "214")]
        [InlineData("2008", "113", "215")]
        public void TrtRSA_WritesIndexedRSAAndChaining_AndTheDuplicateQueryFindsAStayNumberUsedTwice(string sAnnee, string sVersion, string sVersionRsa)
        {
            Outils.CopierFormats();
            OConfig oConf = new OConfig();
            OTraitDATIM oTrt = new OTraitDATIM(new OFichiersXml(oConf));
            string sDir = Outils.Dossier();
            string sFic = FichierRss(sVersion, sDir);
            // A fifth line reuses 1111111 after other stays, making a separate stay with the same
            // number.
            File.AppendAllLines(sFic, new[] { Outils.Rum(sVersion, "1111111", "UM04", "I10", new string[0], new string[0]) });
            int k = sVersion == "113" ? 20 : 7;

            // 0 means success, while the 2006 test gets -1 for a refused status.
            Assert.Equal(0, oTrt.TrtRSA(sFic, sAnnee, "3", "1"));

            string[] tRsa = File.ReadAllLines(oTrt.sFicRSA);
            // Characters 12 to 21 of each RSA hold its index: 1 to 4, for four stays built from
            // five lines.
            Assert.Equal(new[] { 1, 2, 3, 4 }, tRsa.Select(l => int.Parse(l.Substring(12, 10))));
            Assert.All(tRsa, l => Assert.Equal(sVersionRsa, l.Substring(9, 3)));
            Assert.Equal(new[] { "0000000001" + "1111111".PadRight(k) + "0000000001", "0000000002" + "2222222".PadRight(k) + "0000000003",
                                 "0000000003" + "3333333".PadRight(k) + "0000000004", "0000000004" + "1111111".PadRight(k) + "0000000005" },
                         File.ReadAllLines(oConf.sDirWks + "\\rsa.tra.txt"));
            Assert.Contains("RSA écrits : 4", File.ReadAllText(oTrt.sFicRSALog));

            // The RSA has to be in the database before the duplicate query runs.
            Assert.True(new ImportRss().ImportTTra(Outils.Cnx, oConf.sDirApp, oTrt.sFicRSA, sVersionRsa, 1));
            frDalia oDalia = new frDalia();
            // RenvoiDbl is private, so it is reached by reflection. It returns true here, and the
            // repeated stay number ends up as the last line of the RSA log.
            Assert.True((bool)typeof(frDalia).GetMethod("RenvoiDbl", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(oDalia, null));
            Assert.Equal("1111111", File.ReadAllLines(oTrt.sFicRSALog).Last());
        }

        [Fact]
        public void TrtRSA_2006_CallsTheLibraryOfTheStatus()
        {
            Outils.CopierFormats();
            OTraitDATIM oTrt = new OTraitDATIM(new OFichiersXml(new OConfig()));
            string sFic = FichierRss("111", Outils.Dossier());

            foreach (string sStatut in new[] { "1", "2" })
            {
                // Deleted each time so the lines checked come from this run only; three stays give
                // three RSA lines.
                File.Delete(oTrt.sFicRSA);
                Assert.Equal(0, oTrt.TrtRSA(sFic, "2006", "1", sStatut));
                Assert.Equal(new[] { "213", "213", "213" }, File.ReadAllLines(oTrt.sFicRSA).Select(l => l.Substring(9, 3)));
            }
            // Status 3 is refused with -1.
            Assert.Equal(-1, oTrt.TrtRSA(sFic, "2006", "1", "3"));
        }

        /// <summary>
        /// This source is compiled at run time, and the doubled quotes become single quotes in it.
        /// As the results below show, test 1 counts T_RSA, raises an alert above 1 and keeps the
        /// stays with more than one unit, while test 3 counts T_ACT with no alert condition.
        /// </summary>
        private const string Regles = @"
using QUATEVIA.API.PP.MCO.DATIM;
public class DATIMRules
{
    public void Main(string sCnx, int iTypEtab, bool bSSR, bool bLS, bool bPSY)
    {
        DATIMEngine oMoteur = new DATIMEngine(sCnx, iTypEtab);
        oMoteur.ExecTest(1, ""(SELECT COUNT(*) FROM T_RSA)"", ""NOBS FROM T_RSA WHERE NBRUM > 1"", ""VALEUR > 1"", ""GetScoreStd"", true);
        oMoteur.ExecTest(3, ""(SELECT COUNT(*) FROM T_ACT)"", """", ""GetScoreStd"");
    }
}";

        [Fact]
        public void FeuillExtract_LoadsTheRSAAndRunsTheRules_ThenTheResultFilesAreWritten()
        {
            Outils.CopierFormats();
            OConfig oConf = new OConfig();
            OFichiersXml oFic = new OFichiersXml(oConf);
            OTraitDATIM oTrt = new OTraitDATIM(oFic);
            string sFic = FichierRss("113", Outils.Dossier());
            // The RSS import, the RSA build and the kit import all come before the rule run.
            new ImportRss(Outils.Cnx).ImporteFicRSS(Outils.Cnx, sFic, oConf.sDirWks, oConf.sDirFmt, "113");
            oTrt.TrtRSA(sFic, "2008", "3", "1");
            Outils.ImporterKit();
            // Quotes, an ampersand and angle brackets in the I10 label test the escaping in the
            // XML written later.
            new QUATEVIA.API.PP.UTILS.BD.AccesBD(Outils.Cnx).doREQ_ACT("UPDATE LIBCIM10 SET LIBLONG = 'Hypertension \"essentielle\" & <primitive>' WHERE CODE = 'I10'");

            // DUREE comes out as 6 for 1111111, from its first entry to its last exit, and as 4
            // for 3333333.
            oTrt.tt_FeuillExtract(Outils.Cnx, oConf.sDirApp, Regles, oTrt.sFicRSA, "750000001", false, false, false, 1, 1, 2008, 3, 1);

            // the stay of classification 09, not in VERCLASSIF for the period, is dropped with its diagnoses
            Assert.Equal(new[] { "1|0000000001|05M09V|2|6", "3|0000000003|05M09V|1|4" }, Rows("SELECT NOBS, INDRSA, GHMGENRSA, NBRUM, DUREE FROM T_RSA ORDER BY NOBS"));
            // Z515 of stay 2222222 is gone along with its stay.
            Assert.Equal(new[] { "1|E119", "1|J189" }, Rows("SELECT NOBS, CODE FROM T_DIA ORDER BY CODE"));
            // Act codes come back as eight characters with a trailing 0, each counted once.
            Assert.Equal(new[] { "1|DEQP0030|1", "1|HHFA0160|1", "1|ZBQK0020|1" }, Rows("SELECT NOBS, CODE, NBOCC FROM T_ACT ORDER BY CODE"));
            Assert.Equal(3, Rows("SELECT * FROM T_TRA").Length);
            // Test 1 counts two RSA and raises an alert. Test 3 counts three acts and has an empty
            // ALERTE.
            Assert.Equal(new[] { "1|2|1|1|1", "3|3||1|1" }, Rows("SELECT TEST, VALEUR, ALERTE, SCORE, CATETAB FROM T_RESULDATIM ORDER BY TEST"));
            // Only stay 1, the one with two units, is kept for test 1.
            Assert.Equal(new[] { "1|1" }, Rows("SELECT NOTEST, NOBS FROM RES_RSA_ELUS"));

            oFic.CreaFicResulDatim("750000001", "du 1er Janvier au 31 Mars (M3)", "2008", "CHR / CHU", true, false, false);
            XmlDocument xResultat = Lire(oFic.FicResulDatim);
            Assert.Equal("750000001", xResultat.SelectSingleNode("/DALIA/PARAMTRAIT/@finess").Value);
            // The SSR flag, passed as true, appears as the SERV element.
            Assert.Equal("SSR", xResultat.SelectSingleNode("/DALIA/PARAMTRAIT/SERV").InnerText);
            Assert.Equal(new[] { "1", "3" }, xResultat.SelectNodes("/DALIA/*/RESDATIM/TEST").Cast<XmlNode>().Select(n => n.InnerText));
            Assert.Equal("1", xResultat.SelectSingleNode("/DALIA/SCORES/Q1").InnerText);

            // One XML file per test, named by the test's number, under the formatted results
            // folder.
            oFic.CreaFicTestDatim(sFic);
            XmlDocument xTest = Lire(oConf.sDirResFmtP1 + "\\1.xml");
            Assert.Equal("1111111", xTest.SelectSingleNode("/RESTEST/NUMRSS/SEJOUR").InnerText);
            Assert.Equal(new[] { "E119 :Diabète sucré de type 2, sans complication", "J189 :Pneumopathie, sans précision" },
                         xTest.SelectNodes("//DAS").Cast<XmlNode>().Select(n => n.InnerText));
            Assert.Equal(new[] { "DEQP003 :Électrocardiographie", "HHFA016 :Appendicectomie par cœlioscopie", "ZBQK002 :Radiographie du thorax" },
                         xTest.SelectNodes("//ACTE").Cast<XmlNode>().Select(n => n.InnerText));
            Assert.Equal(2, xTest.SelectNodes("/RESTEST/NUMRSS/RUM").Count);
            // The label set by the UPDATE comes back intact after escaping.
            Assert.Equal("Hypertension \"essentielle\" & <primitive>", xTest.SelectSingleNode("//DP/@libelle").Value);
            string sRes = oConf.sDirResP1 + "\\res_test1";
            // Two unit lines, two DAS and three acts, all from the single stay kept by test 1.
            Assert.Equal(new[] { 2, 2, 3 }, new[] { ".fix.txt", ".dia.txt", ".act.txt" }.Select(s => File.ReadAllLines(sRes + s).Length));
            Assert.StartsWith("1111111;01;ADM1111111;15061950;2;05M09V;UM01;", File.ReadAllLines(sRes + ".fix.txt")[0]);
        }

        // The files declare ISO-8859-1 and are written with Encoding.Default, UTF-8 under Mono: they are
        // read as the text they hold. "xml:stylesheet" is no name for a reader that checks namespaces.
        internal static XmlDocument Lire(string sFic)
        {
            XmlDocument x = new XmlDocument();
            using (XmlTextReader r = new XmlTextReader(new StringReader(File.ReadAllText(sFic))) { Namespaces = false })
            {
                x.Load(r);
            }
            return x;
        }

        [Fact]
        public void ExecuteSource_RefusesRulesThatDoNotCompile()
        {
            // An incomplete class gives false rather than an exception.
            Assert.False(new CS_Script.CS_Script().ExecuteSource("public class DATIMRules {", Outils.Cnx, 1, false, false, false));
        }
    }
}
