using System.IO;
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Configuration;
// appel a des méthodes pour manipuler le fichier INI
using Ini;
using System.CodeDom.Compiler;
using System.Collections;
using System.Text;

namespace dalia
{
	/// <summary>
	/// Summary description for AppeLogicielAno.
	/// </summary>
	public class AppeLogicielAno
	{
		//1. DEFINITION DES PROPRIETES
		//1.1. DEFINITION DES PROPRIETES LOCALES
		// fichier source RSS
		private string FicRSS = null;
		// fichier source UM
		private string FicUM = null;
		// fichier source RSF
		private string FicRSF = null;
		// fichier temporaire RSF
		private string FicRSFTmp = null;
		// nom du répertoire de traitement des fichiers sur le C:
		private string FlagUtil = null;
		// nom du répertoire de traitement sous les données locales de l'utilisateur
		private string DossUtil = null;
		// nom du logiciel d'anonymisation utilisé
		private string NomLogANO = null;
		// creer une collection pour eliminer le resultat du processus
		private TempFileCollection tmpCol = null;
		// gére les RSF a supp du traitement pretraitement RSF
		private System.Collections.ArrayList arlSejSupp = null;

		private commun.OConfig OCnfCurr = null;

		//1.2. DEFINITION DES PROPRIETES PUBLIQUES
		/// <summary>
		/// Propriété publique OConfCurr
		/// </summary>
		public commun.OConfig OConfCurr 
		{
			get {return OCnfCurr;}
			set {OCnfCurr = value;}
		}
		/// <summary>
		/// Propriété publique FicRSS
		/// </summary>
		public string sFicRSS 
		{
			get {return FicRSS;}
			set {FicRSS = value;}
		}
		/// <summary>
		/// Propriété publique FicRSF
		/// </summary>
		public string sFicRSF 
		{
			get {return FicRSF;}
			// Null is ignored, so a field keeps its previous value rather than becoming null.
			set {if (value != null) {FicRSF = value;}}
		}
		/// <summary>
		/// Propriété publique FicUM
		/// </summary>
		public string sFicUM
		{
			get {return FicUM;}
			set {if (value != null) {FicUM = value;}}
		}
		/// <summary>
		/// Propriété publique log pretraitement rsf  
		/// </summary>
		private string sLogRsfPreTT
		{
			get {return OConfCurr.sDirLog + @"\rsf_prett.txt";} 
		}
		/// <summary>
		/// Propriete publique pour sejour supp
		/// </summary>
		public System.Collections.ArrayList OarlSejASupp
		{
			get {return arlSejSupp;} 
			set {arlSejSupp = value;}
		}

		/// <summary>
		/// Propriete publique pour le logiciel RSS
		/// </summary>
		public string sFicRSS_Ano
		{
			get {return (DossUtil + @"\rss_dalia.txt");}
		}
		/// <summary>
		/// Propriete publique pour le logiciel RSF
		/// </summary>
		public string sFicRSF_Ano
		{
			get {return (DossUtil + @"\rsf_dalia.txt");}
		}
		/// <summary>
		/// Propriete publique pour le logiciel UM
		/// </summary>
		public string sFicUM_Ano
		{
			get {return (DossUtil + @"\um_dalia.txt");}
		}

		// 2. DEFINITION DES METHODES

		// 2.1. DEFINITION DU CONSTRUCTEUR
		/// <summary>
		/// Chemin d'accès à genrsa 
		/// </summary>
		public AppeLogicielAno(string sStatut) 
		{
			//définition du répertoire de traitement sur le C:
			NomLogANO = InitLogANO(sStatut);
			//instancier le tempfilecollection
			tmpCol = new TempFileCollection();
			FicRSS = string.Empty;
			FicUM = string.Empty;
			FicRSF = string.Empty;
			// Only status 2 is accepted; anything else throws before any folder is created.
			switch(sStatut)
			{
				case "2":
					// The folder name is also the argument passed to the launched program, so both
					// must stay in step.
					FlagUtil = ConfigurationSettings.AppSettings["nom_appli"] + "_" + NomLogANO;
					break;
				default:
					throw new commun.OException("Ce traitement n'est accessible qu'aux établissements privés");
			}
			//définition du répertoire de traitement sous les données locales de l'utilisateur pour avoir des droits d'écriture 
			DossUtil = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + FlagUtil;
			// Uses the local application data folder so the user can write there.
			if (!Directory.Exists(DossUtil)) 
			{
				Directory.CreateDirectory(DossUtil);
			}
			//rajouter les fichiers pour qu'ils soient supprimés en fin de traitement
			tmpCol.AddFile(sFicRSF_Ano, false);
			tmpCol.AddFile(sFicRSS_Ano, false);
			tmpCol.AddFile(sFicUM_Ano, false);
			//pour le fichier rsf, il y a un fichier temporaire à supprimer
			FicRSFTmp = tmpCol.BasePath + "rsf.txt";
			tmpCol.AddFile(FicRSFTmp, false);
		}
		/// <summary>
		/// methode permettant de retourner le nom du logiciel en fonction du 
		/// type d'établissement <br></br>
        ///2  --> LOGICIEL AGRAF   </br>     
        ///1  --> LOGICIEL GENRSA  </br>
		/// </summary>
		/// <param name="sStatut"></param>
		/// <returns></returns>
		private string InitLogANO(string sStatut) 
		{
			switch(sStatut)
			{
				case "2":
					return "AGRAF";
				case "1":
					return "GENRSA";
				default:
					return string.Empty;
			}
		}
		/// <summary>
		/// Methode qui permet : 
		///     1- de recopier le(s) fichier(s) choisi(s) dans un guichet unique défini sous le C://
		///     2- de lancer le logiciel de traitement Genrsa en étant placé sur le répertoire 
		///        de [1]
		/// </summary>
		public void LancementLogicielANO() 
		{
			// copier les fichiers 
			try
			{
				PreparFic() ;
				// Files must be fully copied before the program starts, since it reads them from
				// this folder.
				LanceANO(FlagUtil);
			}
			catch (Exception ex)
			{
				throw new commun.OException("PRETRAITEMENT POUR AGRAF" + Environment.NewLine + ex.Message, ex.InnerException);
			}
		}
		/// <summary>
		/// Méthode permettant de préparer les fichiers pour l'anonymisation
		/// en pré-traitant le rsf
		/// </summary>
		public void PreparFic() 
		{
			try
			{
				//supprimer les fichiers bruts
				if (File.Exists(sFicRSS_Ano)) 
				{
					File.Delete(sFicRSS_Ano);   
				}
				if(File.Exists(sFicRSF_Ano)) 
				{
					File.Delete(sFicRSF_Ano);
				}
				if(File.Exists(sFicUM_Ano)) 
				{
					File.Delete(sFicUM_Ano);
				}
				// copier RSS s'il existe
				if (sFicRSS.Trim() != string.Empty && File.Exists(sFicRSS)) 
				{
					System.IO.File.Copy(sFicRSS, sFicRSS_Ano, true);   
				}
				//copier UM s'il existe
				if (sFicUM.Trim() != string.Empty && File.Exists(sFicUM)) 
				{
					System.IO.File.Copy(sFicUM, sFicUM_Ano, true);
				}
				//pretraiter RSF si nécessaire
				// copier RSF s'il existe
				if (sFicRSF.Trim() != string.Empty && File.Exists(sFicRSF)) 
				{
					// regarder si le fichier à ano est préalablement différent si un nb de sejour à supp
					if (arlSejSupp.Count != 0) 
					{
						File.Copy(PreTTRSF(sFicRSF), sFicRSF_Ano, true);   
					}
					else 
					{
						File.Copy(sFicRSF, sFicRSF_Ano, true);   
						// dans ce cas supprimer le log du prettratement
						File.Delete(sLogRsfPreTT);
					}
				}
			}
			catch (Exception ex)
			{
				throw new commun.OException("COPIE" + Environment.NewLine + ex.Message, ex.InnerException);
			}
		}
		/// <summary>
		/// Méthode permettant de pretraiter le rsf en supprimant les lignes non retenues à l'etape precedente
		/// </summary>
		/// <param name="sFicRSF"></param>
		private string PreTTRSF(string sFicRSF)
		{
			// gere le fichier source
			StreamReader oSrs = new StreamReader(sFicRSF, Encoding.Default);
			StreamWriter oSws = null, oLws;
			try
			{
				// gere le fichier cible
				oSws = new StreamWriter(FicRSFTmp, false, Encoding.Default);
				// gestion du fichier log
				oLws = new StreamWriter(sLogRsfPreTT, false, Encoding.Default);
			}
			catch
			{
				// The files already opened are closed before the error goes on.
				if (oSws != null) oSws.Close();
				oSrs.Close();
				throw;
			}
			string sLigne = string.Empty;
			// prevoir une variable pour compter les lignes entete
			// le probleme vient du fait que l'on lit un fichier en mode texte
			int iCpt = 0;

			try 
			{
				// entete log 
				oLws.WriteLine("----------------------------------------------"); 
				oLws.WriteLine(" LIGNE RSF NON RETENUES POUR L'ANONYMISATION");    
				oLws.WriteLine("----------------------------------------------"); 
				oLws.WriteLine();
				while ((sLigne = oSrs.ReadLine()) != null) 
				{
					// incrementer le compteur des lignes à ne pas prendre en compte
					iCpt ++;
					// le premier bloc a une longueur 59
					if (sLigne.Length == 59 && iCpt == 1)  
					{
						//prendre en compte le bloc entete et passer à une ligne de sejour
						oSws.WriteLine (sLigne);  
						sLigne = oSrs.ReadLine();
						if (sLigne == null)
						{
							break;
						}
					}
					if ((sLigne).Trim() != string.Empty) 
					{
						if ((sLigne).Length >= 30)
						{
							// The stay key is the 20 characters starting at offset 10; a line is
							// dropped when that exact string is in the list.
							switch (arlSejSupp.Contains(sLigne.Substring(10,20))) 
							{
								case true: 
									oLws.WriteLine("[SEJOUR NON PRIS EN COMPTE]   ;" + sLigne);
									break;
								default: 
									oSws.WriteLine(sLigne);
									break;
							}
						}
						else 
						{
							// Lines shorter than 30 cannot hold the key and are logged, not
							// written out; blank lines are silently skipped.
							oLws.WriteLine("[LIGNE NON CONFORME]   ;" + sLigne);
						}
					}
				}
			}
			catch
			{
				throw new commun.OException("TRAITEMENT DE RSF");
			}
			finally 
			{
				oLws.Close();
				oSws.Close();
				oSrs.Close();
				sLigne = null;
			}
			// The log opens in the default viewer once all writers are closed.
			Process.Start(sLogRsfPreTT);
			return FicRSFTmp;
		}
		/// <summary>
		/// Methode pour lancer le logiciel d'anonymisation de l'QUATEVIA <br></br>
		/// 2: cas d'un public -> logiciel AGRAF <br></br>
		/// 1: cas d'un prive  -> logiciel GenRSA<br></br>
		/// </summary>
		/// <param name="sFlagUtil"></param>
		/// <returns></returns>
		private void LanceANO(string sFlagUtil) 
		{
			// créer une instance de la classe OIni pour lire le fichier ini
			Ini.IniFile OIni = new IniFile(OConfCurr.sFicIni);
			// générer une boite de dialogue pour renvoyer le répertoire sélectionné
			FolderBrowserDialog OFolderBrowserDialog = new FolderBrowserDialog();
			// déclaration de variables locales
			string sRepInstall = string.Empty;
			try 
			{

				// initialisation de la variable locale
				if ((sRepInstall = OIni.IniReadValue(NomLogANO, "INSTALL")) == string.Empty) 
				{
					sRepInstall = @"C:\Program Files\POP-T2A\" + NomLogANO;
				}
				// tester l'existence de l'injecteur RSS	 
				FileInfo oFic = new FileInfo(sRepInstall + @"\" + NomLogANO + @".exe");

				// test que l'injecteur RSS existe 
				if (!oFic.Exists) 
				{
					// fenetre de dialogue
					MessageBox.Show("L'application " + NomLogANO + " ne se trouve pas dans le répertoire par défaut", "Avertissement", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					OFolderBrowserDialog.Description = "Emplacement de l'application " + NomLogANO;
					OFolderBrowserDialog.ShowNewFolderButton = false;
					// Cancelling aborts the launch; a chosen folder is checked again for the
					// executable.
					if (OFolderBrowserDialog.ShowDialog() == DialogResult.Cancel) 
					{
						throw new commun.OException("Lancement annulé");
					}
					else 
					{
						// masjr de la variable locale avec le chemin d'accès valide
						sRepInstall = OFolderBrowserDialog.SelectedPath;
						// retest l'existence de genrsa
						oFic = new FileInfo(sRepInstall + @"\" + NomLogANO + @".exe");
						// tester a nouveau
						if (!oFic.Exists) 
						{
							throw new commun.OException("L'application " + NomLogANO + " ne se trouve pas dans le répertoire indiqué.");
						}
					}
				}
				// ecrire le chemin d'accès de l'injecteur dans le fichier ini
				OIni.IniWriteValue(NomLogANO, "INSTALL", sRepInstall);
				// transmission du paramégre contenant l'emplacement des fichiers à anonymiser 
				Process.Start(sRepInstall + @"\" + NomLogANO + @".exe",sFlagUtil);
			}
			catch (Exception ex)
			{
				throw new commun.OException("LANCEMENT" + Environment.NewLine + ex.Message, ex.InnerException);
			}
			finally 
			{
				OFolderBrowserDialog.Dispose();
				OIni = null;
				sRepInstall = null;
			}
		}
		// destruction de l'objet
		/// <summary>
		/// Methode pour vider les proprietes <br></br>
		/// et supprimer les fichiers temporaires
		/// </summary>
		public void Dispose() 
		{
			FicRSF = null;
			FicUM = null;
			FicRSS = null;
			FlagUtil = null;
			DossUtil = null;
			// Each listed file is deleted before Delete clears the collection; File.Delete does
			// not fail for absent files.
			foreach (string s in tmpCol) 
			{
				System.IO.File.Delete(s);
			}
			tmpCol.Delete();
		}
	}
}
