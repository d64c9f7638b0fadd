/*
 * Builds the result data of a battery of tests kept in a Jet database reached through OLE DB, and
 * writes result files for each test. The ODSResDatim getter rebuilds a rounded copy of the raw
 * results table and joins it to test labels and to counts of selected rows per test. The same
 * getter fills the per-module score totals that sScoreQ1 and sScoreQ2 read, so it must run before
 * either property. RenvoiDSResSejDATIM rebuilds temporary tables from the stay tables. For each
 * test that selected rows, it then writes an XML file linked to an XSL sheet and three
 * semicolon-separated text files. Every query uses the connection string built in the constructor,
 * either through AccesBD or through plain OleDb connections.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Data.SqlClient;

using System.IO;
using System.Data;
using System.Data.OleDb;


using QUATEVIA.API.PP.UTILS.BD;

namespace REQDATIM {
    /// <summary>
    /// Each instance is bound to one database file, given once to the constructor.
    /// </summary>
    public class ORequetes {

        /// <summary>
        /// Created in the constructor and used only by RecupDSSejDatim for its DROP, SELECT INTO
        /// and CREATE INDEX statements; the other methods declare a local with the same name, which
        /// hides this field.
        /// </summary>
        private AccesBD AbdConnexion;

        /// <summary>
        /// Read by every method that opens a connection; it is public, so a change made after
        /// construction reaches new AccesBD and OleDb objects but not the AbdConnexion field
        /// already built.
        /// </summary>
        public string sConnexion;
        /// <summary>
        /// Replaced with a freshly queried DataSet on every read of ODSResDatim.
        /// </summary>
        private DataSet DsResDatim;
        private DataTable DtResTestMauvais;
        /// <summary>
        /// Stays null until ODSResDatim has been read once; sScoreQ1 and sScoreQ2 dereference it
        /// directly.
        /// </summary>
        private DataTable ScoreModules;

        /// <summary>
        /// sNomBD is the database file path, appended after "Data Source="; for "D:\base.mdb" the
        /// string ends in "Data Source= D:\base.mdb".
        /// </summary>
        public ORequetes( string sNomBD ) {
            
            DsResDatim = new DataSet();
            DtResTestMauvais = new DataTable();
            sConnexion = "Provider = Microsoft.Jet.OLEDB.4.0;Data Source= " + sNomBD;                                
            AbdConnexion = new AccesBD( sConnexion );
        }

        /// <summary>
        /// Returns the REF_TYPE_ETAB rows whose TYPE equals sStat, in a table named REFTYP. A null
        /// sStat is treated as empty text, and each quote is doubled so the value stays inside the
        /// SQL literal: O'X becomes 'O''X'.
        /// </summary>
        public DataTable dtRefTypEtab( string sStat ) {

            AccesBD AbdConnexion = new AccesBD( sConnexion );
            return AbdConnexion.doREQ_SEL_DT( "SELECT * FROM REF_TYPE_ETAB WHERE TYPE = '" + ( sStat ?? "" ).Replace( "'", "''" ) + "'", "REFTYP" );
        }

        public DataSet ODSResDatim {

            // Each read rebuilds T_RESULDATIM2, queries it again and recomputes the module totals,
            // so reading it twice does all the database work twice.
            get {
                DsResDatim = InitDsResDatim();
                // The totals are summed from T_RESULDATIM, the unrounded source, and rounded only
                // after summing. They are stored before the emptiness check, so they are refreshed
                // even when the getter then throws.
                ScoreModules = CalcScoreQ1Q2();
                // RESDATIM is the table name that InitDsResDatim gives to its query result; with
                // no result rows the caller gets an exception instead of an empty DataSet.
                if ( DsResDatim.Tables["RESDATIM"].Rows.Count == 0 ) {
                    throw new Exception( "La table de résultat est vide, veuillez refaire le traitement" );
                }
                return DsResDatim;
            }
        }

       
        /// <summary>
        /// Returns the total score of module 1, or an empty string when it has no score.
        /// </summary>
        public string sScoreQ1 {
            get {
                int iIdx = 0;
                // Linear search for the first row whose TYPEQ is "1". With rows (2, 3.5) and (1,
                // 4.25), iIdx stops at 1 and the property returns "4.25".
                if ( ScoreModules.Rows.Count != 0 ) {
                    while ( iIdx < ScoreModules.Rows.Count && ScoreModules.Rows[iIdx]["TYPEQ"].ToString() != "1" ) {
                        iIdx++;
                    }
                } else {
                    return "";
                }
                // When no row has TYPEQ "1", iIdx ends equal to Count, so the empty string is
                // returned instead of an out-of-range read.
                return iIdx < ScoreModules.Rows.Count ? ScoreModules.Rows[iIdx]["SCORET"].ToString() : "";
            }
        }

        /// <summary>
        /// Returns the total score of module 2, or an empty string when it has no score.
        /// </summary>
        public string sScoreQ2 {
            get {

                int iIdx = 0;

                // Same search as sScoreQ1, matching TYPEQ "2"; an empty table or no matching row
                // gives "".
                if ( ScoreModules.Rows.Count != 0 ) {
                    while ( iIdx < ScoreModules.Rows.Count && ScoreModules.Rows[iIdx]["TYPEQ"].ToString() != "2" ) {
                        iIdx++;
                    }
                } else {
                    return "";
                }

                return iIdx < ScoreModules.Rows.Count ? ScoreModules.Rows[iIdx]["SCORET"].ToString() : "";
            }

        }

        

        /// <summary>
        /// Runs the given statement text as is through doREQ_ACT on a new AccesBD. The returned
        /// value is not checked, so the caller gets no success or failure signal from this method.
        /// </summary>
        public void FaireCeQueLonVeutTest(string sRequete) {
            AccesBD AbdConnexion = new AccesBD( sConnexion );
            AbdConnexion.doREQ_ACT( sRequete );
        }
        

        /// <summary>
        /// Public entry point; all the work, including the creation of the files, happens in
        /// RecupDSSejDatim.
        /// </summary>
        public void RenvoiDSResSejDATIM(string sDirFmt,string sDirRes, string sFicRss) {
            RecupDSSejDatim( sDirFmt, sDirRes, sFicRss );
        }
        
        /************************************************************************************/
        // Initialise la table chargée du résultat de la batterie de tests
        private DataSet InitDsResDatim() {
            // Works in three steps that must stay in this order: drop the copy table, recreate it,
            // then fill it, before the joined read.
            AccesBD AbdConnexion = new AccesBD( sConnexion );

            // The result of the drop is ignored, so a run where T_RESULDATIM2 does not yet exist
            // still goes on to CREATE.
            AbdConnexion.doREQ_ACT(@"DROP TABLE T_RESULDATIM2");

            // The column scales match the ROUND(…, 6) in the insert below, so the copied values
            // fit DECIMAL(12,6).
            if ( !AbdConnexion.doREQ_ACT( @"CREATE TABLE T_RESULDATIM2 (
                TEST INTEGER,
                VALEUR DECIMAL (12,6),
                SCORE DECIMAL(12,6),
                ALERTE INTEGER,
                CATETAB INTEGER,
                MOY DECIMAL(12,6),
                STD DECIMAL(12,6))" ) ) {

                throw new Exception( "Problème d'accès à la base de données" );
            }

            // Copies every T_RESULDATIM row with the decimal columns rounded to 6 places; CATETAB
            // is copied but not selected by the query below.
            if ( !AbdConnexion.doREQ_ACT( @"INSERT INTO T_RESULDATIM2 (TEST, VALEUR ,SCORE,ALERTE,CATETAB,MOY,STD)
            SELECT  TEST,
                    ROUND(VALEUR,6),
                    ROUND(SCORE,6),
                    ALERTE,
                    CATETAB,
                    ROUND(MOY,6),
                    ROUND(STD,6)                   
                    FROM T_RESULDATIM" ) ) {

                throw new Exception( "Problème d'accès à la base de données" );
            }

            try {
                // The inner LEFT JOIN attaches to each result row NBRSA, the count of RES_RSA_ELUS
                // rows with the same NOTEST, so a test with no selected row keeps a null NBRSA.
                // The comma join with REF_LIB_TEST then drops result rows whose TEST has no label.
                // Rows come back ordered by test number.
                return AbdConnexion.doREQ_SEL_DS( @"SELECT RES2.TEST, REF_LIB_TEST.LIBTEST, RES2.NBRSA, REF_LIB_TEST.TYPEQ,RES2.VALEUR,RES2.SCORE,RES2.ALERTE,RES2.STD,RES2.MOY
                                                                        FROM(SELECT DAT.TEST, RES.NBRSA, DAT.VALEUR,DAT.SCORE,DAT.ALERTE,DAT.STD,DAT.MOY 
                                                                        FROM	(SELECT T_RESULDATIM2.CATETAB,T_RESULDATIM2.TEST,T_RESULDATIM2.VALEUR,T_RESULDATIM2.SCORE,T_RESULDATIM2.ALERTE,T_RESULDATIM2.STD,T_RESULDATIM2.MOY 
                                                                        FROM T_RESULDATIM2) AS DAT 
                                                                        LEFT JOIN 
                                                                        (SELECT COUNT(*) AS NBRSA, NOTEST 
                                                                        FROM RES_RSA_ELUS 
                                                                        GROUP BY NOTEST) AS RES
                                                                        on RES.NOTEST=DAT.TEST) AS RES2, REF_LIB_TEST
                                                                        WHERE REF_LIB_TEST.TEST =RES2.TEST 
                                                                        ORDER BY RES2.TEST", "RESDATIM" );
            } catch ( Exception err ) {
                // The new exception keeps the message and the caught exception's InnerException,
                // but not the caught exception itself.
                throw new Exception( err.Message, err.InnerException );
            } finally {
                // Only clears the local reference; the result is already returned.
                AbdConnexion = null;
            }
        }

        /********************************************************************/
        /* Calcul du score total par module                                 */
        /********************************************************************/
        
        private DataTable CalcScoreQ1Q2() {

            // Sums SCORE per TYPEQ across the result rows whose TEST has a label in REF_LIB_TEST,
            // rounded to 6 places; two type-1 tests scoring 1.5 and 2.25 give one row with TYPEQ 1
            // and SCORET 3.75.
            AccesBD AbdConnexion = new AccesBD( sConnexion );
            try {
                return AbdConnexion.doREQ_SEL_DT( "SELECT TYPEQ, ROUND(SUM(SCORE),6) AS SCORET " +
                                                                     " FROM T_RESULDATIM, REF_LIB_TEST WHERE REF_LIB_TEST.TEST= T_RESULDATIM.TEST GROUP BY TYPEQ", "SCORETOT" );
            } catch ( Exception err ) {
                throw new Exception( err.Message, err.InnerException );
            } finally {
                AbdConnexion = null;
            }
        }
        /****************************************************************************************/

        private void RecupDSSejDatim(string sDirFmt,string sDirRes, string sFicRss) {

            StringBuilder sqLigneEnCours = new StringBuilder();

            // Placeholder previous NUMRSS, so the first row of each test opens a new NUMRSS
            // element, provided no real NUMRSS equals it.
            string sNumRssPrec = "$@@@@@#";
            // True while no NUMRSS element is open in the current XML file; it decides whether a
            // closing tag must be written before a new one opens.
            bool bFinS = true;
            string sDate = string.Empty;

            string sTest = "";
            string sLibTest = "";
            StreamWriter swFmt = null;
            StreamWriter swResFix = null;
            StreamWriter swResDia = null;
            StreamWriter swResAct = null;

            // The readers are nested: the test reader and the stay reader stay open while the
            // label, diagnosis and act readers run for each row.
            OleDbDataReader odrResRss = null;
            OleDbDataReader odrResFix = null;
            OleDbDataReader odrResDas = null;
            OleDbDataReader odrResAct = null;
            OleDbDataReader odrTest = null;
            OleDbDataReader odrResLibErrVerr = null;
            OleDbDataReader odrResProv = null;
            OleDbDataReader odrResDest = null;
            OleDbDataReader odrResModEnt = null;
            OleDbDataReader odrResModSor = null;

            // An OleDbConnection carries only one open data reader at a time, so each reader gets
            // its own connection and command.
            OleDbConnection odcResRss = new OleDbConnection( sConnexion );
            OleDbCommand odcmResRss = new OleDbCommand();
            odcmResRss.Connection = odcResRss;

            OleDbConnection odcDas = new OleDbConnection( sConnexion );
            OleDbCommand odcmDas = new OleDbCommand();
            odcmDas.Connection = odcDas;

            OleDbConnection odcAct = new OleDbConnection( sConnexion );
            OleDbCommand odcmAct = new OleDbCommand();
            odcmAct.Connection = odcAct;

            OleDbConnection odcFix = new OleDbConnection( sConnexion );
            OleDbCommand odcmFix = new OleDbCommand();
            odcmFix.Connection = odcFix;
            
            OleDbConnection odcTest = new OleDbConnection( sConnexion );
            OleDbCommand odcmTest = new OleDbCommand();
            odcmTest.Connection = odcTest;

            OleDbConnection odcErrVerr = new OleDbConnection( sConnexion );
            OleDbCommand odcmErrVerr = new OleDbCommand();
            odcmErrVerr.Connection = odcErrVerr;

            OleDbConnection odcProv = new OleDbConnection( sConnexion );
            OleDbCommand odcmProv = new OleDbCommand();
            odcmProv.Connection = odcProv;

            OleDbConnection odcDest = new OleDbConnection( sConnexion );
            OleDbCommand odcmDest = new OleDbCommand();
            odcmDest.Connection = odcDest;

            OleDbConnection odcModEnt = new OleDbConnection( sConnexion );
            OleDbCommand odcmModEnt = new OleDbCommand();
            odcmModEnt.Connection = odcModEnt;

            OleDbConnection odcModSor = new OleDbConnection( sConnexion );
            OleDbCommand odcmModSor = new OleDbCommand();
            odcmModSor.Connection = odcModSor;

            try {
                // The drop results are ignored, so missing temporary tables on a first run do not
                // stop the rebuild that follows.
                AbdConnexion.doREQ_ACT( "DROP TABLE TMP_ACT" );
                AbdConnexion.doREQ_ACT( "DROP TABLE TMP_RSS" );
                AbdConnexion.doREQ_ACT( "DROP TABLE TMP_DAS" );
                AbdConnexion.doREQ_ACT( "DROP TABLE TMP_TEST" );
                AbdConnexion.doREQ_ACT( "DROP TABLE TMP_ENRGT" );


                // Copies the act rows with their short label; the LEFT JOIN keeps codes that have
                // no label, which leaves LIBACT null.
                AbdConnexion.doREQ_ACT( @"SELECT T_RSS_ACT.NUMRSS, T_RSS_ACT.NUMSEQRUM, T_RSS_ACT.NUMSEQCODE, T_RSS_ACT.CODE, LIBCCAM.LIBCOURT AS LIBACT INTO TMP_ACT
                                            FROM T_RSS_ACT LEFT JOIN LIBCCAM ON T_RSS_ACT.CODE = LIBCCAM.CODE" );

                // Same copy for the diagnosis rows, with the long label in LIBDAS.
                AbdConnexion.doREQ_ACT( @"SELECT T_RSS_DIA.NUMRSS, T_RSS_DIA.NUMSEQRUM, T_RSS_DIA.NUMSEQCODE, T_RSS_DIA.CODE, LIBCIM10.LIBLONG AS LIBDAS INTO TMP_DAS
                                            FROM T_RSS_DIA LEFT JOIN LIBCIM10 ON T_RSS_DIA.CODE = LIBCIM10.CODE" );

                // One row per T_TRA entry, carrying its stay fields, the labels of DP, DR and the
                // group, and the group and code from T_RSA. Every join is a LEFT JOIN, so rows are
                // kept when a label or an RSA match is missing.
                AbdConnexion.doREQ_ACT( @"SELECT T_RSS.NUMSEQRUM, T_RSS.GROUPAGE, T_RSS.DATENAISS, T_RSS.NUMRSS, T_RSS.NUMADMIN, T_RSS.SEXE, T_RSS.UM, T_RSS.DATENT, T_RSS.MODENT, T_RSS.PROV, T_RSS.DATSOR, T_RSS.MODSOR, T_RSS.DEST, T_RSS.POIDSENT, T_RSS.NBSEANCE, T_RSS.NBDAS, T_RSS.NBACT, T_RSS.DP, LIBCIM10.LIBLONG AS LIBDP, T_RSS.DR, LIBCIM10_1.LIBLONG AS LIBDR, LIBGHMFG.LIBCOURT AS LIBGRP, T_RSS.IGS2, T_RSA.GHMGENRSA AS GRPDALIA, LIBGHMFG_1.LIBCOURT AS LIBGRPDALIA, T_RSA.CRGENRSA AS CRDALIA INTO TMP_RSS
                                            FROM (T_TRA LEFT JOIN (T_RSA LEFT JOIN LIBGHMFG AS LIBGHMFG_1 ON T_RSA.GHMGENRSA = LIBGHMFG_1.CODE) ON T_TRA.CLERSA = T_RSA.INDRSA) LEFT JOIN (((T_RSS LEFT JOIN LIBCIM10 AS LIBCIM10_1 ON T_RSS.DR = LIBCIM10_1.CODE) LEFT JOIN LIBCIM10 ON T_RSS.DP = LIBCIM10.CODE) LEFT JOIN LIBGHMFG ON T_RSS.GROUPAGE = LIBGHMFG.CODE) ON T_TRA.NUMRSS = T_RSS.NUMRSS" );

                // Joins the stay fields, separated by semicolons, into one ENRGT string per stay
                // row; these strings are written as they are to each test's .fix file.
                AbdConnexion.doREQ_ACT( @"SELECT NUMRSS,NUMSEQRUM,NUMRSS+';'+NUMSEQRUM+';'+NUMADMIN+';'+DATENAISS+';'+SEXE+';'+GROUPAGE+';'+UM+';'+DATENT+';'+MODENT+';'+PROV+';'+DATSOR+';'+MODSOR+';'+DEST+';'+POIDSENT+';'+NBSEANCE+';'+DP+';'+DR+';'+IGS2+';'+NBDAS+';'+NBACT AS ENRGT INTO TMP_ENRGT FROM T_RSS" );


                // Maps each test to the NUMRSS values it selected. The inner joins keep only
                // selected rows that reach T_TRA through T_RSA, and one NUMRSS may appear under
                // several tests.
                AbdConnexion.doREQ_ACT( @"SELECT RES_RSA_ELUS.NOTEST, T_TRA.NUMRSS INTO TMP_TEST
                                        FROM (RES_RSA_ELUS INNER JOIN T_RSA ON RES_RSA_ELUS.NOBS = T_RSA.NOBS) INNER JOIN T_TRA ON T_RSA.INDRSA = T_TRA.CLERSA" );

                // Indexes on the keys used by the per-test IN subqueries and the per-row lookups;
                // WITH IGNORE NULL leaves rows with a null key out of each index.
                AbdConnexion.doREQ_ACT( "CREATE INDEX IDX1 ON TMP_ACT(NUMRSS) WITH IGNORE NULL" );
                AbdConnexion.doREQ_ACT( "CREATE INDEX IDX2 ON TMP_ACT(NUMSEQRUM) WITH IGNORE NULL" );
                AbdConnexion.doREQ_ACT( "CREATE INDEX IDX3 ON TMP_ACT(NUMSEQCODE) WITH IGNORE NULL" );
                AbdConnexion.doREQ_ACT( "CREATE INDEX IDX4 ON TMP_DAS(NUMRSS) WITH IGNORE NULL" );
                AbdConnexion.doREQ_ACT( "CREATE INDEX IDX5 ON TMP_DAS(NUMSEQRUM) WITH IGNORE NULL" );
                AbdConnexion.doREQ_ACT( "CREATE INDEX IDX6 ON TMP_DAS(NUMSEQCODE) WITH IGNORE NULL" );
                AbdConnexion.doREQ_ACT( "CREATE INDEX IDX7 ON TMP_RSS(NUMRSS) WITH IGNORE NULL" );
                AbdConnexion.doREQ_ACT( "CREATE INDEX IDX8 ON TMP_RSS(NUMSEQRUM) WITH IGNORE NULL" );
                AbdConnexion.doREQ_ACT( "CREATE INDEX IDX9 ON TMP_ENRGT(NUMRSS) WITH IGNORE NULL" );
                AbdConnexion.doREQ_ACT( "CREATE INDEX IDX10 ON TMP_ENRGT(NUMSEQRUM) WITH IGNORE NULL" );
                AbdConnexion.doREQ_ACT( "CREATE INDEX IDX11 ON TMP_TEST(NUMRSS) WITH IGNORE NULL" );
                AbdConnexion.doREQ_ACT( "CREATE INDEX IDX12 ON TMP_TEST(NOTEST) WITH IGNORE NULL" );

               
                // One pass per distinct test that has a label in REF_LIB_TEST; each pass writes
                // its own set of four files.
                odcmTest.CommandText = @"SELECT DISTINCT(TMP_TEST.NOTEST), REF_LIB_TEST.LIBTEST FROM TMP_TEST, REF_LIB_TEST WHERE TMP_TEST.NOTEST = REF_LIB_TEST.TEST";

                odcTest.Open();
                odrTest = odcmTest.ExecuteReader();

                while ( odrTest.Read() ) {

                    // Reset per test so that the XML nesting of one file does not depend on the
                    // previous test.
                    bFinS = true;
                    sNumRssPrec = "$@@@@@#";

                    sTest = odrTest["NOTEST"].ToString();
                    sLibTest = odrTest["LIBTEST"].ToString();
                
                    // For test 12 the files are sDirFmt\12.xml and sDirRes\res_test12.fix.txt,
                    // .dia.txt and .act.txt; append is false, so existing files are overwritten.
                    swFmt = new StreamWriter( sDirFmt + @"\" + sTest + @".xml", false, Encoding.Default );
                    swResFix = new StreamWriter( sDirRes + @"\res_test" + sTest + @".fix.txt", false, Encoding.Default );
                    swResDia = new StreamWriter( sDirRes + @"\res_test" + sTest + @".dia.txt", false, Encoding.Default );
                    swResAct = new StreamWriter( sDirRes + @"\res_test" + sTest + @".act.txt", false, Encoding.Default );
                    try {
                        // The test number is put into the SQL unquoted and compared as a number.
                        // INT(NUMSEQRUM) sorts the sequence numbers numerically, so "10" comes
                        // after "9".
                        odcmFix.CommandText = @"SELECT ENRGT FROM TMP_ENRGT WHERE NUMRSS IN (SELECT NUMRSS FROM TMP_TEST WHERE NOTEST = " + sTest + ") ORDER BY NUMRSS ASC , INT(NUMSEQRUM) ASC";

                        odcFix.Open();
                        odrResFix = odcmFix.ExecuteReader();
                        while(odrResFix.Read()){
                            swResFix.WriteLine( "{0}", odrResFix["ENRGT"] );                        
                        }

                        // The declared encoding is taken from Encoding.Default, the same encoding
                        // the writer uses, so the declaration matches the bytes on disk.
                        swFmt.WriteLine( "<?xml version=" + '"' + "1.0" + '"' + " encoding=" + '"' + Encoding.Default.WebName + '"' + "?>" );
                        // The stylesheet path is relative, one folder above the XML file.
                        swFmt.WriteLine( "<?xml:stylesheet href=" + '"' + @"..\test_datim.xsl" + '"' + " type=" + '"' + "text/xsl" + '"' + "?>" );
                        swFmt.WriteLine( "<RESTEST>" );

                        // The results folder is recorded inside the XML, in CDATA so that
                        // backslashes and other characters stay literal.
                        swFmt.WriteLine( "<RESDIR><![CDATA[{0}]]></RESDIR>", sDirRes );
                        swFmt.WriteLine( "<TEST>{0}</TEST>", sTest );
                        swFmt.WriteLine( "<LIBTEST><![CDATA[{0}]]></LIBTEST>", sLibTest );
                        
                        // Same ordering as the .fix query. Grouping rows into NUMRSS elements
                        // depends on all rows of one NUMRSS being next to each other.
                        odcmResRss.CommandText = @"SELECT * FROM TMP_RSS WHERE NUMRSS IN (SELECT NUMRSS FROM TMP_TEST WHERE NOTEST =" + sTest + ") ORDER BY NUMRSS ASC , INT(NUMSEQRUM) ASC";

                        odcResRss.Open();
                        odrResRss = odcmResRss.ExecuteReader();
                                                
                        // With no rows, an opening tag is still written so the closing tag that
                        // the finally block always writes has a match; the file then holds one
                        // empty NUMRSS element.
                        if ( !odrResRss.HasRows ) {
                            swFmt.WriteLine( "<NUMRSS>" );
                        }
                        while ( odrResRss.Read() ) {

                            // A NUMRSS different from the previous row starts a new stay: the open
                            // element is closed if there is one, and a new one is opened with the
                            // stay-level fields.
                            if ( string.Compare( sNumRssPrec, odrResRss["NUMRSS"].ToString() ) != 0 ) {
                                if ( !bFinS ) {
                                    swFmt.WriteLine( "</NUMRSS>" );
                                }
                                
                                swFmt.WriteLine( "<NUMRSS>" );
                                swFmt.WriteLine( "<SEJOUR>{0}</SEJOUR>", odrResRss["NUMRSS"] );
                                swFmt.WriteLine( "<NUMADMIN>{0}</NUMADMIN>", odrResRss["NUMADMIN"] );
                                // Dates are read as day, month and year in eight characters.
                                // "01021980" gives 01/02/1980, and a seven-character "1021980" is
                                // padded to " 1021980", giving " 1/02/1980". Characters beyond
                                // eight are dropped, and an empty value gives "  /  /    ".
                                sDate = odrResRss["DATENAISS"].ToString().PadLeft( 8, ' ' );
                                swFmt.WriteLine( "<DATNAISS>{0}/{1}/{2}</DATNAISS>", sDate.Substring(  0, 2 ), sDate.Substring( 2, 2 ), sDate.Substring( 4, 4 ) );
                                swFmt.WriteLine( "<SEXE>{0}</SEXE>", odrResRss["SEXE"] );
                                swFmt.WriteLine( "<TEST>{0}</TEST>", sTest );

                                bFinS = false;
                            }

                            try {

                                odcmErrVerr.CommandText = @"SELECT LIBCOURT FROM LIBERRFG WHERE CODE = ?";
                                odcmErrVerr.Parameters.Clear();
                                // The code is padded with leading zeros to three characters before
                                // lookup, so "5" is searched as "005".
                                odcmErrVerr.Parameters.AddWithValue( "@CODE", odrResRss["CRDALIA"].ToString().PadLeft(3, '0') );
                                
                                odcErrVerr.Open();
                                odrResLibErrVerr = odcmErrVerr.ExecuteReader();

                                odcmProv.CommandText = @"SELECT LIBCOURT FROM LIBPROV WHERE CODE = ?";
                                odcmProv.Parameters.Clear();
                                odcmProv.Parameters.AddWithValue( "@CODE", odrResRss["PROV"].ToString() );
                                odcProv.Open();
                                odrResProv = odcmProv.ExecuteReader();

                                odcmDest.CommandText = @"SELECT LIBCOURT FROM LIBDEST WHERE CODE = ?";
                                odcmDest.Parameters.Clear();
                                odcmDest.Parameters.AddWithValue( "@CODE", odrResRss["DEST"].ToString() );
                                odcDest.Open();
                                odrResDest = odcmDest.ExecuteReader();

                                odcmModEnt.CommandText = @"SELECT LIBCOURT FROM LIBMODENT WHERE CODE = ?";
                                odcmModEnt.Parameters.Clear();
                                odcmModEnt.Parameters.AddWithValue( "@CODE", odrResRss["MODENT"].ToString() );
                                odcModEnt.Open();
                                odrResModEnt = odcmModEnt.ExecuteReader();

                                odcmModSor.CommandText = @"SELECT LIBCOURT FROM LIBMODSOR WHERE CODE = ?";
                                odcmModSor.Parameters.Clear();
                                odcmModSor.Parameters.AddWithValue( "@CODE", odrResRss["MODSOR"].ToString() );
                                odcModSor.Open();
                                odrResModSor = odcmModSor.ExecuteReader();

                                // One RUM element per TMP_RSS row, that is, per NUMSEQRUM of the
                                // stay.
                                swFmt.WriteLine( "<RUM>" );
                                swFmt.WriteLine( "<GRP><![CDATA[{0} :{1}]]></GRP>", odrResRss["GROUPAGE"], odrResRss["LIBGRP"] );
                                swFmt.WriteLine( "<GRPDALIA><![CDATA[{0} :{1}]]></GRPDALIA>", odrResRss["GRPDALIA"], odrResRss["LIBGRPDALIA"] );

                                //Nouveau champ CRDALIA
                                if ( odrResLibErrVerr.Read() ) {
                                    // With no matching label, no CRDALIA element is written at
                                    // all, unlike the fields below.
                                    swFmt.WriteLine( "<CRDALIA><![CDATA[{0}]]></CRDALIA>", odrResLibErrVerr["LIBCOURT"].ToString().ToLower() );
                                }


                                // With a label the element holds the code and the lowercased
                                // label, as "8 (label)"; without one it holds only the code.
                                if ( odrResModEnt.Read() ) {
                                    swFmt.WriteLine( "<MODENT>{0} ({1})</MODENT>", odrResRss["MODENT"], odrResModEnt["LIBCOURT"].ToString().ToLower() );
                                } else {
                                    swFmt.WriteLine( "<MODENT>{0}</MODENT>", odrResRss["MODENT"] );
                                }

                                if ( odrResModSor.Read() ) {
                                    swFmt.WriteLine( "<MODSOR>{0} ({1})</MODSOR>", odrResRss["MODSOR"], odrResModSor["LIBCOURT"].ToString().ToLower() );
                                } else {
                                    swFmt.WriteLine( "<MODSOR>{0}</MODSOR>", odrResRss["MODSOR"] );
                                }

                                swFmt.WriteLine( "<UM>{0}</UM>", odrResRss["UM"] );

                                if ( odrResProv.Read() ) {
                                    swFmt.WriteLine( "<PROV>{0} ({1})</PROV>", odrResRss["PROV"], odrResProv["LIBCOURT"].ToString().ToLower() );
                                } else {
                                    swFmt.WriteLine( "<PROV>{0}</PROV>", odrResRss["PROV"] );
                                }
                                
                                if ( odrResDest.Read() ) {
                                    swFmt.WriteLine( "<DEST>{0} ({1})</DEST>", odrResRss["DEST"], odrResDest["LIBCOURT"].ToString().ToLower() );
                                } else {
                                    swFmt.WriteLine( "<DEST>{0}</DEST>", odrResRss["DEST"] );
                                }
                                // Entry and exit dates are cut the same way as the birth date.
                                sDate = odrResRss["DATENT"].ToString().PadLeft( 8, ' ' );
                                swFmt.WriteLine( "<DATENT>{0}/{1}/{2}</DATENT>", sDate.Substring( 0, 2 ), sDate.Substring( 2, 2 ), sDate.Substring( 4, 4 ) );
                                sDate = odrResRss["DATSOR"].ToString().PadLeft( 8, ' ' );
                                swFmt.WriteLine( "<DATSOR>{0}/{1}/{2}</DATSOR>", sDate.Substring( 0, 2 ), sDate.Substring( 2, 2 ), sDate.Substring( 4, 4 ) ); 

                                swFmt.WriteLine( "<POIDS>{0}</POIDS>", odrResRss["POIDSENT"] );
                                swFmt.WriteLine( "<NBSEANCE>{0}</NBSEANCE>", odrResRss["NBSEANCE"] );
                                swFmt.WriteLine( "<IGS2>{0}</IGS2>", odrResRss["IGS2"] );
                                // The labels go in an attribute, so SecurityElement.Escape
                                // replaces the XML special characters; the codes themselves are
                                // written unescaped.
                                swFmt.WriteLine( "<DP libelle=\"{0}\">{1}</DP>", System.Security.SecurityElement.Escape( odrResRss["LIBDP"].ToString() ), odrResRss["DP"] );
                                swFmt.WriteLine( "<DR libelle=\"{0}\">{1}</DR>", System.Security.SecurityElement.Escape( odrResRss["LIBDR"].ToString() ), odrResRss["DR"] );

                            } catch {

                                // Closes the partly written RUM element before the exception goes
                                // up; the finally block still closes every lookup reader and
                                // connection.
                                swFmt.WriteLine( "</RUM>" );
                                throw;
                            } finally {
                                // Each reader is closed before its connection; the connections
                                // must be closed here because they are opened again for the next
                                // row.
                                if ( odrResLibErrVerr != null ) odrResLibErrVerr.Close();
                                odcErrVerr.Close();
                                if ( odrResProv != null ) odrResProv.Close();
                                odcProv.Close();
                                if ( odrResDest != null ) odrResDest.Close();
                                odcDest.Close();
                                if ( odrResModEnt != null ) odrResModEnt.Close();
                                odcModEnt.Close();
                                if ( odrResModSor != null ) odrResModSor.Close();
                                odcModSor.Close();
                            }
                            
                            try {
                                // Diagnoses of this exact RUM, matched on both NUMRSS and
                                // NUMSEQRUM and ordered numerically by sequence.
                                odcmDas.CommandText = @"SELECT * FROM TMP_DAS WHERE NUMRSS = ? AND NUMSEQRUM = ? ORDER BY INT (NUMSEQCODE) ASC";
                                odcmDas.Parameters.Clear();
                                odcmDas.Parameters.AddWithValue( "@NUMRSS", odrResRss["NUMRSS"].ToString() );
                                odcmDas.Parameters.AddWithValue( "@NUMSEQRUM", odrResRss["NUMSEQRUM"].ToString() );
                                odcDas.Open();
                                odrResDas = odcmDas.ExecuteReader();
                                while ( odrResDas.Read() ) {
                                    // The name attribute holds the sequence as an integer, so "03"
                                    // becomes 3. A non-numeric value throws, and the catch below
                                    // closes the RUM.
                                    swFmt.WriteLine( "<DAS name=\"{0}\"><![CDATA[{1} :{2}]]></DAS>", Convert.ToInt32(odrResDas["NUMSEQCODE"].ToString()), odrResDas["CODE"], odrResDas["LIBDAS"] );
                                    // One line per diagnosis in the .dia file:
                                    // NUMRSS;NUMSEQRUM;NUMSEQCODE;CODE, with the sequence kept as
                                    // stored.
                                    swResDia.WriteLine( "{0};{1};{2};{3}", odrResDas["NUMRSS"], odrResDas["NUMSEQRUM"], odrResDas["NUMSEQCODE"], odrResDas["CODE"] );
                                }
                            } catch {
                                swFmt.WriteLine( "</RUM>" );
                                throw;
                            } finally {
                                if ( odrResDas != null ) odrResDas.Close();
                                odcDas.Close();
                            }
                            
                            try {
                                // Acts of this RUM, handled like the diagnoses but written to the
                                // .act file.
                                odcmAct.CommandText = @"SELECT * FROM TMP_ACT WHERE NUMRSS = ? AND NUMSEQRUM = ? ORDER BY INT (NUMSEQCODE) ASC";
                                odcmAct.Parameters.Clear();
                                odcmAct.Parameters.AddWithValue( "@NUMRSS", odrResRss["NUMRSS"].ToString() );
                                odcmAct.Parameters.AddWithValue( "@NUMSEQRUM", odrResRss["NUMSEQRUM"].ToString() );
                                odcAct.Open();
                                odrResAct = odcmAct.ExecuteReader();
                                while ( odrResAct.Read() ) {
                                    swFmt.WriteLine( "<ACTE name=\"{0}\"><![CDATA[{1} :{2}]]></ACTE>", Convert.ToInt32( odrResAct["NUMSEQCODE"] ), odrResAct["CODE"], odrResAct["LIBACT"] );
                                    swResAct.WriteLine( "{0};{1};{2};{3}", odrResAct["NUMRSS"], odrResAct["NUMSEQRUM"], odrResAct["NUMSEQCODE"], odrResAct["CODE"] );
                                }
                            } catch {
                                swFmt.WriteLine( "</RUM>" );
                                throw;
                            } finally {
                                if ( odrResAct != null ) odrResAct.Close();
                                odcAct.Close();
                            }
                            
                            // Updated only once the whole RUM is written, so the next row is
                            // compared with this stay's NUMRSS.
                            sNumRssPrec = odrResRss["NUMRSS"].ToString();
                            swFmt.WriteLine( "</RUM>" );
                        }

                    } catch {
                        // Passes the exception up unchanged; the finally block below still
                        // finishes and closes the test's files.
                        throw;

                    } finally {
                        // Runs on success and on failure, so each of the four files is closed.
                        if ( odrResFix != null ) odrResFix.Close();
                        odcFix.Close();
                        odcResRss.Close();
                        if ( odrResRss != null ) odrResRss.Close();

                        // These tags are written even after an error, so the XML file always ends
                        // with its closing tags; on success exactly one NUMRSS element is still
                        // open here.
                        swFmt.WriteLine( "</NUMRSS>" );
                        swFmt.WriteLine( "</RESTEST>" );

                        swResFix.Close();
                        swResDia.Close();
                        swResAct.Close();

                        swFmt.Close();

                    }
                }

            } catch ( Exception er ) {
                // Shows the original message, then replaces the exception with one that has a
                // fixed message and no inner exception.
                MessageBox.Show( er.Message );
                throw new Exception( "Problème lors de la constituton des fichiers de résultats" );
            } finally {
                // Cleanup for every object; calling Close on an OleDbConnection that is already
                // closed has no effect, so closing them all here is harmless.
                if ( odrTest != null ) odrTest.Close();
                odcmTest.Dispose();
                odcmAct.Dispose();
                odcmDas.Dispose();
                odcmFix.Dispose();
                odcmModSor.Dispose();
                odcmErrVerr.Dispose();
                odcmModEnt.Dispose();
                odcmProv.Dispose();
                odcAct.Close();
                odcAct.Dispose();
                odcDas.Close();
                odcDas.Dispose();
                odcResRss.Close();
                odcResRss.Dispose();
                odcModSor.Close();
                odcModSor.Dispose();
                odcTest.Close();
                odcTest.Dispose();
                odcFix.Close();
                odcFix.Dispose();
                odcErrVerr.Close();
                odcErrVerr.Dispose();
                odcModEnt.Close();
                odcModEnt.Dispose();
                odcProv.Close();
                odcProv.Dispose();
                odcmDest.Dispose();
                odcDest.Close();
                odcDest.Dispose();
            }
        }

        /// <summary>
        /// Turns an eight-character date in day, month, year order into dd/MM/yyyy through a
        /// DateTime, so "01021980" gives "01/02/1980".
        /// </summary>
        private string RenvoiDate10( string sDateDonnee ) {
            DateTime DatTmp;
            string sDateRes;
            try {
                // Any other length is returned unchanged, so "1021980" comes back as it was.
                if ( sDateDonnee.Length == 8 ) {
                    DatTmp = new DateTime( Convert.ToInt32( sDateDonnee.Substring( 4, 4 ) ),
                                         Convert.ToInt32( sDateDonnee.Substring( 2, 2 ) ),
                                         Convert.ToInt32( sDateDonnee.Substring( 0, 2 ) ) );
                    sDateRes = DatTmp.Day.ToString( "00" ) + "/" + DatTmp.Month.ToString( "00" ) + "/" + DatTmp.Year.ToString( "0000" );
                } else {
                    sDateRes = sDateDonnee;
                }
            } catch {
                // An impossible date such as "32131980" makes the DateTime constructor throw and
                // the input is returned unchanged; a null input throws on Length and null is
                // returned.
                sDateRes = sDateDonnee;
            }

            return sDateRes;
        }

    }
}
