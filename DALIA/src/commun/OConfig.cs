using System;
using System.IO;
using System.Windows.Forms;

namespace commun
{
	/// <summary>
	/// Summary description for OConfig.
	/// </summary>
	public class OConfig
	{
		private string DirApp = null;
		private	string DirFmt = null;
		private string DirResFmtP1 = null;
		private string DirRes = null;
		private string DirResP1 = null;
		private string DirSys = null;
		private string DirBd ;
		private string DirWks ;
		private string DirRef ;
		private string DirDoc ;
		private string FicDoc ;
		private string DirLog ;
		private string DirTabDGF ;
		private string DirTabOQN ;
		private string DirTab ;
		private string FicIni ;
		private string FicBd ;
		private string PathApp = null;

		public OConfig()
		{
			// The executable's folder holds the read-only install parts (sys, doc, ini); per-user
			// writable data lives under the roaming application data folder.
			PathApp = new FileInfo(Application.ExecutablePath).DirectoryName;
			// Every path below derives from this root or from PathApp, so changing it moves all
			// results, logs and working files together.
			DirApp = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\QUATEVIA\\Dalia113";
			DirSys = PathApp + "\\sys";
			// DirFmt sits under the per-user root, whereas sDirFmt first checks the installed
			// sys\fmt folder before creating this one.
			DirFmt = DirApp + "\\sys\\fmt";
			DirResFmtP1 = DirFmt + "\\resfmt1";
			DirBd = DirSys + "\\bd";
			DirRes = DirApp + "\\res";
			DirResP1 = DirRes + "\\res1";
			DirDoc = PathApp + "\\doc";
			DirWks = DirApp + "\\wks";
			DirRef = DirSys + "\\refs";
			DirLog = DirApp + "\\log";
			DirTabDGF = DirSys + "\\tables\\DGF";
			DirTabOQN = DirSys + "\\tables\\OQN";
			DirTab = DirSys + "\\tables";
			// The doc, ini and database names are built from the nom_appli setting; if it is
			// absent, ToLower throws here and the constructor fails.
			string NomLogiciel = RenvoiNomLogiciel();
			FicDoc = DirDoc + "\\" + NomLogiciel.ToLower() + ".pdf";
			FicIni = PathApp + "\\" + NomLogiciel.ToLower() + ".ini";
			FicBd = DirBd + "\\" + NomLogiciel.ToLower() + ".mdb";
		}
		
		//Propriétés en lecture seule

		/// <summary>
		/// Propriete liant DirApp
		/// </summary>
		public string sDirApp
		{
			// Accessing this property creates the folder on demand; callers can rely on it
			// existing afterwards.
			get
			{
				if (!System.IO.Directory.Exists(DirApp)) 
				{
					System.IO.Directory.CreateDirectory(DirApp);
				}
				return DirApp;
			}	
		}
		/// <summary>
		/// Propriete liant PathApp
		/// </summary>
		public string sPathApp
		{
			get
			{
				if (!System.IO.Directory.Exists(PathApp)) 
				{
					System.IO.Directory.CreateDirectory(PathApp);
				}
				return PathApp;
			}	
		}
		/// <summary>
		/// Propriete liant DirWks
		/// </summary>
		public string sDirWks
		{
			// Also ensures the tmp subfolder exists, since RefreshRef and InitDossier both use it.
			get
			{
				if (!System.IO.Directory.Exists(DirWks)) 
				{
					System.IO.Directory.CreateDirectory(DirWks);
				}
				if (!System.IO.Directory.Exists(DirWks + "\\tmp")) 
				{
					System.IO.Directory.CreateDirectory(DirWks + "\\tmp");
				}
				return DirWks;
			}
			
		}
		/// <summary>
		/// Propriete liant sFicDoc
		/// </summary>
		public string sFicDoc
		{
			get
			{
				// The manual is shipped with the install, so absence is reported as an error
				// rather than created.
				if (!System.IO.File.Exists(FicDoc)) 
				{
					throw new Exception("Manuel de documentation absent");
				}

				return FicDoc;
			}	
		}
		/// <summary>
		/// Propriete liant DirSys
		/// </summary>
		public string sDirSys
		{
			// Install-side folders (sys, bd, refs, tables) are never created; a missing one throws
			// so the caller learns the installation is incomplete.
			get
			{
				if (!System.IO.Directory.Exists(DirSys)) 
				{
					throw new Exception("Dossier système absent");
				}
				return DirSys;
			}	
		}
		/// <summary>
		/// Propriete liant DirFmt
		/// </summary>
		public string sDirFmt
		{
			get
			{
				// Requires the installed format folder to exist, then creates the per-user format
				// folder if needed.
				if (!System.IO.Directory.Exists(DirSys + "\\fmt")) 
				{
					throw new Exception("Dossier de format absent");
				}
				if (!System.IO.Directory.Exists(DirFmt)) 
				{
					System.IO.Directory.CreateDirectory(DirFmt);
				}
				return DirFmt;
			}
		}
		/// <summary>
		/// Propriete liant DirResFmtP1
		/// </summary>
		public string sDirResFmtP1
		{
			get
			{
				if (!System.IO.Directory.Exists(DirResFmtP1)) 
				{
					System.IO.Directory.CreateDirectory(DirResFmtP1);
				}
				return DirResFmtP1;
			}
		}
		/// <summary>
		/// Propriete liant DirResP1
		/// </summary>
		public string sDirResP1
		{
			get
			{
				// DirRes is created first because DirResP1 is nested inside it.
				if (!System.IO.Directory.Exists(DirRes)) 
				{
					System.IO.Directory.CreateDirectory(DirRes);
				}
				if (!System.IO.Directory.Exists(DirResP1)) 
				{
					System.IO.Directory.CreateDirectory(DirResP1);
				}
				return DirResP1;
			}
		}
		/// <summary>
		/// Propriete liant DirLog
		/// </summary>
		public string sDirLog
		{
			get
			{
				if (!System.IO.Directory.Exists(DirLog)) 
				{
					System.IO.Directory.CreateDirectory(DirLog);
				}
				return DirLog;
			}
		}
		/// <summary>
		/// Propriete liant DirBd
		/// </summary>
		public string sDirBd
		{
			get
			{
				if (!System.IO.Directory.Exists(DirBd)) 
				{
					throw new Exception("Dossier de base de données absent");
				}
				return DirBd;
			}
		}
		/// <summary>
		/// Propriete liant DirRef
		/// </summary>
		public string sDirRef
		{
			get
			{
				if (!System.IO.Directory.Exists(DirRef)) 
				{
					throw new Exception("Dossier de références absent");
				}
				return DirRef;
			}
		}
		/// <summary>
		/// Propriete liant DirTabDGF
		/// </summary>
		public string sDirTabDGF
		{
			get
			{
				if (!System.IO.Directory.Exists(DirTabDGF)) 
				{
					throw new Exception("Dossier d'anonymisation des données ex-DGF absent");
				}
				return DirTabDGF;
			}
		}
		/// <summary>
		/// Propriete liant DirTabOQN
		/// </summary>
		public string sDirTabOQN
		{
			get
			{
				if (!System.IO.Directory.Exists(DirTabOQN)) 
				{
					throw new Exception("Dossier d'anonymisation des données ex-OQN absent");
				}
				return DirTabOQN;
			}
		}
		/// <summary>
		/// Propriete liant DirTab
		/// </summary>
		public string sDirTab
		{
			get
			{
				if (!System.IO.Directory.Exists(DirTab)) 
				{
					throw new Exception("Dossier d'anonymisation absent");
				}
				return DirTab;
			}
		}
		/// <summary>
		/// Propriete liant FicIni
		/// </summary>
		public string sFicIni
		{
			// Returned without an existence check; the INI reader or writer receives whatever path
			// this yields.
			get
			{
				return FicIni;
			}
		}
		/// <summary>
		/// Propriete liant sFicBd
		/// </summary>
		public string sFicBd 
		{
			get 
			{
				return FicBd;
			}
		}
		/// <summary>
		/// Methode permettant d'etablir le reperoire racine de traitement et les autres
		/// repertoires en procedant egalement si besoin a leur contruction s'ils n'existent pas
		/// Pour finir on effectue une verification qeu tous les fichiers sont presents
		/// le cas echeant une exception est levee
		/// </summary>
		public void InitDossier()
		{
			// Only the writable per-user folders are created here; install folders are left to the
			// throwing properties.
			if (!System.IO.Directory.Exists(DirRes)) 
			{
				System.IO.Directory.CreateDirectory(DirRes);
			}
			if (!System.IO.Directory.Exists(DirFmt)) 
			{
				System.IO.Directory.CreateDirectory(DirFmt);
			}
			if (!System.IO.Directory.Exists(DirWks)) 
			{
				System.IO.Directory.CreateDirectory(DirWks);
			}
			if (!System.IO.Directory.Exists(sDirWks  + "\\tmp")) 
			{
				System.IO.Directory.CreateDirectory(sDirWks  + "\\tmp");
			}
			if (!System.IO.Directory.Exists(DirLog)) 
			{
				System.IO.Directory.CreateDirectory(DirLog);
			}
		}
		/// <summary>
		/// Cette methode permet de vider le repertoire de resultats de l'anonymisation
		/// </summary>
		public void RefreshRes()
		{
			SupprDir(sDirResP1, "*.*");
			SupprDir(sDirResFmtP1, "*.*");
		}
		/// <summary>
		/// Cette methode permet de vider le repertoire des logs
		/// </summary>
		public void RefreshLog()
		{
			SupprDir(sDirLog, "*.*");
		}
		/// <summary>
		/// Cette methode permet de vider le repertoire des references
		/// </summary>
		public void RefreshRef()
		{
			// Empties both the working folder and its tmp subfolder, keeping config_ref.xml.
			SupprDir(sDirWks, "*.*");
			SupprDir(sDirWks + "\\tmp", "*.*");
		}
		/// <summary>
		/// Methode permettant de supprimer dans un repertoire donne, 
		/// tous les fichiers suivant un pattern donne
		/// </summary>
		/// <param name="sDir"></param>
		/// <param name="sPattern"></param>
		private void SupprDir(string sDir, string sPattern)
		{
			DirectoryInfo di = new DirectoryInfo(sDir);
			// Only files are listed; subfolders and their contents are left untouched.
			FileInfo[] listeFic = di.GetFiles(sPattern);
			try
			{
				for (int i = 0; i < listeFic.Length; i++) 
				{
					// config_ref.xml is preserved in every folder cleared by this method.
					if (listeFic[i].Name != "config_ref.xml") 
					{
						listeFic[i].Delete();
					}
				}
			}
			catch
			{
				System.Windows.Forms.MessageBox.Show("Erreur dans la suppression des fichiers du dossier " + di.Name, "Avertissement", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
		/// <summary>
		/// Cette methode permet de renvoyer le nom du logiciel de l'anonymisation
		/// </summary>
		/// <returns></returns>
		public string RenvoiNomLogiciel()
		{
			return System.Configuration.ConfigurationSettings.AppSettings["nom_appli"];
		}
		/// <summary>
		/// Cette methode permet de renvoyer le numero de version du logiciel de l'anonymisation
		/// </summary>
		/// <returns></returns>
		public string RenvoiVersionLogiciel()
		{
			return System.Configuration.ConfigurationSettings.AppSettings["version"];
		}
		/// <summary>
		/// Methode permettant de vider les proprietes
		/// </summary>
		public void Dispose()
		{
			// Only some fields are cleared; the others keep their paths after this call.
			DirApp = null;
			PathApp = null;
			DirSys = null;
			DirWks = null;
			DirDoc = null;
			FicDoc = null;
			DirLog = null;
		}

	}
}
