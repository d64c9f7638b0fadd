using System;
using System.Data;
using System.IO;
using System.Linq;
using commun;
using QUATEVIA.API.PP.MCO.DATIM;
using QUATEVIA.API.PP.UTILS.BD;
using REQDATIM;
using Xunit;

namespace DALIA.Tests
{
    /// <summary>
    /// The program's database calls, through the Jet stand-in.
    /// </summary>
    public class BaseTests
    {
        [Fact]
        public void RefTypEtab_ListsTheTypesOfEachStatus_AndKeepsAnApostropheInsideTheLiteral()
        {
            ORequetes oReq = new ORequetes(new OConfig().sFicBd);

            // Status "1" lists types 1 to 4 and status "2" lists only type 6.
            Assert.Equal(new[] { "1", "2", "3", "4" }, oReq.dtRefTypEtab("1").Rows.Cast<DataRow>().Select(r => r["TYPETAB_VALUE"].ToString()));
            Assert.Equal(new[] { "6" }, oReq.dtRefTypEtab("2").Rows.Cast<DataRow>().Select(r => r["TYPETAB_VALUE"].ToString()));
            // An injected quote matches no row, which shows the value stays inside the SQL
            // literal.
            Assert.Equal(0, oReq.dtRefTypEtab("1' OR '1'='1").Rows.Count);
        }

        [Fact]
        public void ImporterFichier_ReadsDelimitedAndFixedWidthFilesWithTheirSchema()
        {
            string sDir = Outils.Dossier();
            // Each schema.ini section is named after a file and gives the column names, types and
            // widths the import uses: ';'-delimited for one file, two 4-character fields for the
            // other.
            Outils.Fichier(sDir, "schema.ini",
                "[delim.txt]", "Format=Delimited(;)", "ColNameHeader=False", "Col1=NUM Long", "Col2=LIB Text", "Col3=TAUX Double",
                "[fixe.txt]", "Format=FixedLength", "ColNameHeader=False", "Col1=CODE Text Width 4", "Col2=NB Long Width 4");
            // " deux " is read back trimmed to "deux", and the second line's empty LIB and TAUX
            // come back as DBNull.
            string sDelim = Outils.Fichier(sDir, "delim.txt", "1; deux ;3.5", "2;;");
            // " ab  12" splits into CODE " ab " (read as "ab") and NB "  12" (read as 12); "
            // 0042" gives an empty code, read as DBNull, and NB 42.
            string sFixe = Outils.Fichier(sDir, "fixe.txt", " ab  12", "    0042");
            AccesBD oBd = new AccesBD(Outils.Cnx);
            // another database opened meanwhile leaves this one's connection as it is
            new AccesBD(new ORequetes(Path.Combine(sDir, "autre.mdb")).sConnexion);

            Assert.True(oBd.ImporterFichier(sDelim, "T_ESSAI", 1));
            // The same file is imported twice, yet T_ESSAI holds two rows afterwards, so a
            // repeated import does not add to the earlier rows.
            Assert.True(oBd.ImporterFichier(sDelim, "T_ESSAI", 1));
            Assert.True(oBd.ImporterFichier(sFixe, "T_ESSAI2", 1));
            // With 3 as the last argument, the import of a file that loads with 1 returns false.
            Assert.False(oBd.ImporterFichier(sFixe, "T_ESSAI3", 3));

            DataTable dt = Outils.Lire("SELECT NUM, LIB, TAUX FROM T_ESSAI ORDER BY NUM");
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(new object[] { 1L, "deux", 3.5 }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { 2L, DBNull.Value, DBNull.Value }, dt.Rows[1].ItemArray);
            dt = Outils.Lire("SELECT CODE, NB FROM T_ESSAI2 ORDER BY NB");
            Assert.Equal(new object[] { "ab", 12L }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { DBNull.Value, 42L }, dt.Rows[1].ItemArray);
        }

        [Fact]
        public void ExecTest_SetsMeansAlertsAndScores_ThenTheReportSumsThemByModule()
        {
            Outils.ImporterKit();
            AccesBD oBd = new AccesBD(Outils.Cnx);
            // The table is emptied so that the rows read below come only from the three ExecTest
            // calls.
            oBd.doREQ_ACT("DELETE * FROM T_RESULDATIM");
            DATIMEngine oMoteur = new DATIMEngine(Outils.Cnx, 2);
            // A second engine on the same connection is built and dropped; the rows below must
            // still be exactly those of oMoteur.
            new DATIMEngine(Outils.Cnx, 5);

            // Expected for test 1: mean 0.15 and deviation 0.05. Since 0.175 is not above 0.2
            // there is no alert, and the score is 0.5, the same as (0.175 − 0.15) / 0.05.
            oMoteur.ExecTest(1, "0.175", "VALEUR > 0.2", "GetScoreStd");
            // 0.6 is above 0.5, so test 3 gets alert 1; its expected score is 1.0.
            oMoteur.ExecTest(3, "0.6", "VALEUR > 0.5", "GetScoreStd");
            // An empty alert condition leaves ALERTE null, and the literal "0.7" becomes the
            // score.
            oMoteur.ExecTest(4, "3", "", "0.7");

            DataTable dt = Outils.Lire("SELECT TEST, MOY, STD, ALERTE, SCORE FROM T_RESULDATIM ORDER BY TEST");
            Assert.Equal(new object[] { 1L, 0.15, 0.05, DBNull.Value, 0.5 }, dt.Rows[0].ItemArray.Select(Arrondi));
            Assert.Equal(new object[] { 3L, 0.4, 0.1, 1L, 1.0 }, dt.Rows[1].ItemArray.Select(Arrondi));
            // test 4 is of category 2: its mean is the one of the establishment's type
            Assert.Equal(new object[] { 4L, 2.5, 1.0, DBNull.Value, 0.7 }, dt.Rows[2].ItemArray.Select(Arrondi));

            ORequetes oReq = new ORequetes(new OConfig().sFicBd);
            Assert.Equal(3, oReq.ODSResDatim.Tables["RESDATIM"].Rows.Count);
            // Module 1 has only test 1, so its score is 0.5; module 2 adds test 3's 1.0 and test
            // 4's 0.7, giving 1.7.
            Assert.Equal("0.5", oReq.sScoreQ1);
            Assert.Equal("1.7", oReq.sScoreQ2);

            // no test of module 2 left: its score is empty
            oBd.doREQ_ACT("DELETE * FROM T_RESULDATIM WHERE TEST > 1");
            Assert.Equal(1, oReq.ODSResDatim.Tables["RESDATIM"].Rows.Count);
            Assert.Equal("", oReq.sScoreQ2);
        }

        /// <summary>
        /// Rounds doubles to 6 places so that sums such as 0.15 compare exactly with the expected
        /// values; other values pass unchanged.
        /// </summary>
        private static object Arrondi(object o)
        {
            return o is double ? (object)Math.Round((double)o, 6) : o;
        }

        [Fact]
        public void SelectIntoAndDeleteAll_RunAsTheTreatmentWritesThem()
        {
            Outils.ImporterKit();
            ORequetes oReq = new ORequetes(new OConfig().sFicBd);
            // The table is dropped first so that the SELECT INTO below finds no TMP_ESSAI left
            // from an earlier run.
            oReq.FaireCeQueLonVeutTest("DROP TABLE TMP_ESSAI");

            // INT(TYPEQ) = 2 selects tests 3 and 4, and '+' appends the suffix to each label.
            oReq.FaireCeQueLonVeutTest("SELECT TEST, LIBTEST+' - essai' AS LIB INTO TMP_ESSAI FROM REF_LIB_TEST WHERE INT(TYPEQ) = 2");
            Assert.Equal("Séjours sans acte classant - essai", Outils.Valeur("SELECT LIB FROM TMP_ESSAI WHERE TEST = 3"));
            oReq.FaireCeQueLonVeutTest("DELETE * FROM TMP_ESSAI WHERE TEST = 3");

            Assert.Equal(new[] { 4 }, Outils.Lire("SELECT TEST FROM TMP_ESSAI").Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])));
        }
    }
}
