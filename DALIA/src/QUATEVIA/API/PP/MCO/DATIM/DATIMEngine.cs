/*
 * Records the results of numbered tests in table T_RESULDATIM and scores them against reference
 * statistics in REF_TEST_DATIM, using Access-style SQL (IIF, UPDATE with a join). The wider
 * ExecTest overloads chain down to the three- or four-parameter versions, then set an alert and a
 * score. Those two versions set sLocTypEtab, which the Get methods and the score fallback filter
 * on. ExecTest must therefore run for a test before that test is scored. Each call opens its own
 * AccesBD on the stored connection string.
 */
using System;
using System.Data.SqlClient;
using QUATEVIA.API.PP.UTILS.BD;

namespace QUATEVIA.API.PP.MCO.DATIM 
{
    public class DATIMEngine
    {
        string sConxString;
        string sTypEtab;
        /// <summary>
        /// Holds the reference type for the current test. ExecTest sets it; it stays null until
        /// then.
        /// </summary>
        string sLocTypEtab;

        public DATIMEngine(string sCnxStr_DATIM, int iTypEtab)
		{
            sConxString = sCnxStr_DATIM;
            sTypEtab = iTypEtab.ToString();
		}

        /// <summary>
        /// Inserts a row holding only the test number. It leaves sLocTypEtab unchanged, so Get
        /// methods called afterwards use the previous test's type.
        /// </summary>
        public void ExecTest(int iNotest)
        {
            QUATEVIA.API.PP.UTILS.BD.AccesBD oAccesBD =  new AccesBD(sConxString);
            string sREQ = "INSERT INTO T_RESULDATIM(TEST) VALUES(" + iNotest.ToString() + ")";
            oAccesBD.doREQ_ACT(sREQ);
        }

        public void ExecTest(int iNotest,string sRes, string sSel ,bool bNoterRSA)
        {
            QUATEVIA.API.PP.UTILS.BD.AccesBD oAccesBD =  new AccesBD(sConxString);
            string sREQ = "SELECT CATETAB FROM REF_LIB_TEST WHERE TEST=" + iNotest.ToString();
            string sCatEtab = Convert.ToString(oAccesBD.doREQ_SEL(sREQ));
            // Tests whose CATETAB is 2 use reference rows for the engine's own type; all other
            // tests use type 0. Example: with an engine built with 3, CATETAB 2 gives TYPEB=3 and
            // CATETAB 1 gives TYPEB=0.
            if (sCatEtab != "2")
            {
                sLocTypEtab = "0";
            }
            else
            {
                sLocTypEtab = sTypEtab;
            }

            // sRes is SQL text placed after SELECT, so it can be a plain value or an expression
            // with its own FROM clause. Each row it yields becomes a result row.
            sREQ = "INSERT INTO T_RESULDATIM(TEST,VALEUR) SELECT " + iNotest.ToString() + "," + sRes;
            oAccesBD.doREQ_ACT(sREQ);
            if(bNoterRSA)
            {
                sREQ = "INSERT INTO RES_RSA_ELUS(NOTEST, NOBS) SELECT " + iNotest.ToString() + "," + sSel;
                oAccesBD.doREQ_ACT(sREQ);
            }
            // Fills MOY and STD on every result row for this test from the reference row of the
            // chosen type. Without a matching reference row, those columns stay as inserted.
            sREQ = @"UPDATE T_RESULDATIM INNER JOIN REF_TEST_DATIM ON T_RESULDATIM.TEST = REF_TEST_DATIM.TEST 
							SET T_RESULDATIM.MOY = REF_TEST_DATIM.MOY, T_RESULDATIM.STD =REF_TEST_DATIM.STD WHERE ((REF_TEST_DATIM.TYPEB=" + sLocTypEtab + ") AND (T_RESULDATIM.TEST=" + iNotest.ToString() + "))";
            oAccesBD.doREQ_ACT(sREQ);
        }

        public void ExecTest(int iNotest, string sRes, string sSel)
        {
            QUATEVIA.API.PP.UTILS.BD.AccesBD oAccesBD =  new AccesBD(sConxString);
            string sREQ = "SELECT CATETAB FROM REF_LIB_TEST WHERE TEST=" + iNotest.ToString();
            string sCatEtab = Convert.ToString(oAccesBD.doREQ_SEL(sREQ));
            if (sCatEtab != "2")
            {
                sLocTypEtab = "0";
            }
            else
            {
                sLocTypEtab = sTypEtab;
            }

            sREQ = "INSERT INTO T_RESULDATIM(TEST,VALEUR) SELECT " + iNotest.ToString() + "," + sRes;
            oAccesBD.doREQ_ACT(sREQ);
            sREQ = @"UPDATE T_RESULDATIM INNER JOIN REF_TEST_DATIM ON T_RESULDATIM.TEST = REF_TEST_DATIM.TEST 
							SET T_RESULDATIM.MOY = REF_TEST_DATIM.MOY, T_RESULDATIM.STD =REF_TEST_DATIM.STD WHERE ((REF_TEST_DATIM.TYPEB=" + sLocTypEtab + ") AND (T_RESULDATIM.TEST=" + iNotest.ToString() + "))";
            oAccesBD.doREQ_ACT(sREQ);
        }
        public void ExecTest(int iNotest, string sRes)
        {
            ExecTest(iNotest, sRes, "");
        }

        public void ExecTest(int iNotest, string sRes, string sSel, string sAlerte, string sScore)
        {
            ExecTest(iNotest, sRes);
            SetAlerte(iNotest, sAlerte);
            SetScore(iNotest, sScore);
        }
        public void ExecTest(int iNotest, string sRes, string sAlerte, string sScore)
        {
            ExecTest(iNotest, sRes);
            SetAlerte(iNotest, sAlerte);
            SetScore(iNotest, sScore);
        }
        public void ExecTest(int iNotest, string sRes, string sSel, string sAlerte, string sScore, bool bNoterRSA)
        {
            ExecTest(iNotest, sRes, sSel, bNoterRSA);
            SetAlerte(iNotest, sAlerte);
            SetScore(iNotest, sScore);
        }

        public void SetAlerte(int iNotest, string sAlerte)
        {
            QUATEVIA.API.PP.UTILS.BD.AccesBD oAccesBD =  new AccesBD(sConxString);
            // Blank or whitespace-only text skips the update. Otherwise sAlerte is an SQL
            // condition ANDed with the test filter; for example, VALEUR>MOY flags rows above the
            // mean.
            if (sAlerte.Trim() != "")
            {
                string sREQ = "UPDATE T_RESULDATIM SET ALERTE=1 WHERE ((TEST=" + iNotest.ToString() + ") AND " + sAlerte + ")";
                oAccesBD.doREQ_ACT(sREQ);
            }

        }

        public void SetScore(int iNotest, string sScore)
        {
            if (sScore.Trim() != "")
            {
                QUATEVIA.API.PP.UTILS.BD.AccesBD oAccesBD =  new AccesBD(sConxString);
                try
                {
                    // sScore is first tried as the name of a public method of this class that
                    // takes the test number, such as GetScoreStd. The text it returns becomes the
                    // SCORE literal.
                    object obj = this.GetType().InvokeMember(sScore, System.Reflection.BindingFlags.InvokeMethod, null, this, new object[] { iNotest });
                    string sREQ = "UPDATE T_RESULDATIM SET T_RESULDATIM.SCORE=" + Convert.ToString(obj) + " WHERE (T_RESULDATIM.TEST=" + iNotest.ToString() + ")";
                    oAccesBD.doREQ_ACT(sREQ);
                }
                catch
                {
                    string sREQ = @"UPDATE T_RESULDATIM  INNER JOIN REF_TEST_DATIM ON T_RESULDATIM.TEST = REF_TEST_DATIM.TEST SET T_RESULDATIM.SCORE=" + sScore + " WHERE ((REF_TEST_DATIM.TYPEB=" + sLocTypEtab + ") AND (T_RESULDATIM.TEST=" + iNotest.ToString() + "))";
                    oAccesBD.doREQ_ACT(sREQ);
                }
            }
        }

        public string GetP5(int iNotest)
        {
            QUATEVIA.API.PP.UTILS.BD.AccesBD oAccesBD =  new AccesBD(sConxString);
            double p5 = Convert.ToDouble(oAccesBD.doREQ_SEL("SELECT P5 FROM REF_TEST_DATIM WHERE (REF_TEST_DATIM.TYPEB=" + sLocTypEtab + ") AND (TEST=" + iNotest.ToString() + ")"));
            // Formatting a double can produce a comma under the current culture. The comma is
            // swapped for a period so the text can go back into SQL; for example, 2,5 becomes 2.5.
            return p5.ToString().Replace(",", ".");
        }

        public string GetP95(int iNotest)
        {
            QUATEVIA.API.PP.UTILS.BD.AccesBD oAccesBD =  new AccesBD(sConxString);
            double p95 = Convert.ToDouble(oAccesBD.doREQ_SEL("SELECT P95 FROM REF_TEST_DATIM WHERE (REF_TEST_DATIM.TYPEB=" + sLocTypEtab + ") AND (TEST=" + iNotest.ToString() + ")"));
            return p95.ToString().Replace(",", ".");
        }

        public string GetScoreStd(int iNotest)
        {
            QUATEVIA.API.PP.UTILS.BD.AccesBD oAccesBD =  new AccesBD(sConxString);
            // Computes PONDER times z clamped to [0,1], where z=(VALEUR-MOY)/STD and a zero STD is
            // replaced by 1e-10. Example: VALEUR 14, MOY 10, STD 8 and PONDER 4 give z 0.5 and a
            // score of 2. VALEUR 6 gives 0, and any z above 1 gives PONDER.
            string sREQ = @"SELECT REF_TEST_DATIM.PONDER*IIF(IIF(((T_RESULDATIM.VALEUR-REF_TEST_DATIM.MOY)/IIF(REF_TEST_DATIM.STD=0,0.0000000001,REF_TEST_DATIM.STD))>0,((T_RESULDATIM.VALEUR-REF_TEST_DATIM.MOY)/IIF(REF_TEST_DATIM.STD=0,0.0000000001,REF_TEST_DATIM.STD)),0)<1,IIF(((T_RESULDATIM.VALEUR-REF_TEST_DATIM.MOY)/IIF(REF_TEST_DATIM.STD=0,0.0000000001,REF_TEST_DATIM.STD))>0,((T_RESULDATIM.VALEUR-REF_TEST_DATIM.MOY)/IIF(REF_TEST_DATIM.STD=0,0.0000000001,REF_TEST_DATIM.STD)),0),1)
              FROM T_RESULDATIM INNER JOIN REF_TEST_DATIM ON T_RESULDATIM.TEST = REF_TEST_DATIM.TEST WHERE (REF_TEST_DATIM.TYPEB=" + sLocTypEtab + ") AND (T_RESULDATIM.TEST=" + iNotest.ToString() + ")";
            double dScore = Convert.ToDouble(oAccesBD.doREQ_SEL(sREQ));
            return dScore.ToString().Replace(",", ".");
        }

        public string GetScoreGHM(int iNotest)
        {
            QUATEVIA.API.PP.UTILS.BD.AccesBD oAccesBD =  new AccesBD(sConxString);
            // Subtracts from PONDER 2 when VALEUR is 1, 1 when VALEUR is 2, and 0 for larger
            // values. When VALEUR is 0 or below, it subtracts PONDER itself. Example with PONDER
            // 5: VALEUR 1 gives 3, 2 gives 4, 7 gives 5, and 0 gives 0.
            string sREQ = @"SELECT REF_TEST_DATIM.PONDER-IIF(T_RESULDATIM.VALEUR>0,IIF(T_RESULDATIM.VALEUR=1,2,IIF(T_RESULDATIM.VALEUR=2,1,0)),REF_TEST_DATIM.PONDER)
                               FROM T_RESULDATIM INNER JOIN REF_TEST_DATIM ON T_RESULDATIM.TEST = REF_TEST_DATIM.TEST WHERE (REF_TEST_DATIM.TYPEB=" + sLocTypEtab + ") AND (T_RESULDATIM.TEST=" + iNotest.ToString() + ")";
            double dScore = Convert.ToDouble(oAccesBD.doREQ_SEL(sREQ));
            return dScore.ToString().Replace(",", ".");
        }

        public string GetScoreABS(int iNotest)
        {
            QUATEVIA.API.PP.UTILS.BD.AccesBD oAccesBD =  new AccesBD(sConxString);
            // Works like GetScoreStd but uses |z|, so deviations on either side count. Example:
            // VALEUR 6, MOY 10, STD 8 and PONDER 4 give 0.5 times 4, which is 2.
            string sREQ = @"SELECT REF_TEST_DATIM.PONDER*IIF(ABS((T_RESULDATIM.VALEUR-REF_TEST_DATIM.MOY)/IIF(REF_TEST_DATIM.STD=0,0.0000000001,REF_TEST_DATIM.STD))<1,ABS((T_RESULDATIM.VALEUR-REF_TEST_DATIM.MOY)/IIF(REF_TEST_DATIM.STD=0,0.0000000001,REF_TEST_DATIM.STD)),1) FROM T_RESULDATIM INNER JOIN REF_TEST_DATIM ON T_RESULDATIM.TEST = REF_TEST_DATIM.TEST WHERE (REF_TEST_DATIM.TYPEB=" + sLocTypEtab + ") AND (T_RESULDATIM.TEST=" + iNotest.ToString() + ")";
            double dScore = Convert.ToDouble(oAccesBD.doREQ_SEL(sREQ));
            return dScore.ToString().Replace(",", ".");
        }

        public string GetScoreABS2Min(int iNotest)
        {
            QUATEVIA.API.PP.UTILS.BD.AccesBD oAccesBD =  new AccesBD(sConxString);
            // Only values below the mean count: the query returns |VALEUR-MOY|/STD when
            // VALEUR<MOY, and 0 otherwise. The cap at 1 and the weight are applied below in C#.
            // Example: VALEUR 6, MOY 10, STD 8 and PONDER 4 give 2; VALEUR 14 gives 0.
            string sREQ = @"SELECT IIF((T_RESULDATIM.VALEUR-REF_TEST_DATIM.MOY)<0,ABS(T_RESULDATIM.VALEUR-REF_TEST_DATIM.MOY)/IIF(REF_TEST_DATIM.STD=0,0.0000000001,REF_TEST_DATIM.STD),0) FROM T_RESULDATIM INNER JOIN REF_TEST_DATIM ON T_RESULDATIM.TEST = REF_TEST_DATIM.TEST WHERE (REF_TEST_DATIM.TYPEB=" + sLocTypEtab + ") AND (T_RESULDATIM.TEST=" + iNotest.ToString() + ")";
            double dEcart = Convert.ToDouble(oAccesBD.doREQ_SEL(sREQ));
            sREQ = @"SELECT REF_TEST_DATIM.PONDER FROM REF_TEST_DATIM WHERE (REF_TEST_DATIM.TYPEB=" + sLocTypEtab + ") AND (REF_TEST_DATIM.TEST=" + iNotest.ToString() + ")";
            double dPonder = Convert.ToDouble(oAccesBD.doREQ_SEL(sREQ));
            return Convert.ToString(dPonder * Math.Min(dEcart, 1)).Replace(",", ".");
        }
    }
}
