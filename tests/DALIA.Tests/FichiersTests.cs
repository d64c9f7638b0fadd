/*
 * Runs the file converters on small files written to a fresh folder. DecRSS splits RSS lines of
 * one version into fixed-part, diagnosis and act files. RSA2DATIM turns RSA lines of four versions
 * into one line each. OutilsTransformation applies an XML field format and joins the HOSP-PMSI
 * admission numbers. Any2ansi strips marks and control characters, and CTrier sorts a file in
 * place. Each test compares the output files line by line with the expected text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using FileTransformer;
using QUATEVIA.API.PP.DATIM.RSA;
using QUATEVIA.API.PP.MCO.DALIA;
using QUATEVIA.API.PP.UTILS;
using Xunit;

namespace DALIA.Tests
{
    /// <summary>
    /// The file conversions: RSS split, RSA conversion, reformatting, ANSI cleaning, native sort.
    /// </summary>
    public class FichiersTests
    {
        [Theory]
        [InlineData("111", "113")]
        [InlineData("113", "111")]
        public void DecouperRSS_SplitsOneVersionIntoFixedPartDiagnosesAndActs(string sVersion, string sAutre)
        {
            string sDir = Outils.Dossier();
            // k is the padded width of the stay number in the fixed part (20 for version 113, 7
            // for 111), and iNbDas is the offset Outils.Rum gives the field overwritten next.
            int k = sVersion == "113" ? 20 : 7;
            int iNbDas = sVersion == "113" ? 125 : 103;
            string sSansCompte = Outils.Rum(sVersion, "2222222", "UM03", "J189", new[] { "I10" }, new string[0]);
            // With "XX" at that offset, this stay's I10 diagnosis is expected in no diagnosis
            // line, though its fixed part is still written as the third line.
            sSansCompte = sSansCompte.Substring(0, iNbDas) + "XX" + sSansCompte.Substring(iNbDas + 2);
            // The third line is in the other version, so no output file is expected to contain
            // stay 3333333.
            string sFic = Outils.Fichier(sDir, "rss.txt",
                Outils.Rum(sVersion, "1111111", "UM01", "I10", new[] { "E119", "J189" }, new[] { "DEQP003" }),
                Outils.Rum(sVersion, "1111111", "UM02", "K359", new string[0], new string[0]),
                Outils.Rum(sAutre, "3333333", "UM01", "I10", new[] { "E119" }, new string[0]),
                sSansCompte);

            DecRSS oDec = new DecRSS();
            oDec.FileToProcess = sFic;
            oDec.ResultDir = sDir;
            oDec.DecouperRSS(sVersion);

            string[] tFix = File.ReadAllLines(Path.Combine(sDir, "rss_fix.txt"));
            // Each fixed line begins with a two-digit counter that restarts at 01 for each stay:
            // 01 and 02 for stay 1111111, then 01 for 2222222.
            Assert.Equal(new[] { "01", "02", "01" }, tFix.Select(l => l.Substring(0, 2)));
            Assert.Equal("2222222".PadRight(k), tFix[2].Substring(29, k));
            // The key is the padded stay number plus the counter "01". A diagnosis line then adds
            // its rank and the code padded to 6; the act line adds "01", the code and "/0".
            string sCle = "1111111".PadRight(k) + "01";
            Assert.Equal(new[] { sCle + "01E119  ", sCle + "02J189  " }, File.ReadAllLines(Path.Combine(sDir, "rss_das.txt")));
            Assert.Equal(new[] { sCle + "01DEQP003/0" }, File.ReadAllLines(Path.Combine(sDir, "rss_act.txt")));
        }

        /// <summary>
        /// Builds one RSA line: iFixe spaces with the version at 9, "02" at 50 and "020001" at
        /// iPosNbDas. After that come 2 * iLgUm 'U' characters, two 6-character diagnoses, and one
        /// act of iLgAct dashes holding "DEQP0030" at iPosCode and "03" at iPosNb.
        /// </summary>
        private static string Rsa(string sVersion, int iFixe, int iPosNbDas, int iLgUm, int iLgAct, int iPosCode, int iPosNb)
        {
            StringBuilder sb = new StringBuilder(new string(' ', iFixe));
            sb.Remove(9, 3).Insert(9, sVersion).Remove(50, 2).Insert(50, "02");
            sb.Remove(iPosNbDas, 6).Insert(iPosNbDas, "020001");
            sb.Append(new string('U', 2 * iLgUm)).Append("E119  J189  ");
            string sActe = new string('-', iLgAct).Remove(iPosCode, 8).Insert(iPosCode, "DEQP0030").Remove(iPosNb, 2).Insert(iPosNb, "03");
            return sb.Append(sActe).ToString();
        }

        [Fact]
        public void TtRsaDatim_KeepsTheFixedPartDiagnosesAndActsOfEachVersion_AndFailsOnAnUnreadableLine()
        {
            string sDir = Outils.Dossier();
            string[] tRsa =
            {
                Rsa("211", 150, 144, 10, 21, 3, 19),
                Rsa("213", 174, 168, 9, 21, 3, 19),
                Rsa("214", 177, 171, 9, 21, 3, 19),
                Rsa("215", 187, 181, 19, 23, 5, 21),
            };
            string sFic = Outils.Fichier(sDir, "rsa.txt", tRsa);

            // A readable file returns 0.
            Assert.Equal(0, new RSA2DATIM().tt_RSA_DATIM(sFic, sDir));

            string[] tRtt = File.ReadAllLines(Path.Combine(sDir, "rsa_rtt.txt"));
            int[] tFixe = { 150, 174, 177, 187 };
            for (int i = 0; i < 4; i++)
            {
                // The UM blocks and the act's dashes are dropped. Each output line keeps the fixed
                // part and the diagnoses, plus the act's 8-character code and its 2-character
                // count: "DEQP0030" + "03" gives "DEQP003003".
                Assert.Equal(tRsa[i].Substring(0, tFixe[i]) + "E119  J189  DEQP003003", tRtt[i]);
            }

            // A four-character line cannot be read, and the converter returns 2.
            Assert.Equal(2, new RSA2DATIM().tt_RSA_DATIM(Outils.Fichier(sDir, "court.txt", "0123"), sDir));
        }

        [Fact]
        public void TransformeFichier_AppliesCopyConstantPeriodAndActZone_AndLogsALineWithoutActCounts()
        {
            string sDir = Outils.Dossier();
            string sFmt = Outils.Fichier(sDir, "test.fmt",
                "<format libelle=\"essai\">",
                "<champ type=\"recopie\" libelle=\"debut\" pos_source=\"2\" long_source=\"3\" long_destination=\"5\" pad=\"l\" car_pad=\"0\"/>",
                "<champ type=\"constante\" libelle=\"sep\" valeur=\"|\"/>",
                "<champ type=\"periode\" libelle=\"periode\"/>",
                "<champ type=\"zoneacte\" libelle=\"actes\"/>",
                "</format>");
            // The good line has "ABC" from position 2, so the first field copies 3 characters
            // left-padded with '0' to 5: "00ABC". Then comes the "|" constant, the period
            // "0101200431032004" from this line, and the act zone.
            string sBonne = "XABC".PadRight(78) + "010101" + new string(' ', 34) + "I10     E119    DEQP003001";
            // "AA" stands where the good line has digits, so this line is counted as KO. The blank
            // line between them is counted as ignored, giving 3 read, 1 OK, 1 KO and 1 ignored;
            // the KO line also makes the call return false.
            string sMauvaise = "XABC".PadRight(78) + "AA0101" + new string(' ', 70);
            string sEntree = Outils.Fichier(sDir, "in.txt", sBonne, "", sMauvaise);
            OutilsTransformation oTransf = new OutilsTransformation(sEntree);
            Assert.True(oTransf.bInitialiseTransformations(sFmt));
            Assert.Equal("essai", oTransf.sGetLibelleTransformation(sFmt));

            int iLues, iOK, iKO, iIgn;
            bool bRes = oTransf.bTransformeFichier(sEntree, Path.Combine(sDir, "out.txt"), out iLues, out iOK, out iKO, out iIgn);

            Assert.False(bRes);
            Assert.Equal(new[] { 3, 1, 1, 1 }, new[] { iLues, iOK, iKO, iIgn });
            // In the act zone the diagnoses are kept, and the act is written as "DEQP0030" padded
            // to 16 followed by "01".
            Assert.Equal(new[] { "00ABC|0101200431032004I10     E119            DEQP0030        01" },
                         File.ReadAllLines(Path.Combine(sDir, "out.txt")));
            // A format file that cannot be read gives the label "Fichier corrompu".
            Assert.Equal("Fichier corrompu", oTransf.sGetLibelleTransformation(Path.Combine(sDir, "absent.fmt")));
        }

        [Fact]
        public void HospPmsi_CountsDuplicatesAndWrongSizes_ThenFillsTheAdmissionIdOfAStay()
        {
            string sDir = Outils.Dossier();
            // Both full lines start with 1234567: both count as OK and one of them also as a
            // duplicate. "123" has the wrong size and the empty line is ignored.
            string sHosp = Outils.Fichier(sDir, "hosp.txt", "1234567ADM0000000000000002", "1234567ADM0000000000000009", "123", "");
            string sFmt = Outils.Fichier(sDir, "hosp.fmt",
                "<format libelle=\"hosp\">",
                "<champ type=\"recopie\" libelle=\"debut\" pos_source=\"1\" long_source=\"12\" long_destination=\"12\" pad=\"l\" car_pad=\" \"/>",
                "<champ type=\"hosppmsi\" libelle=\"n° administratif\"/>",
                "</format>");
            // The stay number 1234567 sits at offset 27 of this line; the first format field
            // copies the line's first 12 characters.
            string sLigne = "1105M09V 109".PadRight(27) + "1234567";
            OutilsTransformation oTransf = new OutilsTransformation(sHosp);

            int iLues, iOK, iKO, iDbl, iIgn;
            Assert.Equal(0, oTransf.iGetHOSPPMSI(sHosp, out iLues, out iOK, out iKO, out iDbl, out iIgn));
            Assert.Equal(new[] { 4, 2, 1, 1, 1 }, new[] { iLues, iOK, iKO, iDbl, iIgn });
            // The flag is set by hand so the transformation uses the table loaded by iGetHOSPPMSI.
            oTransf.bHospPmsiCharge = true;
            oTransf.bInitialiseTransformations(sFmt);
            int iNbLues, iNbOK, iNbKO, iNbIgn;
            Assert.True(oTransf.bTransformeFichier(Outils.Fichier(sDir, "rss.txt", sLigne), Path.Combine(sDir, "out.txt"), out iNbLues, out iNbOK, out iNbKO, out iNbIgn));

            // The admission number of the first of the two duplicate lines (…0002) is appended,
            // followed by a space.
            Assert.Equal(sLigne.Substring(0, 12) + "ADM0000000000000002 ", File.ReadAllText(Path.Combine(sDir, "out.txt")).TrimEnd('\r', '\n'));
        }

        [Fact]
        public void Any2ansi_DropsMarksAndControlCharacters_AndLogsLinesOutOfBounds()
        {
            string sDir = Outils.Dossier();
            string sEntree = Path.Combine(sDir, "in.txt");
            // These three bytes are the UTF-8 byte-order mark, which is not expected in the
            // output.
            byte[] tDebut = { 0xEF, 0xBB, 0xBF };
            File.WriteAllBytes(sEntree, tDebut.Concat(Encoding.ASCII.GetBytes(
                "LIGNE NUMERO\x01 UN\r\ncourt\r\n" + new string('L', 40) + "\nDERNIERE LIGNE\x1A")).ToArray());
            long lLus = 0, lEcrits = 0, lLignes = 0;

            // With bounds 10 and 30, "court" (5 characters) and the 40-character line are logged
            // and left out of the output.
            new Any2ansi().any2ansi(sEntree, Path.Combine(sDir, "out.txt"), Path.Combine(sDir, "log.txt"), true, 10, 30, ref lLus, ref lEcrits, ref lLignes);

            Assert.Equal("LIGNE NUMERO UN\r\nDERNIERE LIGNE\r\n", File.ReadAllText(Path.Combine(sDir, "out.txt")));
            // 84 bytes read: 3 for the mark, then lines of 18, 7, 41 and 15 bytes. 33 bytes
            // written: the two kept lines of 15 and 14 characters, each ending in CRLF.
            Assert.Equal(new long[] { 84, 33, 2 }, new[] { lLus, lEcrits, lLignes });
            string[] tLog = File.ReadAllLines(Path.Combine(sDir, "log.txt"));
            Assert.Equal(2, tLog.Length);
            Assert.Contains("court", tLog[0]);
            Assert.Contains(new string('L', 40), tLog[1]);
            // A missing input file raises FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => new Any2ansi().any2ansi(Path.Combine(sDir, "absent.txt"), Path.Combine(sDir, "o.txt"), Path.Combine(sDir, "l.txt"), true, 10, 30, ref lLus, ref lEcrits, ref lLignes));
        }

        [Fact]
        public void LanceTri_SortsTheFileInPlaceWithoutBlankLines()
        {
            string sFic = Outils.Fichier(Outils.Dossier(), "tri.txt", "b", "", "a", "c");
            ulong lTT, lFilt;

            Assert.Equal(0, new CTrier().LanceTri(sFic, out lTT, out lFilt));

            Assert.Equal(new[] { "a", "b", "c" }, File.ReadAllLines(sFic));
            // 4 lines are read and 3 are kept, the blank line being dropped.
            Assert.Equal(new ulong[] { 4, 3 }, new[] { lTT, lFilt });
        }
    }
}
