using System;
using System.Drawing;
using System.Windows.Forms;
using System.Configuration;
// appel a des méthodes pour manipuler le fichier INI
using Ini;

namespace configuration
{
	/// <summary>
	/// Summary description for OGestionInterface.
	/// </summary>
	public class OGestionInterface 
	{
		// instance de classe pour gérer la configuration générale de l'application
		private commun.OConfig ConfCurr = null;
		// instance de classe pour manipuler le fichier INI
		private Ini.IniFile OIni = null;
		public OGestionInterface()
		{
		}
		//création de la propriété ConfCurr
		/// <summary>
		/// Propriété liant ConfCurr
		/// </summary>
		public commun.OConfig OConfCurr 
		{
			get {return ConfCurr;}
			set {ConfCurr = value;}
		}
		/// <summary>
		/// Méthode permettant de créer la combobox des périodes en fonction 
		/// des configurations sélectionnées
		/// </summary>
		/// <param name="OPeriode"></param>
		/// <param name="OAnnee"></param>
		/// <param name="sAnnee"></param>
		public void CreaPeriode(ComboBox OPeriode, ComboBox OAnnee, string sAnnee)
		{
			// déclaration de variables locales
			string sPeriode = string.Empty;
			string sSymbole = string.Empty;
			int iNbTri = 0;

			try
			{
				//calculer le type de période associé au couple année/nb périodes
				sPeriode = RecupPer(sAnnee);
				// Any setting other than 6, 3 or 1 (including a missing key) falls back to monthly
				// periods.
				if (sPeriode != "6" && sPeriode != "3" && sPeriode != "1") 
				{
					sPeriode = "1";
				}
				//calculer le libellé de période associé au type de période
				sSymbole = RecupSymb(sPeriode);
				//recupérer le format associé au type de période
				iNbTri = Convert.ToInt32(sPeriode);

				//injecter les valeurs de périodes dans la combo
				for (int i = 0 ; i < configuration.format.OFmtInterface.Mois.Length; i += iNbTri) 
				{
					OPeriode.Items.Add("du 1er " 
						+ configuration.format.OFmtInterface.Mois[0] 
						+ " au " 
						+ DateTime.DaysInMonth(Convert.ToInt32(RenvoiAnnee(OAnnee)),i+iNbTri) 
						+ " " 
						+ configuration.format.OFmtInterface.Mois[i+iNbTri-1] 
						+ " (" 
						+ sSymbole 
						+ Convert.ToString((i + iNbTri) / iNbTri) 
						+ ")");
				}
			}
			catch (Exception ex)
			{
				throw new commun.OException("Initialisation des périodes de traitement interrompue" + Environment.NewLine + ex.Message, ex);
			}
		}
		/// <summary>
		/// Méthode permettant de créer la combobox des années en fonction 
		/// des configurations sélectionnées
		/// </summary>
		/// <param name="OAnnee"></param>
		public void CreaAnnee(ComboBox OAnnee)
		{
			//déclaration variables locales
			int iAnneeRef;
			try
			{
				//création des années de référence
				iAnneeRef = Convert.ToInt32(RecupAnRef());
				// Offers every year from annee_ref up to next year inclusive, e.g. 2006 to current
				// year + 1.
				for(int i = iAnneeRef; i <= DateTime.Now.Year + 1; i++) 
				{
					OAnnee.Items.Add(i.ToString());
				}
			}
			catch (Exception ex)
			{
				throw new commun.OException("Initialisation de l'année de traitement interrompue" + Environment.NewLine + ex.Message, ex.InnerException);
			}
		}

		/// <summary>
		/// recupération du format
		/// </summary>
		/// <param name="sAnnee"></param>
		/// <returns></returns>
		public string RecupPer(string sAnnee) 
		{
			return RecupVariableSetting("periode" + sAnnee);
		}
		/// <summary>
		/// recupération de l'année référence (ex: 2006)
		/// </summary>
		/// <returns></returns>
		private string RecupAnRef() 
		{
			return RecupVariableSetting("annee_ref");
		}
		/// <summary>
		/// recupération du symbole associé à la période
		/// </summary>
		/// <param name="sPeriode"></param>
		/// <returns></returns>
		public string RecupSymb(string sPeriode) 
		{
			string sSymbole = string.Empty;
			switch(sPeriode)
			{
				case "3":
					sSymbole = "T";
					break;
				case "6":
					sSymbole = "S";
					break;
				default:
					sSymbole = "M";
					break;
			}
			return sSymbole;
		}

		/// <summary>
		/// renvoi de l'annee depuis la combobox associée
		/// </summary>
		/// <param name="OAnnee"></param>
		/// <returns></returns>
		public string RenvoiAnnee(ComboBox OAnnee) 
		{
			return RenvoiLib(OAnnee);
		}
		/// <summary>
		/// renvoi de la periode traitée
		/// </summary>
		/// <param name="OPeriode"></param>
		/// <param name="OAnnee"></param>
		/// <returns></returns>
		public string RenvoiPer(ComboBox OPeriode, ComboBox OAnnee) 
		{
			string sTxt = OPeriode.Text;
			int iValeurPer = 0;
			// The period length falls back to one month as in CreaPeriode, so the value matches
			// the entries shown.
			string sPeriode = RecupPer(RenvoiAnnee(OAnnee));
			if (sPeriode != "6" && sPeriode != "3" && sPeriode != "1") 
			{
				sPeriode = "1";
			}
			// The period value is the position times the period length, e.g. the second entry with
			// 3-month periods gives 6.
			if (sTxt.Trim() != string.Empty && OPeriode.Items.Contains(sTxt))
			{
				iValeurPer = (OPeriode.Items.IndexOf(sTxt) + 1) * Convert.ToInt32(sPeriode);
			}
			else 
			{
				iValeurPer = (OPeriode.SelectedIndex + 1) * Convert.ToInt32(sPeriode);
			}
			// Yields 1 when nothing is selected and the text matches no item (index -1 gives a
			// negative product).
			if (iValeurPer < 0) { iValeurPer = 1;}
			// Selecting the last entry (the full year) returns 0 instead of 12.
			if (OPeriode.SelectedIndex == OPeriode.Items.Count - 1) 
			{
				iValeurPer = 0;
			}
			return iValeurPer.ToString();
		}
		/// <summary>
		/// Methode qui retourne le libelle de la periode à traiter
		/// </summary>
		/// <param name="OPeriode"></param>
		/// <returns></returns>
		public string RenvoiPerLib(ComboBox OPeriode)
		{
			return RenvoiLib(OPeriode);
		}
		/// <summary>
		/// renvoi du paramètre du fichier IN
		/// </summary>
		/// <param name="sParametre"></param>
		/// <returns></returns>
		public string RenvoiVariableIni(string sParametre) 
		{
			// The INI wrapper is created lazily on first use and reused until Dispose.
			if (OIni == null) 
			{
				OIni = new IniFile(OConfCurr.sFicIni);
			}
			return OIni.IniReadValue("Particulier",sParametre);
		}
		/// <summary>
		/// écriture du paramètre dans le fichier INI
		/// </summary>
		/// <param name="sParametre"></param>
		/// <param name="sValeur"></param>
		public void EcritVariableIni(string sParametre, string sValeur)
		{
			if (OIni == null) 
			{
				OIni = new IniFile(OConfCurr.sFicIni);
			}
			OIni.IniWriteValue("Particulier",sParametre, sValeur);

		}
		/// <summary>
		/// recupération du libellé ou de l'index suivant ce qui est sélectionné
		/// </summary>
		/// <param name="OCombo"></param>
		/// <returns></returns>
		private string RenvoiLib(ComboBox OCombo)
		{
			string sTxt = OCombo.Text;
			int iIndex = OCombo.SelectedIndex;
			// Typed text that matches an item wins; otherwise the selection, or the first item
			// when none is selected. An empty list throws.
			if (sTxt.Trim() != string.Empty && OCombo.Items.Contains(sTxt))
			{
				sTxt = OCombo.Items[OCombo.Items.IndexOf(sTxt)].ToString(); 
			}
			else if (iIndex < 0)
			{
				sTxt = OCombo.Items[0].ToString();
			}
			else
			{
				sTxt = OCombo.Items[OCombo.SelectedIndex].ToString();
			}
			return sTxt;
		}
		/// <summary>
		/// recupération de la couleur d'arrière-plan choisie par l'utilisateur
		/// </summary>
		/// <returns></returns>
		public Color RecupBackGrdCfg()
		{
			Color couleur = Color.FromKnownColor(KnownColor.Control);
			try
			{
				string sCouleur = RecupVariableSetting("background");
				string[] sValCouleur = sCouleur.Split(',');
				couleur = Color.FromArgb(Convert.ToByte(sValCouleur[0]), Convert.ToByte(sValCouleur[1]), Convert.ToByte(sValCouleur[2]));
			}
			catch
			{
			}
			return couleur;
		}
		/// <summary>
		/// methode permettant de renvoyer la valeur d'une cle à partir de son nom
		/// </summary>
		/// <param name="sBalise"></param>
		/// <returns></returns>
		public string RecupVariableSetting(string sBalise)
		{
			return ConfigurationSettings.AppSettings[sBalise];
		}

		/// <summary>
		/// Vider la propriété OIni
		/// </summary>
		public void Dispose() 
		{
			OIni = null;
		}
	}
}
