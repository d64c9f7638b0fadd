/*
 * Main window of the stay-file anonymisation program: it collects period, status, establishment
 * type and service flags, then runs the whole treatment from btLanct_Click. A run passes the
 * chosen stay file through a chain of intermediate files: character cleaning, an optional
 * pre-transformation for status "2", the format check and an RSF step for status "2". The result
 * is imported, converted by OTrt, matched with the reference kit chosen by RenvoiParamRef and
 * passed to the extraction with the deciphered rules, and the result file is then built and
 * opened. Settings live in private fields and in the static Annee and Trim, read through accessor
 * properties that substitute defaults; LectureIni fills them at construction, and EcritureIni
 * saves them on launch and on quit. Control handlers keep those fields in step with the combos,
 * radio buttons and check boxes, and the stay keys rejected by PreTtFichier are handed to the
 * anonymisation launcher.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Resources;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;


using FICDATIM;
using commun;
using Ini;
using configuration;
using QUATEVIA.API.PP.UTILS.BD;
using QUATEVIA.API.PP.MCO.DATIM;
using QUATEVIA.API.PP.MCO.DATIM.UTILS;

namespace dalia
{
	/// <summary>
	/// Form du programme DALIA services MCO ou MCO+SSR
	/// Classe principale qui gère l'automate du logiciel d'anonymisation
	/// </summary> 
	public class frDalia : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox gbCatEtab;
		private System.Windows.Forms.ComboBox cbCatEtab;
		private System.Windows.Forms.GroupBox gbService;
		private System.Windows.Forms.CheckBox chbSSR;
		private System.Windows.Forms.CheckBox chbPsy;
		private System.Windows.Forms.CheckBox chbLgSej;
		private System.Windows.Forms.GroupBox gbParamEtb;
		private System.Windows.Forms.GroupBox gbParamDalia;
		private System.Windows.Forms.GroupBox gbPeriode;
		private System.Windows.Forms.ComboBox cbAnnee;
		private System.Windows.Forms.ComboBox cbTrim;
		private System.Windows.Forms.GroupBox gbFicRSS;
		private System.Windows.Forms.Button btParc;
		private System.Windows.Forms.Button btLanct;
		private System.Windows.Forms.Button btAffich;
		private System.Windows.Forms.MainMenu mnPp;
		private System.Windows.Forms.MenuItem mniManuel;
		private System.Windows.Forms.MenuItem mniMenu;
		private System.Windows.Forms.OpenFileDialog ofdFicSej;
		private System.Windows.Forms.TextBox tbFicRss;
		private System.Windows.Forms.Button btQuit;
		private System.Windows.Forms.GroupBox gbStatut;
		private System.Windows.Forms.RadioButton rbDGF;
		private System.Windows.Forms.RadioButton rbOQN;
		private System.Windows.Forms.MenuItem mnRef;
		private System.Windows.Forms.StatusBar stbEtap;
		private System.Windows.Forms.MenuItem mnApropos;
		private System.ComponentModel.Container components = null;


        //Variable associées à la classe OConfig et OFichier      
        //permettant la configuration générale des flux et chemins de répertoires
        private commun.OConfig OConf;
		/// <summary>
		/// Built from OConf; supplies ORes (connection string and the establishment type table) and
		/// creates the result and reference signature files.
		/// </summary>
		private FICDATIM.OFichiersXml OFic;

        //Variable de récupération et sauvegarde des paramètres utilisateurs dans le fihcier ini
        private Ini.IniFile OIni;

		/// <summary>
		/// Fills the period combo for a year and resolves period symbols for RenvoiParamRef; it
		/// receives the same OConf as the rest of the form.
		/// </summary>
		private configuration.OGestionInterface OGstCurr;
        /// <summary>
        /// Performs the stay-to-RSA conversion and the extraction, and exposes the RSA file and RSA
        /// log paths used after a run.
        /// </summary>
        private OTraitDATIM OTrt;
        /// <summary>
        /// Created on the first anonymisation launch and kept across clicks; disposed on quit or
        /// when a launch fails.
        /// </summary>
        private AppeLogicielAno OLogANO;

		//variables membres du programme
		const int FINESS = 15;
		/// <summary>
		/// The establishment identifier is read from the second line of the stay file, TAIL_FINESS
		/// characters starting at offset FINESS (see RechFINESS).
		/// </summary>
		const int TAIL_FINESS = 9;
		/// <summary>
		/// Key handed to decipherRules together with the text of rules.cyp in RecupTDATIM.
		/// </summary>
		const string LICENCE	= "LICENCE_KEY_PLACEHOLDER";

		/// <summary>
		/// Static year and period shared by every accessor and handler; Trim is a 1-based period
		/// number held as a string, so "1" is the first combo item.
		/// </summary>
		public static string Annee = String.Empty;
		public static string Trim = String.Empty;

		/// <summary>
		/// Empty until read from the ini file or from the stay file; the sFiness accessor turns
		/// empty into "999999999", which AffichParam treats as no identifier.
		/// </summary>
		private string Finess = String.Empty;
		/// <summary>
		/// "1" selects the rbDGF branch and "2" the rbOQN branch, which adds the RSF steps in the
		/// launch chain.
		/// </summary>
		private string Statut = String.Empty;
		private string TypeEtab = String.Empty;
        /// <summary>
        /// Holds the original stay path, then, during a launch, each intermediate file that
        /// replaces it.
        /// </summary>
        private string Fichier = String.Empty;
        /// <summary>
        /// RSF and medical-unit file names, read from the ini file or chosen in the frFicParam
        /// dialog; shown by InitLabelFicANO.
        /// </summary>
        private string FicRSF_LOGANO = String.Empty;
        private string FicUM_LOGANO = String.Empty;
        /// <summary>
        /// Deciphered rules text, set by RecupTDATIM and passed to the extraction in AppelDatim.
        /// </summary>
        private string sTestDatim;
        private bool ServSSR;
        private bool ServLongSej;
        private bool ServPsy;
        /// <summary>
        /// Keys of stays rejected by PreTtFichier; null until the first format check, so
        /// OalNumRssErr throws before then.
        /// </summary>
        private System.Collections.ArrayList alNumRssErr = null;

        //param pour kit de references
        private QUATEVIA.API.PP.MCO.DATIM.RefDATIM ORefCurr;
        /// <summary>
        /// Deciphers the rules file in RecupTDATIM.
        /// </summary>
        private QUATEVIA.API.PP.MCO.DATIM.UTILS.RijndaelSimple ORS;

        // liens vers le menu
        private System.Windows.Forms.MenuItem mniLog;
        private System.Windows.Forms.MenuItem mniLogTtPreRss;
        private System.Windows.Forms.MenuItem mniLogTtPreRssGen;
        private System.Windows.Forms.MenuItem mniLogTtPreRssErr;
        private System.Windows.Forms.MenuItem mnParam;
        private System.Windows.Forms.MenuItem mniFicAno;
        private System.Windows.Forms.Label labFicTrait;
        private System.Windows.Forms.Button btLancANO;


		/// <summary>
		/// Order matters: controls must exist before InitParam and InitCbCatEtab use them, and the
		/// ini values must be loaded before the combos are filled. Any exception here reaches Main,
		/// which reports it and ends the program.
		/// </summary>
		public frDalia()
		{
			// Stays as the start-up cursor until frDalia_Load resets it.
			this.Cursor = Cursors.AppStarting;

			//
			// Requis pour la prise en charge du Concepteur Windows Forms
			//
			InitializeComponent();

            // creation des objets de configuration de fichiers et de parametres
			OConf = new commun.OConfig();
			OFic = new FICDATIM.OFichiersXml(OConf);
			this.OTrt = new OTraitDATIM(this.OFic);
            this.ORefCurr = new QUATEVIA.API.PP.MCO.DATIM.RefDATIM();
            this.ORS = new RijndaelSimple();


            // recup des fichiers d'initialisation
            this.OIni = new Ini.IniFile(this.OConf.sFicIni);
			this.OGstCurr = new configuration.OGestionInterface();
			// The interface helper shares the form's configuration object, so both see the same
			// directories.
			this.OGstCurr.OConfCurr = this.OConf;


            // recuperation des valeurs du fichier initial
			InitParam();

            //initialisation du combo des categories d'etablissement
			InitCbCatEtab(this.Statut);

            //initialisation des info et champs graphique de l'interface utilisateur
			InitInterface();

            // version des references utilisees
            this.OConf.RefreshRef();
		}

        /// <summary>
        /// Affichage de combobox type etablissement
        /// </summary>
		private void InitCbCatEtab(string sStatut)
		{
			// Replaced by the table returned for the status; the empty table is only the starting
			// value.
			DataTable dat = new DataTable();
			// The previous type is captured before rebinding, because binding a new DataSource can
			// change the selection and so run cbCatEtab_SelectedIndexChanged, which overwrites
			// TypeEtab.
			string sPrevTyp = this.sTypeEtab;

			// Only null defaults to "1"; an empty string is passed on to dtRefTypEtab as it is.
			if (sStatut == null) 
			{
				sStatut = "1";
			} 

			try 
			{
				// The table must hold TYPETAB for display and TYPETAB_VALUE for the value, as
				// bound below.
				dat = this.OFic.ORes.dtRefTypEtab (sStatut);

				// config de l'affichage du DataSource
				this.cbCatEtab.DataSource = dat;
				this.cbCatEtab.DisplayMember = "TYPETAB";
				this.cbCatEtab.ValueMember = "TYPETAB_VALUE";

				// Only status "1" restores the previous type; for status "2" the selection left by
				// binding stands.
				if (sStatut == "1")// si DGF
				{ 
					// A previous type of "6" is not carried over; TypeEtab then keeps whatever the
					// new binding selected. For example, a previous "3" is reselected, but a
					// previous "6" is replaced.
					if (sPrevTyp != "6")// on selectionne le type precedent pourvu que ce soit besoin
						this.TypeEtab = sPrevTyp;

					//on met au point le type d'etablissement
					this.cbCatEtab.SelectedValue = this.TypeEtab;
				}
			} 
			catch
			{
				// Every failure, including a missing column, is replaced by this message, and the
				// original exception is not kept.
				throw new Exception("Erreur dans l'initialisation des références des types d'autorisation");
			}
		}


        /// <summary>
        /// Initialisation des objets de recuperation de fichiers de reference et exportation du KIT de reference 
        /// utile pour le traitement DATIM
        /// </summary>
		private void InitParam()
		{
            // propriete locales
			LectureIni();

			// LectureIni runs outside the try, so ini errors propagate to the constructor, while
			// kit errors only raise a warning and the window still opens.
			try 
			{
                //propriete pour KIT de references
				this.RecupParamKit() ;
				// exportation fichier proprietaire vers dos
				this.ORefCurr.ImporterKitRef();
			} 
			catch 
			{
				// The kit is imported again at each launch and at each reference display, so a
				// failure here does not block them.
				MessageBox.Show("Problème dans l'importation des références","Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}

        /// <summary>
        /// Procedure d'initialisation des champs de l'interface graphique
        /// </summary>
		private void InitInterface()
		{
            // creation des periodes en fonction de la configuration personnelle
			this.OGstCurr.CreaPeriode (this.cbTrim, this.cbAnnee, Annee);

            // Mise a jour des valeurs par defaut
			this.cbTrim.SelectedIndex = Convert.ToInt32(this.sTrimestre) - 1;
			// The year is set after the period: selecting it raises cbAnnee_SelectedIndexChanged,
			// which rebuilds cbTrim for that year and reselects sTrimestre, clamped to the list
			// length.
			this.cbAnnee.SelectedItem = this.sAnnee;

			
			// Reapplied because the bound list may have selected another value while the combo was
			// being filled.
			this.cbCatEtab.SelectedValue = this.sTypeEtab;
            // Uses the raw field, so an empty status falls into the else branch. Checking a radio
            // button raises its CheckedChanged handler, which rebinds cbCatEtab.
            if (Statut == "2")
            {
                // For status "2" the saved RSF and medical-unit names are shown under the file
                // box.
                rbOQN.Checked = true;
                // labeltext
                this.InitLabelFicANO();
            }
            else
                rbDGF.Checked = true;

			// The CheckedChanged handlers write the same values back to the fields.
			this.chbSSR.Checked = this.bServSSR ;
			this.chbLgSej.Checked = this.bServLongSej ;
			this.chbPsy.Checked = this.bServPsy ;
		}

        /// <summary>
        /// Affichage du nom des fichiers de rsf et d'unite medicale utilises pour l'anonymisation
        /// </summary>
        private void InitLabelFicANO()
        {
            // affichage des noms de fichiers en bas de fenetre
            this.labFicTrait.Text = String.Empty;

            // Each line appears only when its name is set; the RSF line ends with a newline so the
            // medical-unit name lands on the second line of the label.
            if (this.FicRSF_LOGANO != String.Empty)
            {
                // Built from the saved name, not from the dialog.
                this.labFicTrait.Text = "Fichier de RSF:   " + this.FicRSF_LOGANO + System.Environment.NewLine;
            }

            if (this.FicUM_LOGANO != String.Empty)
            {
                // Appended so the RSF line, if any, stays above it.
                this.labFicTrait.Text += "Fichier d'UM:   " + this.FicUM_LOGANO;
            }
        }


		/// <summary>
		///  Accesseur du finess
		/// </summary>
		public string sFiness
		{
			// The default is written back to the field, so EcritureIni persists "999999999" when
			// no identifier was found.
			get 
			{
				if (Finess == "" || Finess == null)
				{
					Finess = "999999999";
				}

				return Finess;
			}
		}


		/// <summary>
		/// Accesseur de l'annee pour le CS
		/// </summary>
		public string sAnnee
		{
			
			get 
			{
				// Needs cbAnnee to hold items; the designer adds them in InitializeComponent.
				if (Annee ==""|| Annee ==null)
				{
					// Falls back to the first year in the list, trimmed; with the designer list
					// this is "2006".
					Annee=this.cbAnnee.Items[0].ToString().Trim();
				}

				return Annee;
			}
		}


		/// <summary>
		/// Accesseur du trimestre
		/// </summary>
		public string sTrimestre
		{
			get 
			{
				// Empty or null becomes the first period, "1".
				if (Trim == null || Trim == "")
				{
					Trim = "1";
				}

				return Trim;
			}
			set
			{
				Trim = value;
			}
		}

		/// <summary>
		/// Accesseur du libelle trimestre
		/// </summary>
		public string sTrimLib
		{
			get 
			{
				
				// Reads the raw Trim field, converts it to a zero-based index and returns that
				// item's label; for example, Trim "3" returns item 2.
				return this.cbTrim.Items[Convert.ToInt32(Trim)-1].ToString();
			}
		}


		/// <summary>
		/// Accesseur service SSR
		/// </summary>
		public bool bServSSR
		{
			
			// Kept in step with chbSSR by chbSSR_CheckedChanged.
			get {return ServSSR;}		
		}

		/// <summary>
		/// Accesseur Service LONGUE DUREE
		/// </summary>
		public bool bServLongSej
		{
			
			get {return ServLongSej;}
		}

		/// <summary>
		/// Accesseur Service Psychiatrie
		/// </summary>
		public bool bServPsy
		{
			
			get {return ServPsy;}
		}

		/// <summary>
		/// Accesseur du statut d'etablissement
		/// </summary>
		public string sStatut
		{
			get 
			{
				// Empty or null becomes status "1".
				if (Statut == null || Statut == "")
				{
					Statut = "1";
				}

				return Statut;
			}
		}

		/// <summary>
		/// Accesseur du libelle statut d'etablissement
		/// </summary>
		public string sStatutLib
		{
			get 
			{
				// Any status other than "1" is labelled ex-OQN.
				if (sStatut == "1")
					return "ex-DGF";
				else
					return "ex-OQN";
			}
		}

		/// <summary>
		/// Accesseur du type d'etablissement pour le CS
		/// </summary>
		public string sTypeEtab
		{
			get 
			{
				// Empty or null becomes type "1", which InitCbCatEtab then captures as the
				// previous type.
				if (TypeEtab == null || TypeEtab == "")
				{
					TypeEtab = "1";
				}

				return TypeEtab;
			}
			
		}

		/// <summary>
		/// Accesseur du fihcier de sortie retraitement pre-datim
		/// </summary>
		public string sFicRSS
		{
			get 
			{
                // The path is checked on every read, so each step of the launch chain fails at
                // once if the previous step left no file; the setter does no check.
                if ((Fichier == null) || (Fichier.Trim() == "") || !File.Exists(this.Fichier))
				{
				    throw new Exception("Fichier de séjour d'entrée invalide, veuillez le modifier");
				}

				return Fichier;
			}
            set
            {
                this.Fichier = value;
            }
		}

		/// <summary>
		/// Accesseur fichier log pour froamt d'entree
		/// </summary>
		public string sLogFmtErr
		{
			get 
			{
				// For example, identifier 123456789, year 2008 and period 2 give
				// sDirLog\123456789.2008.2.log.fmt.err.txt, so changing the period or year changes
				// which log the menus open.
				return(this.OConf.sDirLog  + "\\" + this.sFiness + "." + this.sAnnee + "."
                + this.sTrimestre + ".log.fmt.err.txt");
			}
		}

        /// <summary>
        /// Accesseur fichier log pour froamt d'entree
        /// </summary>
        public string sLogFmt
        {
            get
            {
                // Same naming as sLogFmtErr, without the ".err" part; CreaLogFmt writes the
                // summary here.
                return (this.OConf.sDirLog + "\\" + this.sFiness + "." + this.sAnnee + "."
                + this.sTrimestre + ".log.fmt.txt");
            }
        }

        /// <summary>
        /// Accesseur des séjours en erreur de format
        /// </summary>
        public System.Collections.ArrayList OalNumRssErr
        {
            get 
            {
                // Only set by PreTtFichier, so reading this before a format check throws.
                if (this.alNumRssErr != null)
                {
                    return this.alNumRssErr;
                }
                else
                    throw new OException("Liste des numéros de RSS non définie");
            }  
        }

        /// <summary>
        /// Recuperation des parametres stockees dans le fihier ini
        /// </summary>
		public void LectureIni() 
		{
			// Values are read only when the ini file exists; otherwise the else branch sets fixed
			// defaults.
			FileInfo fInfoIni = new FileInfo(this.OConf.sFicIni);
			if (fInfoIni.Exists == true) 
			{
                string value;

                // chargement des flags de personnalisation des traitements DATIM
                #region mode

                value = OIni.IniReadValue("Param", "SSR");
                // Any value other than "1", including a missing key, leaves the flag false.
                if (value == "1")
                    this.ServSSR = true;
                else
                    this.ServSSR = false;


                value = OIni.IniReadValue("Param", "LS");
                if (value == "1")
					this.ServLongSej = true;
				else
					this.ServLongSej = false;


                value = OIni.IniReadValue("Param", "PSY");
                if (value == "1")
					this.ServPsy = true;
				else
					this.ServPsy = false;


                #endregion mode


                // chargement des valeurs de finess, statut, type etablissement,... pour personnalisation 
                #region valeurs principales

                this.Finess = OIni.IniReadValue("Param", "Finess");
				// Missing entries read as empty strings are covered by the accessors' defaults
				// when next read.
				Annee = OIni.IniReadValue("Param", "Annee");
				Trim = OIni.IniReadValue("Param", "Trimestre");
				this.Statut = OIni.IniReadValue("Param", "Statut");
				this.TypeEtab = OIni.IniReadValue("Param", "TypEtab");

                #endregion valeurs principales

                // These names are read here, and they are changed only through the frFicParam
                // dialog.
                this.FicRSF_LOGANO = OIni.IniReadValue("AGRAF", "RSF");
                this.FicUM_LOGANO = OIni.IniReadValue("AGRAF", "UM");

			} 
			else 
			{
				// Defaults for a first start; the RSF and medical-unit names keep their previous
				// values.
				this.Finess = "999999999";
				Annee = "2006";
				Trim = "1";
				this.Statut = "1";
				this.TypeEtab = "1";
                this.ServLongSej = false;
                this.ServSSR = false;
                this.ServPsy = false;
			}
		}
		
		/// <summary>
		/// ecriture dans le fichier ini des infos pour personnalisation des prochains traitements
		/// </summary>
		private void EcritureIni()
		{
			// Checks whether the ini file exists before writing.
			FileInfo fInfoIni=new FileInfo(this.OConf.sFicIni);

			// A fresh IniFile is built on the same path when the file is missing, before the
			// writes.
			if (fInfoIni.Exists==false) 
			{
				this.OIni = new Ini.IniFile(this.OConf.sFicIni);
			}
	
			// Values go through the accessors, so defaults such as "999999999" or period "1" are
			// written when the fields are empty.
			this.OIni.IniWriteValue("Param","Finess",this.sFiness);
			this.OIni.IniWriteValue("Param","Annee",this.sAnnee);
			this.OIni.IniWriteValue("Param","Trimestre",this.sTrimestre);
			this.OIni.IniWriteValue("Param","Statut",this.sStatut);
			this.OIni.IniWriteValue("Param","TypEtab",this.sTypeEtab);

            // sauvegarde des activités SSR, Psy et LS
			if (ServSSR == true)
				this.OIni.IniWriteValue("Param","SSR","1");
			else
				this.OIni.IniWriteValue("Param","SSR","0");

			
			// Flags are stored as "1" or "0", the form LectureIni expects.
			if (ServPsy == true)
             	this.OIni.IniWriteValue("Param","PSY","1");
            else
				this.OIni.IniWriteValue("Param","PSY","0");

			
			if (ServLongSej == true)
				this.OIni.IniWriteValue("Param","LS","1");
			else
				this.OIni.IniWriteValue("Param","LS","0");
		}

		
        /// <summary>
        /// Recuperation des valeurs de l'interface dans les variables membres
        /// </summary>
		private void RecupInterface()
		{
            // recuperation de la periode
			Trim = Convert.ToString(this.cbTrim.SelectedIndex + 1);
			// Requires a selected year, since SelectedItem is dereferenced; Trim is the selected
			// index plus one, so index 0 gives "1".
			Annee = this.cbAnnee.SelectedItem.ToString();

            // rbOQN selects status "2"; anything else gives "1".
            if (this.rbOQN.Checked)
            {
                this.Statut = "2";
            }
			else
            {
                this.Statut = "1";
            }
            
            //recupration de l'activite
			this.ServSSR = this.chbSSR.Checked ;
			// Taken from the controls so that the launch uses what is on screen even if a handler
			// did not fire.
			this.ServLongSej = this.chbLgSej.Checked ;
			this.ServPsy = this.chbPsy.Checked ;
			
			//recuperation type etablissement
			this.TypeEtab = this.cbCatEtab.SelectedValue.ToString();
		}

        /// <summary>
        /// Adaptation du combo des periodes d'etudes en cas de changement d'annee
        /// </summary>
        /// <param name="sAnnee">annee de traitement</param>
		private void RefreshCbTrim(string sAnnee)
		{
			// The old periods are removed first, since CreaPeriode adds to the list.
			this.cbTrim.Items.Clear();
			this.cbTrim.Refresh();
		    
			this.OGstCurr.CreaPeriode (this.cbTrim, this.cbAnnee, sAnnee);

			// Clamps the period to the new list: for example, period 4 with a year offering two
			// periods becomes "2".
			if (Convert.ToInt32(this.sTrimestre) > this.cbTrim.Items.Count)
			{
				this.sTrimestre = Convert.ToString(this.cbTrim.Items.Count);
			}

			// Setting SelectedIndex raises cbTrim_SelectedIndexChanged, which derives Trim again
			// and applies the 2007 rule.
			this.cbTrim.SelectedIndex = Convert.ToInt32(this.sTrimestre) - 1;
		}
		#region CONTROLES


		/// <summary>
		/// Trim is derived from the index, so a cleared selection of -1 gives "0".
		/// </summary>
		private void cbTrim_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			//Recuperation de l'information sur le cb trim
			Trim = Convert.ToString(this.cbTrim.SelectedIndex + 1);

			//Controle de l'information
			if (Trim == "1" || Trim == "2")
			{
				// For 2007, periods 1 and 2 are forced to period 3. Setting the index re-enters
				// this handler with index 2, which gives Trim "3" and stops there.
				if (Annee == "2007")
				{
					//la premiere année de fichier RSS 2008 ANNEE est en 2007M3
					MessageBox.Show("L'année 2007 commence au M3 2007, veuillez modifier votre séléction","Information",MessageBoxButtons.OK,MessageBoxIcon.Information);
					Trim = "3";
					this.cbTrim.SelectedIndex = Convert.ToInt32(Trim) - 1;
				}
			}

			//recuperation du parametrage
			this.Text = this.AffichParam();

		}

		/// <summary>
		/// Runs when the year changes.
		/// </summary>
		private void cbAnnee_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Annee is set before the period list is rebuilt, so the 2007 rule in
			// cbTrim_SelectedIndexChanged sees the new year.
			Annee = this.cbAnnee.SelectedItem.ToString();
			this.RefreshCbTrim(Annee);

            //recuperation du parametrage
			this.Text = this.AffichParam();
		}
		

		/// <summary>
		/// Both radio handlers run on a switch; the button that became unchecked leaves Statut
		/// alone but still rebinds the type combo.
		/// </summary>
		private void rbDGF_CheckedChanged(object sender, System.EventArgs e)
		{
			// Status "1" is set only when this button is now checked.
			if (this.rbDGF.Checked == true)
			{
				this.Statut = "1";
			}
            this.InitCbCatEtab(this.Statut);
            this.Text = this.AffichParam();
            // The RSF and medical-unit names are cleared from view for status "1".
            this.labFicTrait.Text = String.Empty;
		}

		/// <summary>
		/// Mirrors rbDGF_CheckedChanged for status "2".
		/// </summary>
		private void rbOQN_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.rbOQN.Checked == true)
			{
				this.Statut = "2";
			}
            // The type list is rebound for the new status.
            this.InitCbCatEtab(this.Statut);
            this.Text = this.AffichParam();
            // Status "2" shows the saved RSF and medical-unit names again.
            this.InitLabelFicANO();
		}
		

		private void chbSSR_CheckedChanged(object sender, System.EventArgs e)
		{
			this.ServSSR = this.chbSSR.Checked ;	
		}

		private void chbLgSej_CheckedChanged(object sender, System.EventArgs e)
		{
			this.ServLongSej = this.chbLgSej.Checked ;
		}

		private void chbPsy_CheckedChanged(object sender, System.EventArgs e)
		{
			this.ServPsy = this.chbPsy.Checked ;
		}

		private void cbCatEtab_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// SelectedValue is null while the list is empty or being rebound; TypeEtab is then
			// left unchanged.
			if (this.cbCatEtab.SelectedValue != null)
			{
				this.TypeEtab = this.cbCatEtab.SelectedValue.ToString().Trim();
			}
		}

		#endregion CONTROLES


		#region COMPORTEMENT_FORMULAIRE

		/// <summary>
		/// Nettoyage des ressources utilisées.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Releases designer components only on an explicit dispose.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region InitializeComponent

		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frDalia));
            this.gbParamEtb = new System.Windows.Forms.GroupBox();
            this.gbService = new System.Windows.Forms.GroupBox();
            this.chbLgSej = new System.Windows.Forms.CheckBox();
            this.chbPsy = new System.Windows.Forms.CheckBox();
            this.chbSSR = new System.Windows.Forms.CheckBox();
            this.gbCatEtab = new System.Windows.Forms.GroupBox();
            this.cbCatEtab = new System.Windows.Forms.ComboBox();
            this.gbParamDalia = new System.Windows.Forms.GroupBox();
            this.gbStatut = new System.Windows.Forms.GroupBox();
            this.rbOQN = new System.Windows.Forms.RadioButton();
            this.rbDGF = new System.Windows.Forms.RadioButton();
            this.gbPeriode = new System.Windows.Forms.GroupBox();
            this.cbAnnee = new System.Windows.Forms.ComboBox();
            this.cbTrim = new System.Windows.Forms.ComboBox();
            this.gbFicRSS = new System.Windows.Forms.GroupBox();
            this.labFicTrait = new System.Windows.Forms.Label();
            this.btParc = new System.Windows.Forms.Button();
            this.tbFicRss = new System.Windows.Forms.TextBox();
            this.btLanct = new System.Windows.Forms.Button();
            this.btAffich = new System.Windows.Forms.Button();
            this.mnPp = new System.Windows.Forms.MainMenu();
            this.mniLog = new System.Windows.Forms.MenuItem();
            this.mniLogTtPreRss = new System.Windows.Forms.MenuItem();
            this.mniLogTtPreRssGen = new System.Windows.Forms.MenuItem();
            this.mniLogTtPreRssErr = new System.Windows.Forms.MenuItem();
            this.mnParam = new System.Windows.Forms.MenuItem();
            this.mniFicAno = new System.Windows.Forms.MenuItem();
            this.mniMenu = new System.Windows.Forms.MenuItem();
            this.mniManuel = new System.Windows.Forms.MenuItem();
            this.mnRef = new System.Windows.Forms.MenuItem();
            this.mnApropos = new System.Windows.Forms.MenuItem();
            this.ofdFicSej = new System.Windows.Forms.OpenFileDialog();
            this.btQuit = new System.Windows.Forms.Button();
            this.stbEtap = new System.Windows.Forms.StatusBar();
            this.btLancANO = new System.Windows.Forms.Button();
            this.gbParamEtb.SuspendLayout();
            this.gbService.SuspendLayout();
            this.gbCatEtab.SuspendLayout();
            this.gbParamDalia.SuspendLayout();
            this.gbStatut.SuspendLayout();
            this.gbPeriode.SuspendLayout();
            this.gbFicRSS.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbParamEtb
            // 
            this.gbParamEtb.BackColor = System.Drawing.Color.NavajoWhite;
            this.gbParamEtb.Controls.Add(this.gbService);
            this.gbParamEtb.Controls.Add(this.gbCatEtab);
            this.gbParamEtb.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.gbParamEtb.Location = new System.Drawing.Point(8, 168);
            this.gbParamEtb.Name = "gbParamEtb";
            this.gbParamEtb.Size = new System.Drawing.Size(544, 112);
            this.gbParamEtb.TabIndex = 4;
            this.gbParamEtb.TabStop = false;
            this.gbParamEtb.Text = "Paramètres de l\'établissement :";
            // 
            // gbService
            // 
            this.gbService.BackColor = System.Drawing.Color.BlanchedAlmond;
            this.gbService.Controls.Add(this.chbLgSej);
            this.gbService.Controls.Add(this.chbPsy);
            this.gbService.Controls.Add(this.chbSSR);
            this.gbService.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.gbService.Location = new System.Drawing.Point(16, 32);
            this.gbService.Name = "gbService";
            this.gbService.Size = new System.Drawing.Size(304, 64);
            this.gbService.TabIndex = 5;
            this.gbService.TabStop = false;
            this.gbService.Text = "Présence d\'un service de :";
            // 
            // chbLgSej
            // 
            this.chbLgSej.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.chbLgSej.Location = new System.Drawing.Point(80, 32);
            this.chbLgSej.Name = "chbLgSej";
            this.chbLgSej.Size = new System.Drawing.Size(96, 24);
            this.chbLgSej.TabIndex = 2;
            this.chbLgSej.Text = "Long séjour";
            this.chbLgSej.CheckedChanged += new System.EventHandler(this.chbLgSej_CheckedChanged);
            // 
            // chbPsy
            // 
            this.chbPsy.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.chbPsy.Location = new System.Drawing.Point(176, 32);
            this.chbPsy.Name = "chbPsy";
            this.chbPsy.TabIndex = 1;
            this.chbPsy.Text = "Psychiatrie";
            this.chbPsy.CheckedChanged += new System.EventHandler(this.chbPsy_CheckedChanged);
            // 
            // chbSSR
            // 
            this.chbSSR.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.chbSSR.Location = new System.Drawing.Point(16, 32);
            this.chbSSR.Name = "chbSSR";
            this.chbSSR.Size = new System.Drawing.Size(64, 24);
            this.chbSSR.TabIndex = 0;
            this.chbSSR.Text = "SSR";
            this.chbSSR.CheckedChanged += new System.EventHandler(this.chbSSR_CheckedChanged);
            // 
            // gbCatEtab
            // 
            this.gbCatEtab.BackColor = System.Drawing.Color.BlanchedAlmond;
            this.gbCatEtab.Controls.Add(this.cbCatEtab);
            this.gbCatEtab.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.gbCatEtab.Location = new System.Drawing.Point(336, 32);
            this.gbCatEtab.Name = "gbCatEtab";
            this.gbCatEtab.Size = new System.Drawing.Size(192, 64);
            this.gbCatEtab.TabIndex = 4;
            this.gbCatEtab.TabStop = false;
            this.gbCatEtab.Text = "Type d\'établissement :";
            // 
            // cbCatEtab
            // 
            this.cbCatEtab.BackColor = System.Drawing.SystemColors.HighlightText;
            this.cbCatEtab.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.cbCatEtab.Location = new System.Drawing.Point(16, 32);
            this.cbCatEtab.Name = "cbCatEtab";
            this.cbCatEtab.Size = new System.Drawing.Size(160, 24);
            this.cbCatEtab.TabIndex = 0;
            this.cbCatEtab.SelectedIndexChanged += new System.EventHandler(this.cbCatEtab_SelectedIndexChanged);
            // 
            // gbParamDalia
            // 
            this.gbParamDalia.BackColor = System.Drawing.Color.NavajoWhite;
            this.gbParamDalia.Controls.Add(this.gbStatut);
            this.gbParamDalia.Controls.Add(this.gbPeriode);
            this.gbParamDalia.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.gbParamDalia.Location = new System.Drawing.Point(8, 16);
            this.gbParamDalia.Name = "gbParamDalia";
            this.gbParamDalia.Size = new System.Drawing.Size(544, 152);
            this.gbParamDalia.TabIndex = 6;
            this.gbParamDalia.TabStop = false;
            this.gbParamDalia.Text = "Paramètres de DALIA :";
            // 
            // gbStatut
            // 
            this.gbStatut.BackColor = System.Drawing.Color.BlanchedAlmond;
            this.gbStatut.Controls.Add(this.rbOQN);
            this.gbStatut.Controls.Add(this.rbDGF);
            this.gbStatut.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.gbStatut.Location = new System.Drawing.Point(24, 88);
            this.gbStatut.Name = "gbStatut";
            this.gbStatut.Size = new System.Drawing.Size(504, 56);
            this.gbStatut.TabIndex = 6;
            this.gbStatut.TabStop = false;
            this.gbStatut.Text = "Statut de l\'établissement :";
            // 
            // rbOQN
            // 
            this.rbOQN.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.rbOQN.Location = new System.Drawing.Point(112, 24);
            this.rbOQN.Name = "rbOQN";
            this.rbOQN.Size = new System.Drawing.Size(72, 24);
            this.rbOQN.TabIndex = 1;
            this.rbOQN.Text = "ex-OQN";
            this.rbOQN.CheckedChanged += new System.EventHandler(this.rbOQN_CheckedChanged);
            // 
            // rbDGF
            // 
            this.rbDGF.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.rbDGF.Location = new System.Drawing.Point(24, 24);
            this.rbDGF.Name = "rbDGF";
            this.rbDGF.Size = new System.Drawing.Size(72, 24);
            this.rbDGF.TabIndex = 0;
            this.rbDGF.Text = "ex-DGF";
            this.rbDGF.CheckedChanged += new System.EventHandler(this.rbDGF_CheckedChanged);
            // 
            // gbPeriode
            // 
            this.gbPeriode.BackColor = System.Drawing.Color.BlanchedAlmond;
            this.gbPeriode.Controls.Add(this.cbAnnee);
            this.gbPeriode.Controls.Add(this.cbTrim);
            this.gbPeriode.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.gbPeriode.Location = new System.Drawing.Point(24, 24);
            this.gbPeriode.Name = "gbPeriode";
            this.gbPeriode.Size = new System.Drawing.Size(504, 56);
            this.gbPeriode.TabIndex = 3;
            this.gbPeriode.TabStop = false;
            this.gbPeriode.Text = "Période de traitement :";
            // 
            // cbAnnee
            // 
            this.cbAnnee.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.cbAnnee.Items.AddRange(new object[] {
            "2006",
            "2007",
            "2008"});
            this.cbAnnee.Location = new System.Drawing.Point(392, 24);
            this.cbAnnee.Name = "cbAnnee";
            this.cbAnnee.Size = new System.Drawing.Size(96, 24);
            this.cbAnnee.TabIndex = 2;
            this.cbAnnee.SelectedIndexChanged += new System.EventHandler(this.cbAnnee_SelectedIndexChanged);
            // 
            // cbTrim
            // 
            this.cbTrim.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.cbTrim.Location = new System.Drawing.Point(16, 24);
            this.cbTrim.Name = "cbTrim";
            this.cbTrim.Size = new System.Drawing.Size(368, 24);
            this.cbTrim.TabIndex = 1;
            this.cbTrim.SelectedIndexChanged += new System.EventHandler(this.cbTrim_SelectedIndexChanged);
            // 
            // gbFicRSS
            // 
            this.gbFicRSS.BackColor = System.Drawing.Color.NavajoWhite;
            this.gbFicRSS.Controls.Add(this.labFicTrait);
            this.gbFicRSS.Controls.Add(this.btParc);
            this.gbFicRSS.Controls.Add(this.tbFicRss);
            this.gbFicRSS.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.gbFicRSS.Location = new System.Drawing.Point(8, 280);
            this.gbFicRSS.Name = "gbFicRSS";
            this.gbFicRSS.Size = new System.Drawing.Size(544, 88);
            this.gbFicRSS.TabIndex = 7;
            this.gbFicRSS.TabStop = false;
            this.gbFicRSS.Text = "Nom du fichier de séjour à traiter :";
            // 
            // labFicTrait
            // 
            this.labFicTrait.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.labFicTrait.Location = new System.Drawing.Point(16, 56);
            this.labFicTrait.Name = "labFicTrait";
            this.labFicTrait.Size = new System.Drawing.Size(512, 24);
            this.labFicTrait.TabIndex = 2;
            // 
            // btParc
            // 
            this.btParc.BackColor = System.Drawing.Color.BlanchedAlmond;
            this.btParc.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btParc.Location = new System.Drawing.Point(448, 32);
            this.btParc.Name = "btParc";
            this.btParc.Size = new System.Drawing.Size(80, 23);
            this.btParc.TabIndex = 1;
            this.btParc.Text = "Parcourir";
            this.btParc.Click += new System.EventHandler(this.btParc_Click);
            // 
            // tbFicRss
            // 
            this.tbFicRss.BackColor = System.Drawing.SystemColors.HighlightText;
            this.tbFicRss.Enabled = false;
            this.tbFicRss.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.tbFicRss.Location = new System.Drawing.Point(16, 32);
            this.tbFicRss.Name = "tbFicRss";
            this.tbFicRss.Size = new System.Drawing.Size(416, 22);
            this.tbFicRss.TabIndex = 0;
            this.tbFicRss.Text = "";
            // 
            // btLanct
            // 
            this.btLanct.BackColor = System.Drawing.Color.PapayaWhip;
            this.btLanct.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btLanct.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btLanct.Location = new System.Drawing.Point(8, 376);
            this.btLanct.Name = "btLanct";
            this.btLanct.Size = new System.Drawing.Size(208, 23);
            this.btLanct.TabIndex = 8;
            this.btLanct.Text = "Lancer le traitement DATIM";
            this.btLanct.Click += new System.EventHandler(this.btLanct_Click);
            // 
            // btAffich
            // 
            this.btAffich.BackColor = System.Drawing.Color.PapayaWhip;
            this.btAffich.Location = new System.Drawing.Point(336, 376);
            this.btAffich.Name = "btAffich";
            this.btAffich.Size = new System.Drawing.Size(216, 23);
            this.btAffich.TabIndex = 9;
            this.btAffich.Text = "Afficher le dernier traitement";
            this.btAffich.Click += new System.EventHandler(this.btAffich_Click);
            // 
            // mnPp
            // 
            this.mnPp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mniLog,
            this.mnParam,
            this.mniMenu});
            // 
            // mniLog
            // 
            this.mniLog.Index = 0;
            this.mniLog.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mniLogTtPreRss});
            this.mniLog.Text = "Visualiser";
            // 
            // mniLogTtPreRss
            // 
            this.mniLogTtPreRss.Index = 0;
            this.mniLogTtPreRss.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mniLogTtPreRssGen,
            this.mniLogTtPreRssErr});
            this.mniLogTtPreRss.Text = "Contrôles préliminaires des RSS";
            // 
            // mniLogTtPreRssGen
            // 
            this.mniLogTtPreRssGen.Index = 0;
            this.mniLogTtPreRssGen.Text = "Rapport";
            this.mniLogTtPreRssGen.Click += new System.EventHandler(this.mniLogTtPreRssGen_Click);
            // 
            // mniLogTtPreRssErr
            // 
            this.mniLogTtPreRssErr.Index = 1;
            this.mniLogTtPreRssErr.Text = "Lignes en erreur";
            this.mniLogTtPreRssErr.Click += new System.EventHandler(this.mniLogTtPreRssErr_Click);
            // 
            // mnParam
            // 
            this.mnParam.Index = 1;
            this.mnParam.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mniFicAno});
            this.mnParam.Text = "Fonctionnalités";
            // 
            // mniFicAno
            // 
            this.mniFicAno.Index = 0;
            this.mniFicAno.Text = "Fichiers de traitement pour anonymisation";
            this.mniFicAno.Click += new System.EventHandler(this.mniFicAno_Click);
            // 
            // mniMenu
            // 
            this.mniMenu.Index = 2;
            this.mniMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mniManuel,
            this.mnRef,
            this.mnApropos});
            this.mniMenu.Text = "Aide";
            // 
            // mniManuel
            // 
            this.mniManuel.Index = 0;
            this.mniManuel.Text = "Manuel d\'utilisation";
            this.mniManuel.Click += new System.EventHandler(this.mniManuel_Click);
            // 
            // mnRef
            // 
            this.mnRef.Index = 1;
            this.mnRef.Text = "Versions des références";
            this.mnRef.Click += new System.EventHandler(this.mnRef_Click);
            // 
            // mnApropos
            // 
            this.mnApropos.Index = 2;
            this.mnApropos.Text = "A propos de DALIA";
            this.mnApropos.Click += new System.EventHandler(this.mnApropos_Click);
            // 
            // ofdFicSej
            // 
            this.ofdFicSej.Title = "Nom du fichier de séjour à traiter";
            // 
            // btQuit
            // 
            this.btQuit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btQuit.Location = new System.Drawing.Point(472, 400);
            this.btQuit.Name = "btQuit";
            this.btQuit.TabIndex = 10;
            this.btQuit.Text = "Quitter";
            this.btQuit.Click += new System.EventHandler(this.btQuit_Click);
            // 
            // stbEtap
            // 
            this.stbEtap.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.stbEtap.Location = new System.Drawing.Point(0, 429);
            this.stbEtap.Name = "stbEtap";
            this.stbEtap.Size = new System.Drawing.Size(554, 22);
            this.stbEtap.TabIndex = 11;
            // 
            // btLancANO
            // 
            this.btLancANO.Location = new System.Drawing.Point(56, 400);
            this.btLancANO.Name = "btLancANO";
            this.btLancANO.Size = new System.Drawing.Size(160, 23);
            this.btLancANO.TabIndex = 12;
            this.btLancANO.Text = "Lancement AGRAF";
            this.btLancANO.Click += new System.EventHandler(this.btLancANO_Click);
            // 
            // frDalia
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 18);
            this.BackColor = System.Drawing.Color.AntiqueWhite;
            this.ClientSize = new System.Drawing.Size(554, 451);
            this.Controls.Add(this.btLancANO);
            this.Controls.Add(this.stbEtap);
            this.Controls.Add(this.btQuit);
            this.Controls.Add(this.btAffich);
            this.Controls.Add(this.btLanct);
            this.Controls.Add(this.gbFicRSS);
            this.Controls.Add(this.gbParamDalia);
            this.Controls.Add(this.gbParamEtb);
            this.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Menu = this.mnPp;
            this.Name = "frDalia";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Load += new System.EventHandler(this.frDalia_Load);
            this.Closed += new System.EventHandler(this.frDalia_Closed);
            this.gbParamEtb.ResumeLayout(false);
            this.gbService.ResumeLayout(false);
            this.gbCatEtab.ResumeLayout(false);
            this.gbParamDalia.ResumeLayout(false);
            this.gbStatut.ResumeLayout(false);
            this.gbPeriode.ResumeLayout(false);
            this.gbFicRSS.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#endregion InitializeComponent

		#endregion

		#region MAIN
		/// <summary>
		/// Point d'entrée principal de l'application.
		/// </summary>
        [STAThread]
        static void Main()
        {
            bool bPremiereInstance;
            // The mutex is named, so the name is visible to other processes and detects a second
            // running copy.
            const string sNomMutex = "UNE CHAINE QUELCONQUE ET UNIQUE DE DALIA";
            // bPremiereInstance is true only when this process now owns the named mutex. Only in
            // that case does the form run and the mutex get released.
            Mutex mutex = new Mutex(true, sNomMutex, out bPremiereInstance);

            frDalia flgDalia;

            // The form is built before the instance check, so a second copy still runs the
            // constructor, including the ini read and kit import, before it is warned.
            try
            {
                flgDalia = new frDalia();
            }
            catch (System.Exception OE)
            {
                // Shows the whole exception text, then ends without running the form.
                MessageBox.Show("Initialisation des paramètres: " + OE, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            //verification si une instance de l'appli est already Run
            if (bPremiereInstance)
            {
                // Blocks until the window closes; only then is the mutex released.
                Application.Run(flgDalia);
                mutex.ReleaseMutex();
            }
            else
            {
                // The second copy ends here without showing its form.
                MessageBox.Show("Une instance de " + Application.ProductName + " est déjà lancée...", "Avertissement", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
		#endregion

		#region DIALOGUE
		#region Lancer DALIA

		/// <summary>
		/// Runs the full chain; every early exit and the catch block reset the cursor and call
		/// RefreshRef.
		/// </summary>
		private void btLanct_Click(object sender, System.EventArgs e)
		{
			int iCpt;
			int typLog;
			string typName = String.Empty;
			// Both helpers are built from the connection string before the try, so their
			// construction errors are not caught by this handler.
			AccesBD OAccesBD = new AccesBD(this.OFic.ORes.sConnexion) ;
			ImportRss OImp = new ImportRss(OFic.ORes.sConnexion);

			try
			{
				// Marks the start of the run.
				this.stbEtap.Text = "Initialisation du traitement...";
                this.OConf.RefreshRef();
                this.OConf.RefreshLog();
		
				//RECUPERATION DES ELEMENTS DE LAFENTREE
				
				// RECUPERATION DU TRAITEMENT EN ENTREE
				this.sFicRSS = this.tbFicRss.Text;
                // Assigning the text box path validates it through the accessor; RechFINESS then
                // takes the identifier from the second line, so the title and log names use it.
                this.RechFINESS(this.sFicRSS);
                // The title now shows the identifier found in the file.
                this.Text = this.AffichParam();

				// RecupInterface leaves Finess untouched, so the identifier from the file
				// survives.
				this.RecupInterface();
				// Settings are saved before processing, so they persist even if the run fails.
				this.EcritureIni();
				
				this.stbEtap.Text = "Traitement en cours...";
				this.Cursor = Cursors.AppStarting;

                //creation du fichier tmp
                if (!Directory.Exists(OConf.sDirWks + "\\tmp"))
                {
                    // Holds the cleaned copy from CreaFicEpur.
                    Directory.CreateDirectory(OConf.sDirWks + "\\tmp");
                }
                
				// From here sFicRSS moves along the chain: for status "2", original, then
				// tmp\name.tmp.txt, then rss.rtt.txt, then rss.rtt.fmt.txt, then the same name
				// with ".tmp"; status "1" skips the pre-transformation and the RSF step.
				this.sFicRSS = this.CreaFicEpur( this.sFicRSS, this.OConf.sDirWks + "\\tmp");

				if (this.sStatut == "2") 
				{
					// Only the private branch applies the RSS.fmt transformation.
					this.sFicRSS = this.CreaFicPreTt (this.sFicRSS);
				}

				// iCpt receives the total number of format errors; rejected stays are already left
				// out of the returned file.
				this.sFicRSS = this.PreTtFichier( this.sFicRSS , out iCpt);

                #region ANONYMISATION POUR PRIVE
                if (this.sStatut == "2") 
				{
					// The selected RSF file is copied into the work folder as rsf.txt; btLancANO
					// later uses rsf.txt.tmp from there.
					File.Copy(this.FicRSF_LOGANO,this.OConf.sDirWks + "\\rsf.txt");
					// The following steps read the stay file with ".tmp" appended, which the
					// sFicRSS accessor requires to exist.
					OImp.TraitPreRSFsansRSS(this.sFicRSS,this.OConf.sDirWks+"\\rsf.txt");
					// Moves the chain on to the RSF-processed stay file.
					this.sFicRSS += ".tmp";
				}
			    #endregion ANONYMISATION POUR PRIVE

                // Both format logs are opened with their associated program before the question.
                if (iCpt > 0)
                {
                    // Opens the error log.
                    Process.Start(this.sLogFmtErr);
                    Process.Start(this.sLogFmt);
                    // The two newline characters separate the two parts of the question.
                    object[] args = { "Le logiciel DALIA a détecté des erreurs de format :",'\n','\n',
										"Voulez-vous interrompre le traitement? "};

                    // Yes stops the run; sFicRSS is set back to the original path so the next
                    // launch starts from it.
                    if (MessageBox.Show(String.Concat(args), "Avertissement", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        this.stbEtap.Text = "Traitement interrompu..";
                        MessageBox.Show("Traitement interrompu", "Avertissement", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        this.Cursor = Cursors.Default;
                        this.sFicRSS = this.tbFicRss.Text;
                        this.OConf.RefreshRef();
                        return;
                    }
                }
                               
				// chargement des fichiers individualises pour traitement
				if (this.sAnnee == "2006" || this.sAnnee == "2007")
				{
					// Format code "111" is used for 2006 and 2007, and "113" otherwise;
					// PreTtFichier uses the same code to pick a 20-character stay key.
					OImp.ImporteFicRSS(this.OFic.ORes.sConnexion,this.sFicRSS,this.OConf.sDirWks, this.OConf.sDirFmt, "111");
				}
				else
				{
					// Used for every year other than 2006 and 2007.
					OImp.ImporteFicRSS(this.OFic.ORes.sConnexion,this.sFicRSS,this.OConf.sDirWks, this.OConf.sDirFmt, "113");
				}


				// Import de l'individualisé et pre-RSA
				typName = this.RSSToRSA(out typLog);

                // The kit is chosen again here because the year, period or status may have changed
                // since start-up.
                this.RecupParamKit();
                this.ORefCurr.ImporterKitRef();
                // The rules must be deciphered before AppelDatim passes sTestDatim on.
                this.RecupTDATIM();
				// Shown as the wait cursor during the extraction and the duplicate check.
				this.Cursor = Cursors.WaitCursor;

                // Retraitement RSA et generation fichiers de sortie  fic.rsa et log.rsa.txt
                this.AppelDatim();

                // recherche des doublons et affichage du log RSA
                bool bDoublon = this.RenvoiDbl();
                // RenvoiDbl has already appended any duplicates to this log before it is opened.
                Process.Start(this.OTrt.sFicRSALog);

                // Any nonzero conversion code prompts, including -1, whose label is empty;
                // duplicates alone also prompt.
                if (bDoublon || typLog != 0)
                {
                    if (bDoublon)
                    {
                        // Adds the duplicate notice on its own line under the conversion message.
                        typName = String.Concat(typName, '\n', "             Présence de n° de RSS en doublon");
                    }

                    // The error label goes in the middle of the prompt.
                    object[] argsErr = { "Le logiciel DALIA a détecté des erreurs dans vos données :", '\n', '\n',
                                        "             ", typName, '\n', '\n', '\n',
                                        "Si vous répondez [Oui] le traitement sera interrompu"};

                    // Yes stops the run as in the format check, restoring the original path.
                    if (MessageBox.Show(String.Concat(argsErr), "Avertissement", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        this.stbEtap.Text = "Traitement interrompu..";
                        MessageBox.Show("Traitement interrompu", "Avertissement", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        this.Cursor = Cursors.Default;
                        this.sFicRSS = this.tbFicRss.Text;
                        this.OConf.RefreshRef();
                        return;
                    }
                }

                // Runs after the user chose to continue.
                this.OConf.RefreshRes();

                //creation des index
                OAccesBD.doREQ_ACT("CREATE INDEX IDXCIM ON LIBCIM10(CODE) WITH IGNORE NULL");
                // These use the "WITH IGNORE NULL" option, so rows whose key is null are left out
                // of each index.
                OAccesBD.doREQ_ACT("CREATE INDEX IDXCCCAM ON LIBCCAM(CODE) WITH IGNORE NULL");
                OAccesBD.doREQ_ACT("CREATE INDEX IDXGHM ON LIBGHMFG(CODE) WITH IGNORE NULL");
                OAccesBD.doREQ_ACT("CREATE INDEX IDXDP ON T_RSS(DP) WITH IGNORE NULL");
                OAccesBD.doREQ_ACT("CREATE INDEX IDXDR ON T_RSS(DR) WITH IGNORE NULL");
                OAccesBD.doREQ_ACT("CREATE INDEX IDXGRP ON T_RSS(GROUPAGE) WITH IGNORE NULL");
                OAccesBD.doREQ_ACT("CREATE INDEX IDXCODACT ON T_RSS_ACT(CODE) WITH IGNORE NULL");
                OAccesBD.doREQ_ACT("CREATE INDEX IDXCODDIA ON T_RSS_DIA(CODE) WITH IGNORE NULL");
                OAccesBD.doREQ_ACT("CREATE INDEX IDXINDRSA ON T_RSA(INDRSA) WITH IGNORE NULL");
                OAccesBD.doREQ_ACT("CREATE INDEX IDXNOBS1 ON RES_RSA_ELUS(NOBS) WITH IGNORE NULL");
                OAccesBD.doREQ_ACT("CREATE INDEX IDXCLE ON T_TRA(CLERSA) WITH IGNORE NULL");
                OAccesBD.doREQ_ACT("CREATE INDEX IDXNUM ON T_TRA(NUMRSS) WITH IGNORE NULL");

                //mis a jour des champs renseignée
                OAccesBD.doREQ_ACT("UPDATE T_RSS SET DP='      ' WHERE DP IS NULL");
                // Null fields become spaces, one per character of the width written in each
                // statement, such as six for DP or one for SEXE.
                OAccesBD.doREQ_ACT("UPDATE T_RSS SET DR='      ' WHERE DR IS NULL");
                OAccesBD.doREQ_ACT("UPDATE T_RSS SET GROUPAGE= '      ' WHERE GROUPAGE IS NULL");
                OAccesBD.doREQ_ACT("UPDATE T_RSS SET NUMRSS= '       ' WHERE NUMRSS IS NULL");
                OAccesBD.doREQ_ACT("UPDATE T_RSS SET NUMADMIN= '                    ' WHERE NUMADMIN IS NULL");
                OAccesBD.doREQ_ACT("UPDATE T_RSS SET DATENAISS= '        ' WHERE DATENAISS IS NULL");
                OAccesBD.doREQ_ACT("UPDATE T_RSS SET SEXE= ' ' WHERE SEXE IS NULL");
                OAccesBD.doREQ_ACT("UPDATE T_RSS SET UM= '    ' WHERE UM IS NULL");
                OAccesBD.doREQ_ACT("UPDATE T_RSS SET DATENT= '        ' WHERE DATENT IS NULL");
                OAccesBD.doREQ_ACT("UPDATE T_RSS SET MODENT = ' ' WHERE MODENT IS NULL");
                OAccesBD.doREQ_ACT("UPDATE T_RSS SET PROV= ' ' WHERE PROV IS NULL");
                OAccesBD.doREQ_ACT("UPDATE T_RSS SET DATSOR= ' ' WHERE DATSOR IS NULL");
                OAccesBD.doREQ_ACT("UPDATE T_RSS SET MODSOR= ' ' WHERE MODSOR IS NULL");
                OAccesBD.doREQ_ACT("UPDATE T_RSS SET DEST= ' ' WHERE DEST IS NULL");
                OAccesBD.doREQ_ACT("UPDATE T_RSS SET POIDSENT= '    ' WHERE POIDSENT IS NULL");
                OAccesBD.doREQ_ACT("UPDATE T_RSS SET NBSEANCE= '  ' WHERE NBSEANCE IS NULL");
                OAccesBD.doREQ_ACT("UPDATE T_RSS SET NBDAS= '  ' WHERE NBDAS IS NULL");
                OAccesBD.doREQ_ACT("UPDATE T_RSS SET NBACT= '  ' WHERE NBACT IS NULL");
                OAccesBD.doREQ_ACT("UPDATE T_RSS SET IGS2 = '   ' WHERE IGS2 IS NULL");

                // The establishment type goes in as the display text of the selected item, not its
                // value.
                this.OFic.CreaFicResulDatim(this.sFiness, this.sTrimLib, this.sAnnee, this.cbCatEtab.GetItemText(cbCatEtab.SelectedItem), this.bServSSR, this.bServLongSej, this.bServPsy);
				
				// Uses the final intermediate file of the chain.
				this.OFic.CreaFicTestDatim(this.sFicRSS);
				this.stbEtap.Text = "Traitement terminé";
				MessageBox.Show("Traitement terminé","Information",MessageBoxButtons.OK,MessageBoxIcon.Information);
				
				this.Cursor = Cursors.Default;
				// The result is opened with Internet Explorer.
				Process.Start("Iexplore.exe", this.OFic.sFicResulDatim);
			} 
			catch (System.Exception OE) 
			{
				// Any step's exception ends here: its message is shown, then the status bar and
				// cursor are reset.
				MessageBox.Show ("TRAITEMENT" + Environment.NewLine + OE.Message, "Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				// Marks the run as failed.
				this.stbEtap.Text = "Traitement erroné...";
				MessageBox.Show("Traitement erroné","Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning);

				this.Cursor = Cursors.Default;
				// Runs after a failed launch.
				this.OConf.RefreshRes ();
                this.OConf.RefreshRef();
			}
		}
		#endregion

		private void btParc_Click(object sender, System.EventArgs e)
		{
			// The dialog always starts at the root of drive C and shows every file.
			this.ofdFicSej.InitialDirectory = "c:\\";
			this.ofdFicSej.Filter = "All Files (*.*)|*.*";
			
			if (this.ofdFicSej.ShowDialog() == DialogResult.OK)
			{
				this.tbFicRss.Text = this.ofdFicSej.FileName;
				// The launch reads the path from tbFicRss again, so a cancelled dialog only clears
				// this field and leaves the text box as it was.
				this.sFicRSS = this.tbFicRss.Text;
			}
			else
			{
				// Reading sFicRSS after this throws until a file is chosen.
				this.sFicRSS = "";
			}
		}

		private void btAffich_Click(object sender, System.EventArgs e)
		{
			try 
			{
				// Nothing opens while FicResulDatim is null.
				if (this.OFic.FicResulDatim != null)
				{
					// Opens the result file with Internet Explorer.
					Process.Start("Iexplore.exe", this.OFic.FicResulDatim);
				}
			} 
			catch (System.Exception ex) 
			{
				// Errors, including a missing browser, are shown and not rethrown.
				MessageBox.Show(ex.Message, "Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}

		#endregion
    
        /// <summary>
        /// Refresh des valeurs et suppression des ojets pour optimisation des RAM
        /// </summary>
		private void btQuit_Click(object sender, System.EventArgs e)
		{
            // Screen values are saved to the ini file before closing.
            this.RecupInterface();
            this.EcritureIni();
            this.OConf.RefreshRef();
            this.OConf.RefreshLog();
			
            // OGstCurr is disposed here, before Close.
            this.OGstCurr.Dispose();
            // The launcher exists only if btLancANO succeeded at least once.
            if (this.OLogANO != null)
            {
                this.OLogANO.Dispose();
            }

            // Raises frDalia_Closed, which calls RefreshRef again.
            this.Close();
		}

        #region DIVERS
        /// <summary>
        /// Premier evenement de la fenetre du programme
        /// </summary>
		private void frDalia_Load(object sender, System.EventArgs e)
		{
			// Ends the start-up cursor set in the constructor.
			this.Cursor = Cursors.Default;

            //suppression du dossier de reference sys\ref
            if (Directory.Exists(OConf.sDirApp + "\\sys\\ref"))
            {
                // The reference subfolder of the application folder is deleted with its contents
                // at each start.
                Directory.Delete(OConf.sDirApp + "\\sys\\ref",true);
            }

            //creation des dossiers de format des fichiers
            if (!Directory.Exists(OConf.sDirFmt))
            {
                // Must exist before format files are copied into it.
                Directory.CreateDirectory(OConf.sDirFmt);
            }

            //copie des fichiers format d'entrée si ils n'existent pas et si ils existent dans sys\fmt
            if (Directory.Exists(OConf.sDirSys + "\\fmt"))
            {
                // Only missing files are copied, so format files already present in sDirFmt are
                // kept as they are.
                string[] files = Directory.GetFiles(OConf.sDirSys + "\\fmt");
                
                foreach (string s in files)
                {
                    // Compares by file name only.
                    if (!File.Exists(Path.Combine(OConf.sDirFmt, Path.GetFileName(s))))
                    {
                        File.Copy(s, Path.Combine(OConf.sDirFmt, Path.GetFileName(s)));
                    }
                }
            }

            //creation du dossier des fichiers de resources de format
            if (!Directory.Exists(OConf.sDirResFmtP1))
            {
                // Same folder preparation for the P1 format resources.
                Directory.CreateDirectory(OConf.sDirResFmtP1);
            }

            //copie des fichiers de resources des format P1
            if (Directory.Exists(OConf.sDirSys + "\\fmt\\resfmt1"))
            {
                // Missing files only, as for the main format folder.
                string[] files = Directory.GetFiles(OConf.sDirSys + "\\fmt\\resfmt1");
                
                foreach (string s in files)
                {
                    if (!File.Exists(Path.Combine(OConf.sDirResFmtP1, Path.GetFileName(s))))
                    {
                        File.Copy(s, Path.Combine(OConf.sDirResFmtP1, Path.GetFileName(s)));
                    }
                }
            }
		}

        /// <summary>
        /// Affichage des versions des références utilisées
        /// </summary>
		private void mnRef_Click(object sender, System.EventArgs e)
		{
			try 
			{
				// The kit for the current period is imported before its version information is
				// written.
				this.Cursor = Cursors.WaitCursor;
                this.RecupParamKit();
                this.ORefCurr.ImporterKitRef();
                // Writes the signature file from the kit's version information.
                this.OFic.CreaFicSignKitRef(this.ORefCurr.ReferencesVersionInfo);
				this.Cursor = Cursors.Default;

				Process.Start("Iexplore.exe", this.OFic.sFicSignRef);
                // Called after the page is opened.
                this.OConf.RefreshRef();
			} 
			catch (System.Exception ex) 
			{
				MessageBox.Show(ex.Message,"Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				this.Cursor = Cursors.Default;
			}
		}

        /// <summary>
        /// variable utiles a la connexion et l'importation du kit de reference
        /// </summary>
        private void RecupParamKit()
        {
            // All three values are checked after assignment; the connection string comes from
            // OFic.ORes.
            this.ORefCurr.ConnectionString = this.OFic.ORes.sConnexion;
            // RenvoiParamRef may step back through earlier periods until it finds an existing kit
            // file.
            this.ORefCurr.FileName = this.OConf.sDirRef + "\\" + this.RenvoiParamRef(this.sTrimestre, this.sAnnee,this.sStatut);
            this.ORefCurr.ReferenceDir = this.OConf.sDirWks;

            // A string concatenation is never null, so in practice this test concerns the
            // connection string and the work directory.
            if ((ORefCurr.FileName == null) || (ORefCurr.ConnectionString == null) || (ORefCurr.ReferenceDir == null))
			{
					throw new Exception("Erreur de récupération des paramètres du kit de référence");
			}
		}
        #endregion

        #region TDATIM
        /// <summary>
        /// Traitement des RSS en RSA et renvoi du libellé d'erreur correspondant au code retour
        /// </summary>
		private string RSSToRSA(out int iRes)
		{
			// Maps the conversion return code to a message; the code itself is returned through
			// iRes for the caller's test.
			iRes = this.OTrt.TrtRSA( this.sFicRSS , this.sAnnee , this.sTrimestre, this.Statut);
			string res = "";
			
			switch (iRes) 
			{
				// Code 1 depends on the year, and in 2006 also on the status: status "2" gets the
				// palliative-care parameter message.
				case 1	: if (this.sAnnee == "2006")
					{
						if (this.Statut=="2")
						{
							res = "Erreur d'implémentation ou valeur du paramètre des soins palliatifs incorrecte : doit etre egale à 0 si indifférencié, 1 si unité médicale ou 2 si lit dédiés.";
						}
						else
						{
							res = "Erreur d'implémentation.";
						}
					} 
					else
					{
						res = "Erreur lors du traitement";
					}
					break;
				// Code 2 means a file error in 2006 and a medical-unit file problem in other
				// years.
				case 2	: if (this.sAnnee == "2006")
					{
						res = "Erreur d'ouverture ou de création de fichier.";
					}
					else
					{
						res = "Problème dans le contrôle du fichier d'unités médicales";
					}
					break;
				case 3	: res = "Capacité du nombre d'unités médicales dépassée.";	break;
				// Code 4 names the accepted formats per status; any other status leaves the
				// message empty.
				case 4	: if (this.Statut=="1")
					{
						res = "Erreur de format (le seul format de RSS groupé accepté est le format 111).";
					}
					else if (this.Statut=="2")
					{
						res = "Erreur de format (les seuls formats de RSS groupés acceptés sont 110 et 111).";
					}
					break;
				case 5	: res = "Erreur d'allocation de mémoire.";	break;
				// Codes 3, 5, 6 and 7 have fixed messages whatever the year.
				case 6	: res = "Un des RSS a un nombre de RUM supérieur à 25." ;	break;
				case 7  : res = "Format non conforme ou erreur bloquante"; break;
				// -1 and 0 produce an empty message; the caller still treats -1 as an error.
				case -1	:	break;
				case 0	:	break;
				// Any other code gets a generic message.
				default : 
					res = "Erreur d'éxécution.";
					break;
			}
			return res;
		}

        /// <summary>
        /// Verifcation des doublons pour information avant traitement dans base de donnees
        /// renvoie true si doublon sinon false
        /// </summary>
        /// <returns> bool </returns>
		private bool RenvoiDbl()
		{
			AccesBD OUt = new AccesBD(this.OFic.ORes.sConnexion);
			// Counts NUMRSS values having more than one NUMLIGRSS row in T_TRA; for example, A
			// with three rows and B with one give 1.
			int cpt = Convert.ToInt32(OUt.doREQ_SEL("SELECT Count(*) AS NBDOUB FROM (SELECT T_TRA.NUMRSS FROM T_TRA GROUP BY T_TRA.NUMRSS HAVING (((Count(T_TRA.NUMLIGRSS))>1)))DERIVEDTBL"));
			
			// A count of zero returns false without touching the log.
			bool val = (cpt > 0);

			if (val == true)
			{
				// Opened in append mode, so the list goes after the conversion output already in
				// the RSA log.
				StreamWriter ficSejAVERTDOUB = new StreamWriter(this.OTrt.sFicRSALog, true,Encoding.Default);
				OleDbDataReader odlread= null;

				// Opened only to list the duplicates.
				OleDbConnection odcon= new OleDbConnection(this.OFic.ORes.sConnexion);
				OleDbCommand odcom = new OleDbCommand();

				// recuperation des enregistrementd en doublons
				try
				{
					odcon.Open();
					odcom.Connection = odcon;
					
					// Lists the same duplicated values, one per line in key order, under a header
					// giving the count.
					odcom.CommandText = "SELECT NUMRSS FROM T_TRA GROUP BY T_TRA.NUMRSS HAVING Count(NUMLIGRSS)> 1 ORDER BY NUMRSS";
					
					ficSejAVERTDOUB.WriteLine("----------------------------------------------------");
					ficSejAVERTDOUB.WriteLine("         LISTE DES N° DE RSS EN DOUBLON");
					ficSejAVERTDOUB.WriteLine();
					ficSejAVERTDOUB.WriteLine("\t       Nombre de RSS concernés : {0}", cpt);
					ficSejAVERTDOUB.WriteLine("----------------------------------------------------");
					
					// Each row holds one duplicated NUMRSS.
					odlread = odcom.ExecuteReader();
					
					while (odlread.Read())
						ficSejAVERTDOUB.WriteLine(odlread["NUMRSS"].ToString());
					
					odlread.Close();
				}
				catch(Exception exp)
				{
					// The exception is rethrown after the finally block closes everything.
					throw exp;
				}
				finally
				{
					// Disposes the command and connection and closes the log whether or not
					// reading succeeded.
					odcom.Dispose();
					odcon.Dispose();
					ficSejAVERTDOUB.Close();
				}
			}
			
			return val;
		}

        /// <summary>
        /// recuperation des regles application DATIM sur user interface
        /// </summary>
        private void RecupTDATIM()
        {
            // The encrypted rules are read from the work folder.
            string nomFic = this.OConf.sDirWks + "\\rules.cyp";

            try
            {
                // Opened with the system default encoding.
                StreamReader Osr = new StreamReader(nomFic,Encoding.Default);
                string texteCrypt = Osr.ReadToEnd();
                Osr.Close();
                // The whole file is deciphered in one call with the LICENCE key.
                this.sTestDatim = ORS.decipherRules(LICENCE, texteCrypt);
            }
            catch
            {
                // Any failure, a missing file included, becomes this message and the launch stops.
                throw new Exception("Problème dans la récupération des règles DATIM");
            }
        }

        /// <summary>
        /// Traitement datim par appel à la dll Retraitrss
        /// </summary>
        private void AppelDatim()
        {
            // Settings are converted to integers through the accessors, so defaults apply; year
            // "2008" becomes 2008.
            int ianne = Convert.ToInt32(this.sAnnee);
            int iperiode = Convert.ToInt32(this.sTrimestre);
            int istatut = Convert.ToInt32(this.sStatut);
            int iTypEtab = Convert.ToInt32(this.sTypeEtab);

            // Passed as a fixed value.
            int iTraitEipPub = 1;

            // Writes to the RSA file given by OTrt.
            this.OTrt.tt_FeuillExtract(this.ORefCurr.ConnectionString,
                                    this.OConf.sDirApp,
                                    this.sTestDatim,
                                    this.OTrt.sFicRSA,
                                    this.sFiness,
                                    this.ServSSR,
                                    this.ServLongSej,
                                    this.ServPsy,
                                    iTraitEipPub, istatut, ianne, iperiode, iTypEtab);


        }
		#endregion

        #region CONTROLES_ENTREE

        /// <summary>
        /// Fonction qui recupere le codeops sur le fichier d'entree RSS si il existe
        /// </summary>
        /// <param name="sFicRss">le fichier RSS local</param>
        /// <returns>bool si l'operation a été operationnelle</returns>
        private bool RechFINESS(string sFicRss)
        {
            // Opened with the system default encoding.
            StreamReader ficRSS = new StreamReader(sFicRss, Encoding.Default);
            //on passe la 1ere ligne 
            ficRSS.ReadLine();
            // The first line is skipped; the identifier is taken from the second.
            string lig = ficRSS.ReadLine();

            // A file of fewer than two lines returns false and leaves Finess unchanged.
            if (lig == null)
            {
                ficRSS.Close();
                return false;
            }
            else
            {
                // 9 characters are read from offset 15, so the second line must be at least 24
                // characters long or Substring throws, once the file is closed.
                ficRSS.Close();
                // Overwrites any identifier read from the ini file.
                this.Finess = lig.Substring(frDalia.FINESS, frDalia.TAIL_FINESS);
                return true;
            }
        }

        /// <summary>
        /// fonction qui crée le titre dynamique en fct du codes ops si il a été trouvé
        /// </summary>
        /// <returns>string qui contient le titre de la form</returns>
		private string AffichParam()
		{
            // For example, "name version  [123456789] [ex-DGF] [period label] [2008]".
            string res = this.OConf.RenvoiNomLogiciel() + " " + this.OConf.RenvoiVersionLogiciel()
										+ "  [" + this.sFiness + "] ["
										+	this.sStatutLib + "] ["
										+	this.sTrimLib + "] ["
										+	this.sAnnee + "]";
            
            // The default identifier shows only the program name and version.
            if (this.sFiness == "999999999")
                return this.OConf.RenvoiNomLogiciel() + " " + this.OConf.RenvoiVersionLogiciel();
            else
                return res;
        }

        /// <summary>
        /// Renvoi le pathname du fichier complet de sauvegarde des RSS en entrée après
        /// les traitements préalables spécifiques P1, SSR
        /// </summary>
        /// <param name="sFicOriginal">nom du fichier original sans pathname</param>
        /// <returns>retour le pathname du fichier de sorti eapres traitement : rss.rtt</returns>
		private string CreaFicPreTt(string sFicOriginal)
		{
			// The transformer's counters are received but not used.
			int NbLigLues=0, NBigIndNew=0, NbligDFSTnew=0, NbligActnew=0;
			// Fixed output name in the work folder, overwritten on each run.
			string sFicNew = this.OConf.sDirWks + "\\rss.rtt.txt";

            // Built on the original path, while the transformation below reads the header-stripped
            // copy.
            FileTransformer.OutilsTransformation oTransf = new FileTransformer.OutilsTransformation(sFicOriginal);
			// Rules come from RSS.fmt, which frDalia_Load copies into sDirFmt when missing.
			oTransf.bInitialiseTransformations(this.OConf.sDirFmt + "\\RSS.fmt");
			// CreaFicSsEnTete runs first and yields rss.txt, which is transformed into
			// rss.rtt.txt.
			oTransf.bTransformeFichier(this.CreaFicSsEnTete(sFicOriginal), sFicNew, out NbLigLues, out NBigIndNew, out NbligDFSTnew, out NbligActnew);
			
			return sFicNew;
		}

        /// <summary>
        /// renvoi le pathname total du fichier de sortie apres suppression de la premiere
        /// ligne si ce n'est pas une ligne de donnees
        /// </summary>
        /// <param name="sFicEntree">path complet du fichier d'entrée sans trt</param>
        /// <returns>le fihcier epuré de sa ligne d'entete</returns>
        private string CreaFicSsEnTete(string sFicEntree)
        {
            // Source file to be copied.
            FileInfo Ofile = new FileInfo(sFicEntree);
            // Fixed output rss.txt in the work folder, replaced on each call.
            FileInfo OfileNew = new FileInfo(OConf.sDirWks + "\\rss.txt");

            // Append is false, so an earlier rss.txt is overwritten.
            StreamWriter Osw = new StreamWriter(OfileNew.FullName, false, System.Text.Encoding.Default);
            StreamReader Osr = new StreamReader(Ofile.FullName, System.Text.Encoding.Default);

            try
            {
                // The first line is kept only when its trimmed length exceeds 59; for example, a
                // 30-character header is dropped and a 150-character data line is kept.
                string ligne = Osr.ReadLine();

                // on gere les cas des fichiers USI type "B21" qui n'ont pas leur entete sur 9 caracteres
                if ((ligne != null) && (ligne.Trim() != "") && (ligne.Trim().Length > 59))
                {
                    // Kept as a data line.
                    Osw.WriteLine(ligne);
                }

                // The rest of the file is copied unchanged in one read.
                ligne = Osr.ReadToEnd();
                Osw.Write(ligne);
            }
            catch
            {
                // A read error stops the treatment rather than passing on a partial copy. The
                // finally block closes both streams first.
                throw;
            }
            finally
            {
                Osw.Close();
                Osr.Close();
            }
            // Returns the full path of rss.txt.
            return OfileNew.FullName;
        }

        /// <summary>
        /// Controle Format des fichiers individualisés RSS avant passage dans programme DATIM
        /// </summary>
        /// <param name="sNomFicEnt"> le fichier de RSS entrée a controler</param>
        /// <param name="iCptNbErr"> renvoi le nombre d'erreur total en sortie de fonction</param>
        /// <returns>le fichier de sortie de RSS saisie au bon format soit 33 car</returns>
        public string PreTtFichier(string sNomFicEnt, out int iCptNbErr)
        {
            // en provenance de OConf.RefreshLog() le sLogFmtErr la structure doit etre OK
            string sFicRssOut = this.OConf.sDirWks + "\\rss.rtt.fmt.txt";

            // Two readers open the same file: the first runs the check, and the second copies the
            // accepted lines once every rejected key is known.
            StreamReader ficSejOri = new StreamReader(sNomFicEnt, System.Text.Encoding.Default);
            // Read only in the copy pass.
            StreamReader ficSejRelu = new StreamReader(sNomFicEnt, System.Text.Encoding.Default);

            // Receives the accepted lines.
            StreamWriter ficSejRetenus = new StreamWriter(sFicRssOut, false, System.Text.Encoding.Default);
            // Overwritten on each run.
            StreamWriter ficLogErr = new StreamWriter(this.sLogFmtErr, false, System.Text.Encoding.Default);

            string cleRum = String.Empty;
            string RUM = String.Empty, RUMPrec = String.Empty;
            string ligCurr = String.Empty;

            // A new list on each call replaces the keys from any earlier run.
            alNumRssErr = new System.Collections.ArrayList();
            // Counts the lines of the current stay, starting at 1 for its first line.
            int nbLigSej = 1;
            iCptNbErr = 0;
            int iNbRss, iCpt1, iCpt2, iCpt3, iNbGrGHS, iNbDPV, iNbACT;
            // Expected stay-line length is iEnTete_Ok + 8 × DPV count + 8 × act count + 26 × group
            // count, with the three counts read at iDpv, iActe and iLigSej.
            int OlCle_Ok = 26;
            int OlSej_Ok = 8;
            int iEnTete_Ok = 143;
            // The maximum number of lines per stay is 25 for 2006 and 99 for 2007 and 2008.
            int iStDeb_nbRUMValid_2006 = 25;
            int iDpv = 103, iActe = 105, iLigSej = 107;

            //nettoyage des compteurs
            iNbRss = iCpt1 = iCpt2 = iCpt3 = iNbGrGHS = iNbDPV = iNbACT = 0;
            int iStDeb_nbRUMValid = 0;
            int iLongCleRUM = 0;
            string sTypeRss = String.Empty;
            string sIdentSegt = String.Empty;

            // 2008 moves the header length and the count positions by 22; any unlisted year uses
            // the 2006 limits and layout.
            switch (this.sAnnee)
            {
                case "2006": iStDeb_nbRUMValid = iStDeb_nbRUMValid_2006;
                    break;

                case "2007": iStDeb_nbRUMValid = 99;
                    break;

                case "2008": iStDeb_nbRUMValid = 99;
                    OlCle_Ok = 26;
                    OlSej_Ok = 8;
                    iEnTete_Ok = 165;
                    iDpv = 125;
                    iActe = 127;
                    iLigSej = 129;
                    break;

                default: iStDeb_nbRUMValid = iStDeb_nbRUMValid_2006;
                    break;
            }

            try
            {
                // The inner loop reads to the end of the file, so this body runs once for a
                // non-empty file.
                while ((ligCurr = ficSejOri.ReadLine()) != null)
                {
                    // Counts are cleared for each pass.
                    iNbGrGHS = iNbDPV = iNbACT = 0;

                    // The record type is read from columns 9 to 11 of the first line; a shorter
                    // line makes Substring throw, which the catch wraps.
                    sTypeRss = ligCurr.Substring(9, 3);
                    // The "@" sentinel matches the key length, 20 for type "113" and 7 otherwise,
                    // so the first real key counts as a change unless it is all "@".
                    if (sTypeRss == "113")
                    {
                        RUM = "@@@@@@@@@@@@@@@@@@@@";
                        RUMPrec = "@@@@@@@@@@@@@@@@@@@@";
                    }
                    else
                    {
                        RUM = "@@@@@@@";
                        RUMPrec = "@@@@@@@";
                    }

                    // ---controle de la longueur de la ligne D'entete
                    while (ligCurr != null && ligCurr.Trim().Length < 59)
                    {
                        // Leading lines with fewer than 59 non-blank characters are skipped before
                        // checking starts.
                        ligCurr = ficSejOri.ReadLine();
                    }

                    // ---Boucle de controle des segment d'un fichier individualisé RSS 
                    while (ligCurr != null)
                    {
                        // Blank lines are skipped without being counted.
                        if (ligCurr.Trim() != String.Empty)
                        {
                            // Lines of at least 53 characters are checked by type and segment.
                            if (ligCurr.Length >= 53)
                            {
                                // The type is read again on each line, so the key length follows
                                // each line's own type.
                                sTypeRss = ligCurr.Substring(9, 3);
                                // The segment identifier sits at columns 24 to 26.
                                sIdentSegt = ligCurr.Substring(24, 3);

                                if (sTypeRss == "113")
                                {
                                    // Type "113" uses a 20-character key; every other type uses 7.
                                    iLongCleRUM = 20;
                                }
                                else
                                {
                                    iLongCleRUM = 7;
                                }

                                //le RUM a change : il faut tester le nombre minimum de RUM / erreur si inférieur au minimum autorisé
                                if (ligCurr.Substring(27, iLongCleRUM) != RUM)
                                {
                                    // RumPrecedent valide, il y a un changement de RSS !
                                    // 1ere lecture par definition pas de rum precedent
                                    if (RUM != RUMPrec)
                                    {
                                        // RUMPrec keeps the sentinel, so this test is skipped only
                                        // before the first stay. With the 2006 limit of 25, a stay
                                        // of 26 lines is logged and rejected.
                                        if (nbLigSej > iStDeb_nbRUMValid)
                                        {
                                            ficLogErr.WriteLine(String.Concat(new string[] { "[NB RUM INCORRECT]   ;", RUM, ";", nbLigSej.ToString("000"), ";", cleRum }));
                                            alNumRssErr.Add(RUM);
                                            iCpt3++;
                                        }

                                        // The new stay starts at one line.
                                        nbLigSej = 1;
                                    }

                                    // Counts stays, one per key change.
                                    iNbRss++;
                                    // The new key, compared on following lines and written to the
                                    // log.
                                    RUM = ligCurr.Substring(27, iLongCleRUM);
                                    // The 20 characters after the key (fewer on a short line) are
                                    // kept only to identify the entry in the error log.
                                    cleRum = ligCurr.Substring(27 + iLongCleRUM, Math.Min(20, ligCurr.Length - 27 - iLongCleRUM));
                                }
                                else
                                {
                                    // Same key: another line of the same stay.
                                    nbLigSej++;
                                }

                                // on controle la longueur de la ligne du séjour
                                if ((sIdentSegt == "011") && (ligCurr.Length >= 80) && (this.sAnnee == "2006" || this.sAnnee == "2007"))
                                {
                                    // controle du #DPV et ACTE pour determiner longu erreur#
                                    if ((ligCurr.Length >= iLigSej + 2) && VerifIsNumber(ligCurr.Substring(iDpv, 2)) && VerifIsNumber(ligCurr.Substring(iActe, 2)) && VerifIsNumber(ligCurr.Substring(iLigSej, 2)))
                                    {
                                        // calcul selon 1 séjour 8 car + 1 DPV 8 car + 1 acte 13 CAR
                                        iNbDPV = Convert.ToInt32(ligCurr.Substring(iDpv, 2));
                                        // 2006 or 2007 example: two DPV, one act and one group
                                        // expect 143 + 16 + 8 + 26 = 193 characters.
                                        iNbACT = Convert.ToInt32(ligCurr.Substring(iActe, 2));
                                        iNbGrGHS = Convert.ToInt32(ligCurr.Substring(iLigSej, 2));

                                        // Any other length logs the stay and rejects it.
                                        if (ligCurr.Length != (iEnTete_Ok + (OlSej_Ok * iNbDPV) + (OlSej_Ok * iNbACT) + (OlCle_Ok * iNbGrGHS)))
                                        {
                                            // Logged with the key, the line count and the
                                            // identifying text.
                                            ficLogErr.WriteLine(String.Concat(new string[] { "[LONGUEUR INCORRECTE];", RUM, ";", nbLigSej.ToString("000"), ";", cleRum }));
                                            alNumRssErr.Add(RUM);
                                            iCpt2++;
                                        }
                                    }
                                    else
                                    {
                                        // Non-numeric counts, or a line too short to hold them,
                                        // count as a length error.
                                        ficLogErr.WriteLine(String.Concat(new string[] { "[LONGUEUR INCORRECTE];", RUM, ";", nbLigSej.ToString("000"), ";", cleRum }));
                                        alNumRssErr.Add(RUM);
                                        iCpt2++;
                                    }
                                }
                                else if ((sIdentSegt == "013") && (ligCurr.Length >= 80) && (this.sAnnee == "2008"))
                                {
                                    // controle du #DPV et ACTE pour determiner longueur erreur#
                                    if ((ligCurr.Length >= iLigSej + 2) && VerifIsNumber(ligCurr.Substring(iDpv, 2)) && VerifIsNumber(ligCurr.Substring(iActe, 2)) && VerifIsNumber(ligCurr.Substring(iLigSej, 2)))
                                    {
                                        // calcul selon 1 séjour 8 car + 1 DPV 8 car + 1 acte 13 CAR
                                        iNbDPV = Convert.ToInt32(ligCurr.Substring(iDpv, 2));
                                        // 2008 example: two DPV, one act and one group expect 165
                                        // + 16 + 8 + 26 = 215 characters.
                                        iNbACT = Convert.ToInt32(ligCurr.Substring(iActe, 2));
                                        iNbGrGHS = Convert.ToInt32(ligCurr.Substring(iLigSej, 2));

                                        // Same test with the 2008 layout.
                                        if (ligCurr.Length != (iEnTete_Ok + (OlSej_Ok * iNbDPV) + (OlSej_Ok * iNbACT) + (OlCle_Ok * iNbGrGHS)))
                                        {
                                            // Logged and rejected as in the 2006 and 2007 branch.
                                            ficLogErr.WriteLine(String.Concat(new string[] { "[LONGUEUR INCORRECTE];", RUM, ";", nbLigSej.ToString("000"), ";", cleRum }));
                                            alNumRssErr.Add(RUM);
                                            iCpt2++;
                                        }
                                    }
                                    else
                                    {
                                        // Same handling as the unreadable-count case above.
                                        ficLogErr.WriteLine(String.Concat(new string[] { "[LONGUEUR INCORRECTE];", RUM, ";", nbLigSej.ToString("000"), ";", cleRum }));
                                        alNumRssErr.Add(RUM);
                                        iCpt2++;
                                    }
                                }
                                else
                                {
                                    // Anything else counts as a format error: a line under 80
                                    // characters, or a segment not matching the year, such as
                                    // "011" in 2008.
                                    ficLogErr.WriteLine(String.Concat(new string[] { "[FORMAT INCORRECT]   ;", RUM, ";", nbLigSej.ToString("000"), ";", cleRum }));
                                    alNumRssErr.Add(RUM);
                                    iCpt1++;
                                }

                            }
                            else
                            {
                                // Lines of 1 to 52 characters are logged with their full text but
                                // not added to alNumRssErr; the copy pass applies its own length
                                // test to them.
                                ficLogErr.WriteLine("[LONGUEUR INCORRECTE < 33 caractères];" + ligCurr + ";;");
                                iCpt2++;
                            }
                        }
                        // Advances to the next line; the loop ends at end of file.
                        ligCurr = ficSejOri.ReadLine();

                    }

                    // cas du dernier séjour lu du fichier !!
                    if (nbLigSej > iStDeb_nbRUMValid)
                    {
                        // The last stay has no following key change, so its line count is tested
                        // here.
                        ficLogErr.WriteLine(String.Concat(new string[] { "[NB RUM INCORRECT]   ;", RUM, ";", nbLigSej.ToString("000"), ";", cleRum }));
                        alNumRssErr.Add(RUM);
                        iCpt3++;
                    }
                }

                // on deplace tous les datas valides dans le fichier cleaned
                while ((ligCurr = ficSejRelu.ReadLine()) != null)
                {
                    // A line is copied when it is long enough to hold a key and its key was not
                    // rejected; the key length is the one set by the last line checked.
                    if ((ligCurr.Length >= 27 + iLongCleRUM) && !alNumRssErr.Contains(ligCurr.Substring(27, iLongCleRUM)))
                    {
                        ficSejRetenus.WriteLine(ligCurr);
                    }
                }

                // The summary gives the stays read and the error counts by kind.
                this.CreaLogFmt(iCpt1, iCpt2, iCpt3, iNbRss);
                // The caller compares this total with zero to ask whether to stop.
                iCptNbErr = iCpt1 + iCpt2 + iCpt3;
            }
            catch (Exception e)
            {
                // Prefixes the message; the inner exception of the caught error, not the error
                // itself, is passed on.
                throw new Exception("Contrôle de format" + Environment.NewLine + e.Message,e.InnerException);
            }
            finally
            {
                // All four streams are closed even after a failure.
                ficSejOri.Close();
                ficSejRelu.Close();
                ficSejRetenus.Close();
                ficLogErr.Close();
            }

            // The cleaned file replaces sFicRSS in the launch.
            return sFicRssOut;
        }


        /// <summary>
        /// fonction qui verifie la valeur est numerique
        /// </summary>
        /// <param name="sEssai">valeur a controler</param>
        /// <returns>bool si valeur numerique</returns>
		private bool VerifIsNumber(string sEssai)
		{
			try
			{
				// Convert.ToInt32 accepts surrounding spaces and a leading sign, so " 3" and "-1"
				// pass; null converts to 0 and also passes.
				Convert.ToInt32(sEssai);
			}
			catch
			{
				// Any conversion failure means not a number.
				return false;
			}

			return true;
		}
       
        /// <summary>
        /// creation du log des anomalies de format
        /// </summary>
        /// <param name="iCptErr1"> compteur 1</param>
        /// <param name="iCptErr2"> compteur 2</param>
        /// <param name="iCptErr3"> compteur 3</param>
        /// <param name="iCptLues"> nb sej lus</param>
		private void CreaLogFmt(int iCptErr1, int iCptErr2, int iCptErr3, int iCptLues)
		{
			// Overwrites the summary log on each run.
			StreamWriter ficLogFmt = new StreamWriter(this.sLogFmt, false,Encoding.Default);
            
            try
            {
			    	ficLogFmt.WriteLine("------------------------------------------------------------------------");
			    	ficLogFmt.WriteLine("\t\t\tCONTROLE PRELIMINAIRE DES RSS");
			    	ficLogFmt.WriteLine();	
			    	ficLogFmt.WriteLine("  Date du traitement: {0}",DateTime.Now.ToString());
			    	ficLogFmt.WriteLine("------------------------------------------------------------------------");
			    	ficLogFmt.WriteLine();
			    	// The total counts error entries, not distinct stays; one stay can add
			    	// several.
			    	int iCptGlo = iCptErr1 + iCptErr2 + iCptErr3;
			    	ficLogFmt.WriteLine("NB SEJOURS LUS : {0}", iCptLues);
                    ficLogFmt.WriteLine("NB RUM ERRONES : {0}", iCptGlo);
			    	ficLogFmt.WriteLine("  REPARTITION DES ERREURS");
			    	ficLogFmt.WriteLine();	
			    	ficLogFmt.WriteLine("   - [LONGUEUR INCORRECTE] : {0}",iCptErr2);
			    	ficLogFmt.WriteLine("   - [FORMAT INCORRECT]    : {0}",iCptErr1);
			    	ficLogFmt.WriteLine("   - [NB RUM INCORRECT]    : {0}",iCptErr3);
			
				    // The pointer to the detailed report appears only when there are errors.
				    if (iCptGlo > 0)
				    {
					    ficLogFmt.WriteLine();	
					    ficLogFmt.WriteLine("   => Veuillez consulter le rapport de traitement en utilisant " + Environment.NewLine + "       le menu {Visualiser | Contrôles préliminaires des RSS}");
				    }
			    }
			    catch(Exception e)
			    {
				    // Same wrapping as in PreTtFichier.
				    throw new Exception("Contrôle de format: rapport" + Environment.NewLine + e.Message,e.InnerException);
			    }
			    finally
			    {
				    // Closed whether or not writing succeeded.
				    ficLogFmt.Close();
			    }
		}


        /// <summary>
        /// Creation du fichier epure sans caractères parasites avec le composant Any2ansi
        /// </summary>
        /// <param name="sFicEntree">le fichier rss d'entree a charger</param>
        /// <param name="sDirTmp">le path du dossier tmp de stockage des fichiers</param>
        /// <returns>le fichier en sortie propre des informations de crypto qui ne passe pas dans Datim</returns>
        private string CreaFicEpur(string sFicEntree, string sDirTmp)
        {
            long iNbCumByte, iNbByteLu, iNblig;
            iNbCumByte = iNbByteLu = iNblig = 0;
            int iNbCharPerLig, iNbMaxCharLig;
            string sFicSortie = String.Empty;
            string sLogFile = String.Empty;

            QUATEVIA.API.PP.UTILS.Any2ansi OAns = new QUATEVIA.API.PP.UTILS.Any2ansi();

            FileInfo Ofile = new FileInfo(sFicEntree);

            // For example, input "stays.txt" gives tmp\stays.txt.tmp.txt; log.txt in the same
            // folder receives the converter's log.
            sFicSortie = sDirTmp + "\\" + Ofile.Name + ".tmp" + ".txt";
            sLogFile = sDirTmp + "\\" + "log.txt";
            // Both limits are passed to the converter as given.
            iNbCharPerLig = 10;
            iNbMaxCharLig = 6000;

            try
            {
                // The byte and line counters come back by reference and are not used afterwards.
                OAns.any2ansi(sFicEntree, sFicSortie, sLogFile, true, iNbCharPerLig, iNbMaxCharLig, ref iNbByteLu, ref iNbCumByte, ref iNblig);
            }
            catch (Exception e)
            {
                // Wrapped like the other steps, so the launch reports the stage.
                throw new Exception("Traitement ANSI" + Environment.NewLine + e.Message,e.InnerException);
            }
            return sFicSortie;
        }
		#endregion

        #region AIDE
        /// <summary>
        /// Affichage de la fenetre d'aide representatnt à propos
        /// </summary>
		private void mnApropos_Click(object sender, System.EventArgs e)
		{
			// Shown modal, owned by this window.
			Apropos OApr = new Apropos();
			OApr.ShowDialog(this);
		}

       /// <summary>
       /// Appel du manuel utilisateur
       /// </summary>
		private void mniManuel_Click(object sender, System.EventArgs e)
		{
			try 
			{
				// Opens the manual with its associated program; any error is shown as a warning.
				Process.Start(this.OConf.sFicDoc);
			} 
			catch (System.Exception ex) 
			{
				MessageBox.Show(ex.Message, "Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}
        #endregion

        #region REF
        /// <summary>
        /// fonctionne qui renvoi le nom du kit de references pour classement
        /// </summary>
        public string RenvoiParamRef(string sTrim, string sAnnee, string sStat)
        {
            // Builds "ref", then "pub" or "priv", the year, the period symbol, the period and
            // ".zip", and steps back until that file exists in sDirRef.
            int iAnn = Convert.ToInt32(sAnnee);
            int iTrim = Convert.ToInt32(sTrim);
            string sRes = String.Empty;

            do
            {
                sRes = "ref";

                if (sStat == "1")
                {
                    sRes += "pub";
                }

                if (sStat == "2")
                {
                    sRes += "priv";
                }

                sRes += iAnn.ToString();
                // The symbol comes from the period setting of the year being tried.
                sRes = sRes + this.OGstCurr.RecupSymb(this.OGstCurr.RecupPer(iAnn.ToString())) + iTrim.ToString() + ".zip";

                // decomptage des periodes
                if (iTrim-- == 0)
                {
                    // The post-decrement tests the old value: starting at period 2, names with 2,
                    // 1 and 0 are tried before the year goes back.
                    iAnn--;
                    // The new period is the month count divided by the previous year's setting;
                    // for example, 12 months with a setting of "3" resume at period 4.
                    iTrim = configuration.format.OFmtInterface.Mois.Length / Convert.ToInt32(this.OGstCurr.RecupPer(iAnn.ToString()));
                }

            } while (!File.Exists(this.OConf.sDirRef + "\\" + sRes));

            // Returns only the file name; RecupParamKit prefixes sDirRef.
            return sRes;
        }
        #endregion
 
        
        /// <summary>
        /// Affichage du rapport des contrôles préliminaires des RSS
        /// </summary>
        private void mniLogTtPreRssGen_Click(object sender, System.EventArgs e)
        {
            try 
            {
                // The path is rebuilt from the current identifier, year and period, so after those
                // change it may point to a file that does not exist.
                System.Diagnostics.Process.Start(this.sLogFmt);
            } 
            catch 
            {
                 // Any failure to open is reported as a missing report.
                 MessageBox.Show("Le rapport ne peut s'afficher, veuillez effectuer un traitement","Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// LOGS de resultats/erreurs du preDatim
        /// </summary>
        private void mniLogTtPreRssErr_Click(object sender, System.EventArgs e)
        {
            try 
            {
                // Same path logic as the summary log.
                System.Diagnostics.Process.Start(this.sLogFmtErr); 
            } 
            catch 
            {
                MessageBox.Show("Le rapport ne peut s'afficher, veuillez effectuer un traitement","Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// APpel de la fenetre gerant la selection des fichiers utilises pour l'anonymisation
        /// </summary>
        private void mniFicAno_Click(object sender, System.EventArgs e)
        {
            // The dialog is created before the status check so the finally block can always dispose
            // of it.
            frFicParam OFicPar = new frFicParam(this.sStatut);
            try 
            {
                // Status "1" is refused through the catch below, which shows the message as
                // information.
                if (this.sStatut == "1")
                {
                    throw new OException ("Seuls les établissements privés sont concernés par cette fonctionnalité");
                }
                
                OFicPar.OConfCurr = this.OConf;
                // Names are taken only when the dialog returns OK.
                if (OFicPar.ShowDialog(this)==DialogResult.OK)
                {
                    // affichage des noms de fichiers en bas de fenetre
                    if (OFicPar.sFicRSF.Trim() != String.Empty)
                    {
                        // Shown from the dialog's values; a blank RSF name clears the label.
                        this.labFicTrait.Text = "Fichier de RSF:   " + OFicPar.sFicRSF + System.Environment.NewLine;
                    }
                    else
                    {
                        this.labFicTrait.Text = String.Empty;
                    }

                    if (OFicPar.sFicUM.Trim() != String.Empty)
                    {
                        this.labFicTrait.Text += "Fichier d'UM:   " + OFicPar.sFicUM;
                    }
                    else
                    {
                        this.labFicTrait.Text += String.Empty;
                    }

                    //recuperation des noms pour le Ini et les variables membres
                    this.FicRSF_LOGANO = OFicPar.sFicRSF;
                    // Stored for the RSF copy in the launch and for InitLabelFicANO; EcritureIni
                    // does not write them.
                    this.FicUM_LOGANO = OFicPar.sFicUM;
                }
            }
            catch (Exception E)
            {
                 // Refusals and dialog errors are shown as information.
                 MessageBox.Show("Définition des fichiers de paramètres" + System.Environment.NewLine + E.Message,"Information",MessageBoxButtons.OK,MessageBoxIcon.Information);
            }
            finally
            {
                // Runs on every path, the refusal included.
                OFicPar.Dispose();
            }
        }
       

        /// <summary>
        /// Le traitement d'anonymisation sur les fichiers de sortie
        /// </summary>
        private void btLancANO_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Created with the status current on the first click; later clicks reuse it as it
                // is.
                if (this.OLogANO == null)
                {
                    this.OLogANO = new AppeLogicielAno(this.sStatut);
                }

                // Every property is reassigned on each click, so the latest paths and rejected
                // keys are used.
                this.OLogANO.OConfCurr = this.OConf;
                // The sFicRSS accessor throws when the current path is empty or missing, for
                // example before any launch.
                this.OLogANO.sFicRSS = this.sFicRSS;
                // The RSF output produced in the launch's private branch.
                this.OLogANO.sFicRSF = this.OConf.sDirWks + "\\rsf.txt.tmp";
                this.OLogANO.sFicUM = this.FicUM_LOGANO;
                // Null if no format check has run yet.
                this.OLogANO.OarlSejASupp = this.alNumRssErr;
                this.OLogANO.LancementLogicielANO();
            }
            catch (Exception E)
            {
                 MessageBox.Show("LANCEMENT AGRAF" + System.Environment.NewLine + E.Message,"Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning);
                 // After a failure the launcher is disposed and cleared, so the next click creates
                 // a new one.
                 if (this.OLogANO != null)
                 {
                     this.OLogANO.Dispose();
                 }
                    this.OLogANO = null;
            }
        }

        /// <summary>
        /// Evenement intrant à la fermetrue du logiciel
        /// </summary>
        private void frDalia_Closed(object sender, System.EventArgs e)
        {
            // Also runs when the window is closed without the Quitter button.
            this.OConf.RefreshRef();
        }
    }
}
