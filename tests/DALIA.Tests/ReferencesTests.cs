/*
 * Checks the reference kit import and the period lookups against the install's data, on the run's
 * shared database. The kit test reads the signature XML with TraitementTests.Lire, and the
 * configuration lookup has the format files copied first.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using commun;
using dalia;
using FICDATIM;
using QUATEVIA.API.PP.MCO.DATIM;
using Xunit;

namespace DALIA.Tests
{
    /// <summary>
    /// The reference kit of the period and the configuration of the anonymisation library.
    /// </summary>
    public class ReferencesTests
    {
        [Fact]
        public void ImporterKitRef_LoadsEveryTableOfTheKit_AndTheSignatureFileCountsTheirRows()
        {
            OConfig oConf = new OConfig();
            // Deleting the file first makes the existence check show that this import wrote it.
            File.Delete(oConf.sDirWks + "\\rules.cyp");

            RefDATIM oRef = Outils.ImporterKit();

            Assert.True(File.Exists(oConf.sDirWks + "\\rules.cyp"));
            // These 8 rows match the count the signature file reports for REF_TEST_DATIM below.
            Assert.Equal(8, Convert.ToInt32(Outils.Valeur("SELECT COUNT(*) FROM REF_TEST_DATIM")));
            OFichiersXml oFic = new OFichiersXml(oConf);
            oFic.CreaFicSignKitRef(oRef.ReferencesVersionInfo);
            XmlDocument x = TraitementTests.Lire(oFic.sFicSignRef);
            Assert.Equal("refpub2006T1.zip", x.SelectSingleNode("/KITREF/@nom").Value);
            // There are 11 TABLE elements, and the lignes attribute of each holds that table's row
            // count.
            Assert.Equal(11, x.SelectNodes("/KITREF/TABLE").Count);
            Assert.Equal(new[] { "4", "8", "26" }, new[] { "REF_LIB_TEST", "REF_TEST_DATIM", "VERCLASSIF" }
                .Select(t => x.SelectSingleNode("/KITREF/TABLE[@nom='" + t + "']/@lignes").Value));

            // The same object, now pointed at a kit the test expects to be absent, must throw
            // FileNotFoundException.
            oRef.FileName = oConf.sDirRef + "\\refpub1999T1.zip";
            Assert.Throws<FileNotFoundException>(() => oRef.ImporterKitRef());
        }

        [Fact]
        public void RenvoiParamConfig_FindsTheLibraryVersionOfAPeriod()
        {
            Outils.CopierFormats();
            OFichiersXml oFic = new OFichiersXml(new OConfig());

            Assert.Equal("2008", oFic.RenvoiParamConfig("3", "2008", "1", "VERSION"));
            Assert.Equal("1010T3", oFic.RenvoiParamConfig("2", "2006", "2", "VERSION"));
            // A type with no entry gives an empty string, not an exception.
            Assert.Equal("", oFic.RenvoiParamConfig("13", "2008", "1", "VERSION"));
        }

        [Fact]
        public void RenvoiParamRef_StepsBackToTheLatestKit()
        {
            frDalia oDalia = new frDalia();

            // A 2008 period steps back to the 2006 kit. The third argument picks refpub with 1 and
            // refpriv with 2 in these two cases.
            Assert.Equal("refpub2006T1.zip", oDalia.RenvoiParamRef("3", "2008", "1"));
            Assert.Equal("refpriv2006T1.zip", oDalia.RenvoiParamRef("2", "2007", "2"));
            oDalia.Dispose();
        }
    }
}
