/*
 * Drives the windows as the program builds them. frDalia opens after its parameters are written to
 * the ini file, and its controls are found by name and changed. A click on Quit must save the new
 * values, so that a fresh frDalia shows the same choices. The other tests cover single ini keys
 * through OGestionInterface, the period lists of quarter and month years, and frFicParam saving
 * the chosen paths on OK. They also check the About box text and that the manual file is not
 * empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using commun;
using configuration;
using dalia;
using Ini;
using Xunit;

namespace DALIA.Tests
{
    /// <summary>
    /// The window, its parameters and dialogs, built as the program builds them.
    /// </summary>
    public class InterfaceTests
    {
        /// <summary>
        /// Searches nested controls as well and takes the first match; if no control has that name,
        /// indexing the empty array throws IndexOutOfRangeException.
        /// </summary>
        private static T Ctl<T>(Control oForm, string sNom) where T : Control
        {
            return (T)oForm.Controls.Find(sNom, true)[0];
        }

        [Fact]
        public void Start_ShowsTheSavedParameters_AndQuitSavesTheChangedOnes()
        {
            OConfig oConf = new OConfig();
            // The ini file is deleted so that only the parameters written below exist.
            File.Delete(oConf.sFicIni);
            IniFile oIni = new IniFile(oConf.sFicIni);
            string[,] tParam = { { "Finess", "750000001" }, { "Annee", "2008" }, { "Trimestre", "3" }, { "Statut", "2" }, { "TypEtab", "6" }, { "SSR", "1" }, { "LS", "0" }, { "PSY", "1" } };
            for (int i = 0; i < tParam.GetLength(0); i++)
            {
                oIni.IniWriteValue("Param", tParam[i, 0], tParam[i, 1]);
            }
            oIni.IniWriteValue("AGRAF", "RSF", "/donnees/rsf.txt");

            frDalia oDalia = new frDalia();
            oDalia.Show();

            Assert.Equal("2008", Ctl<ComboBox>(oDalia, "cbAnnee").SelectedItem);
            Assert.Equal(12, Ctl<ComboBox>(oDalia, "cbTrim").Items.Count);
            // 2008 is listed in months, so Trimestre 3 selects index 2, shown as "(M3)" in the
            // title.
            Assert.Equal(2, Ctl<ComboBox>(oDalia, "cbTrim").SelectedIndex);
            Assert.True(Ctl<RadioButton>(oDalia, "rbOQN").Checked);
            Assert.Equal("6", Ctl<ComboBox>(oDalia, "cbCatEtab").SelectedValue);
            Assert.True(Ctl<CheckBox>(oDalia, "chbSSR").Checked && Ctl<CheckBox>(oDalia, "chbPsy").Checked && !Ctl<CheckBox>(oDalia, "chbLgSej").Checked);
            Assert.Contains("/donnees/rsf.txt", Ctl<Label>(oDalia, "labFicTrait").Text);
            // The title combines the version, the Finess number, the status, the period text and
            // the year.
            Assert.Equal("DALIA 1.1.3  [750000001] [ex-OQN] [du 1er Janvier au 31 Mars (M3)] [2008]", oDalia.Text);
            Assert.True(File.Exists(oConf.sDirFmt + "\\config_ref.xml"));

            Ctl<RadioButton>(oDalia, "rbDGF").Checked = true;
            // Switching to DGF reloads the types to the four given by status "1".
            Assert.Equal(4, Ctl<ComboBox>(oDalia, "cbCatEtab").Items.Count);
            Ctl<ComboBox>(oDalia, "cbCatEtab").SelectedValue = "2";
            Ctl<ComboBox>(oDalia, "cbAnnee").SelectedItem = "2006";
            // 2006 is listed in quarters, so the period list shrinks to four entries.
            Assert.Equal(4, Ctl<ComboBox>(oDalia, "cbTrim").Items.Count);
            Ctl<CheckBox>(oDalia, "chbLgSej").Checked = true;
            Ctl<CheckBox>(oDalia, "chbPsy").Checked = false;
            Ctl<Button>(oDalia, "btQuit").PerformClick();

            // Quit writes the changed values: status 1, type 2, LS on and PSY off, with 2006 as
            // the year.
            Assert.Equal("2006|3|1|2|1|1|0", string.Join("|", new[] { "Annee", "Trimestre", "Statut", "TypEtab", "SSR", "LS", "PSY" }.Select(k => oIni.IniReadValue("Param", k))));
            frDalia oDalia2 = new frDalia();
            Assert.Equal("2006", Ctl<ComboBox>(oDalia2, "cbAnnee").SelectedItem);
            Assert.True(Ctl<RadioButton>(oDalia2, "rbDGF").Checked);
            Assert.Equal("2", Ctl<ComboBox>(oDalia2, "cbCatEtab").SelectedValue);
            oDalia2.Dispose();
        }

        [Fact]
        public void VariableIni_ReadsBackWhatWasWritten_AndEmptyForAnAbsentKey()
        {
            OGestionInterface oGst = new OGestionInterface();
            oGst.OConfCurr = new OConfig();

            oGst.EcritVariableIni("Essai", "valeur 1");
            oGst.EcritVariableIni("Essai", "valeur 2");

            Assert.Equal("valeur 2", oGst.RenvoiVariableIni("Essai"));
            // An absent key reads back as an empty string, not null.
            Assert.Equal("", oGst.RenvoiVariableIni("Absente"));
        }

        [Fact]
        public void Periodes_AreQuartersOrMonthsByYear_AndTheLastOneGivesZero()
        {
            OGestionInterface oGst = new OGestionInterface();
            ComboBox cbAnnee = new ComboBox(), cbTrim = new ComboBox();
            cbAnnee.Items.AddRange(new object[] { "2006", "2008", "2009" });

            cbAnnee.SelectedIndex = 0;
            oGst.CreaPeriode(cbTrim, cbAnnee, "2006");
            Assert.Equal(new[] { "du 1er Janvier au 31 Mars (T1)", "du 1er Janvier au 30 Juin (T2)", "du 1er Janvier au 30 Septembre (T3)", "du 1er Janvier au 31 Décembre (T4)" },
                         cbTrim.Items.Cast<string>());
            cbTrim.SelectedIndex = 1;
            // In a quarter year, T2 (index 1) gives "6", while the last quarter T4 gives "0".
            Assert.Equal("6", oGst.RenvoiPer(cbTrim, cbAnnee));
            cbTrim.SelectedIndex = 3;
            Assert.Equal("0", oGst.RenvoiPer(cbTrim, cbAnnee));

            cbTrim.Items.Clear();
            cbAnnee.SelectedIndex = 1;
            oGst.CreaPeriode(cbTrim, cbAnnee, "2008");
            Assert.Equal(12, cbTrim.Items.Count);
            Assert.Equal("du 1er Janvier au 29 Février (M2)", cbTrim.Items[1]);
            cbTrim.SelectedIndex = 2;
            // In a month year, index 2 (M3) gives "3".
            Assert.Equal("3", oGst.RenvoiPer(cbTrim, cbAnnee));

            // a year without a period setting has months, as its list shows
            cbTrim.Items.Clear();
            cbAnnee.SelectedIndex = 2;
            oGst.CreaPeriode(cbTrim, cbAnnee, "2009");
            cbTrim.SelectedIndex = 2;
            Assert.Equal("3", oGst.RenvoiPer(cbTrim, cbAnnee));
        }

        [Fact]
        public void FicParam_StartsFromTheIni_AndKeepsTheChosenFilesOnOK()
        {
            OConfig oConf = new OConfig();
            IniFile oIni = new IniFile(oConf.sFicIni);
            oIni.IniWriteValue("AGRAF", "RSF", "/avant/rsf.txt");
            oIni.IniWriteValue("AGRAF", "UM", "");
            frFicParam oDlg = new frFicParam("2");
            oDlg.OConfCurr = oConf;
            // The dialog starts from the RSF path already saved in the ini file.
            Assert.Equal("/avant/rsf.txt", oDlg.sFicRSF);
            oDlg.Show();

            Ctl<TextBox>(oDlg, "tbRSF").Text = "/donnees/rsf.txt";
            Ctl<TextBox>(oDlg, "tbUM").Text = "/donnees/um.txt";
            // OK stores both paths in the AGRAF section, including the UM path that was empty
            // before.
            Ctl<Button>(oDlg, "btOK").PerformClick();

            Assert.Equal(DialogResult.OK, oDlg.DialogResult);
            Assert.Equal("/donnees/rsf.txt", oIni.IniReadValue("AGRAF", "RSF"));
            Assert.Equal("/donnees/um.txt", oIni.IniReadValue("AGRAF", "UM"));
            oDlg.Close();
        }

        [Fact]
        public void Apropos_ShowsNameAndVersion()
        {
            Apropos oApr = new Apropos();

            // Name and version sit on two lines of the same label.
            Assert.Equal("DALIA" + Environment.NewLine + "Version 1.1.3", Ctl<Label>(oApr, "labLogiciel").Text);
            oApr.Dispose();
        }

        [Fact]
        public void Manuel_IsShippedWithTheProgram()
        {
            // FileInfo.Length throws for a missing file, so this checks both that the manual
            // exists and that it is not empty.
            Assert.True(new FileInfo(new OConfig().sFicDoc).Length > 0);
        }
    }
}
