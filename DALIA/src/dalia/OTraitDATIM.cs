/*
 * Anonymises an RSS file into RSA output through external libraries chosen by year, then loads the
 * result into the database and runs rule scripts on it. The constructor fixes all output paths
 * from the configuration, and TrtRSA dispatches by reflection to the TrtRSA_ method for the given
 * year. After the external call, the 2007 and 2008 variants renumber the RSA file and prefix the
 * transmission file with line numbers. tt_FeuillExtract uses none of that state and works only on
 * the arguments it is given.
 */
namespace dalia
{
using System;
using QUATEVIA.API.PP.MCO.DATIM;
using QUATEVIA.API.PP.UTILS.BD;
using System.Data.OleDb;
using System.IO;
using System.Text;
using commun;
using System.Windows.Forms;
using System.Reflection;
	public class OTraitDATIM
	{	// attriduts
		private FICDATIM.OFichiersXml OFicDATIM;
		
		/// <summary>
		/// Set from the input of each TrtRSA_ call; the constructor does not set it.
		/// </summary>
		private string FicRSS;
		private string FicRSA;
		private string FicRsaLog;
		private string FicRsaLogCim;
		private string FicRsaDiff;
		private string FicRsaErr;
		private string FicTrans;
		string VersionAppliAno;
		CDllGenrsa OAppliAno;

/// <summary>
/// The log path uses the log directory and every other output uses the work directory. The names
/// are fixed, so each run overwrites the previous files.
/// </summary>
public OTraitDATIM(FICDATIM.OFichiersXml OFicCurr)
{
	OFicDATIM= OFicCurr;
	OAppliAno =new CDllGenrsa();
	
 	FicRSA 			= OFicDATIM.OConfigur.sDirWks 	+ @"\rsa.txt";
	FicRsaLog 		= OFicDATIM.OConfigur.sDirLog 		+ @"\rsa.log.txt";
	FicRsaLogCim 	= OFicDATIM.OConfigur.sDirWks 	+ @"\rsa.cim.log.txt";
	FicRsaDiff 		= OFicDATIM.OConfigur.sDirWks 	+ @"\rsa.diff.txt";
	FicRsaErr 		= OFicDATIM.OConfigur.sDirWks 	+ @"\rsa.err.txt";
	FicTrans 		= OFicDATIM.OConfigur.sDirWks 	+ @"\rsa.tra.txt";
}// constr
	
	// property
	public string sFicRSA
	{
	get{return FicRSA;}
	}
		
	public string sFicRSALog
	{
	get{return FicRsaLog;}
	}

	public int  TrtRSA( string sFicEntree ,string Annee,string Trimestre, string Statut)
	{
		// Annee "2007" calls TrtRSA_2007. A year with no matching method makes InvokeMember throw,
		// and an exception inside the called method arrives wrapped in a
		// TargetInvocationException.
		return System.Convert.ToInt32(this.GetType().InvokeMember("TrtRSA_"+Annee,BindingFlags.InvokeMethod,null,this,new object[] { sFicEntree , Annee,Trimestre,Statut}));
	}
	
	
	
	/// <summary>
	/// Statut "1" runs the DGF generator with its table directory and "2" runs the OQN one. Any
	/// other value returns -1 without running anything, and no renumbering follows in this year.
	/// </summary>
	public int  TrtRSA_2006( string sFicEntree ,string Annee,string Trimestre, string Statut)
	{
	int iRetour = -1;

		FicRSS = sFicEntree;
		VersionAppliAno = OFicDATIM.RenvoiParamConfig (Trimestre,Annee,Statut,"VERSION");
					
				switch(Statut)
				{
				case "1": iRetour = OAppliAno.lance_DllGenrsa(FicRSS,FicRSA,OFicDATIM.OConfigur.sDirTabDGF + @"\",@"",FicTrans, FicRsaLog,FicRsaDiff, FicRsaLogCim, VersionAppliAno);
					break;
				case "2": iRetour = OAppliAno.lance_DllAgraf(FicRSS,FicRSA,OFicDATIM.OConfigur.sDirTabOQN,"",FicTrans, FicRsaLog,FicRsaDiff, FicRsaErr, FicRsaLogCim, VersionAppliAno);
					break;
				default :
					break;
				}
	
	

		return iRetour;

	}
	
	
	// anonymisation 2007 avec dll externe
	public int  TrtRSA_2007( string sFicEntree ,string Annee,string Trimestre, string Statut)
	{
	
		int iRetour=0;
		// An empty unit file is created for the external call and deleted in finally, whether or
		// not the call succeeds.
		string sFicUm = OFicDATIM.OConfigur.sDirWks+@"\"+"sFicUm.txt";
		File.Create(sFicUm).Close();
		try
		{
		  FicRSS = sFicEntree;
		  VersionAppliAno= OFicDATIM.RenvoiParamConfig (Trimestre,Annee,Statut,"VERSION");

		  // Convert.ToInt32(Statut) throws for a non-numeric status, and that failure is rewrapped
		  // below like any other.
		  iRetour = GENRSA1.AppelDllExternes2007.goGenrsa(FicRSS, FicRSA, 0, FicRsaDiff, FicRsaLog,
			  OFicDATIM.OConfigur.sDirTab+@"\", sFicUm, Convert.ToInt32(Statut), VersionAppliAno, FicTrans);

		  // Renumbering must come after the external call has written FicRSA.
		  ReindexRSA(FicRSA);

		  //on crée un fichier de correspondances n°elus/nrss pour les RADES
		  CreaFicCorrIndRsa(FicTrans);

		  return iRetour;
		}
		catch(Exception ex)
		{
			// The new exception prefixes the message with "ANONYMISATION" and carries ex's inner
			// exception rather than ex itself.
			throw new Exception( "ANONYMISATION"+System.Environment.NewLine+ex.Message , ex.InnerException);
		}
		finally
		{
			File.Delete(sFicUm);
		}
	}

	//anonymisation 2008 avec dll externe
	public int  TrtRSA_2008( string sFicEntree ,string Annee,string Trimestre, string Statut)
	{
	
		int iRetour=0;
		string sFicUm = OFicDATIM.OConfigur.sDirWks+@"\"+"sFicUm.txt";
		File.Create(sFicUm).Close();
		try
		{
			FicRSS = sFicEntree;
			VersionAppliAno= OFicDATIM.RenvoiParamConfig (Trimestre,Annee,Statut,"VERSION");

			// Statut "1" reads tables from the DGF subfolder; every other status uses OQN.
			if(Statut == "1")
            {
                iRetour = GENRSA1.AppelDllExternes2008.goGenrsa(FicRSS, FicRSA, 0, FicRsaDiff, FicRsaLog,
                 OFicDATIM.OConfigur.sDirTab + @"\DGF\", sFicUm, Convert.ToInt32(Statut), VersionAppliAno, FicTrans);
            }
            else
            {
                iRetour = GENRSA1.AppelDllExternes2008.goGenrsa(FicRSS, FicRSA, 0, FicRsaDiff, FicRsaLog,
                 OFicDATIM.OConfigur.sDirTab + @"\OQN\", sFicUm, Convert.ToInt32(Statut), VersionAppliAno, FicTrans);
            }

			ReindexRSA(FicRSA);


			

		  //on crée un fichier de correspondances n°elus/nrss pour les RADES
		  CreaFicCorrIndRsa(FicTrans);

		  return iRetour;
		}
		catch(Exception ex)
		{
			throw new Exception( "ANONYMISATION"+System.Environment.NewLine+ex.Message , ex.InnerException);
		}
		finally
		{
		  File.Delete(sFicUm);
		}
	}
	
	/// <summary>
	/// Rewrites the file with a 10-digit, 1-based line number before each line, for example
	/// "0000000001" followed by the first line. It writes a .tmp copy, which then replaces the
	/// original.
	/// </summary>
	private void CreaFicCorrIndRsa(string sNomFicTra) 
	{
		//on rajoute un index en en-tête de ligne
		StreamReader monStreamReader = new StreamReader(sNomFicTra,Encoding.Default);
		StreamWriter monStreamWriter = new StreamWriter(sNomFicTra+".tmp",false, Encoding.Default);
		
		
		string ligne = monStreamReader.ReadLine();
		int numLigne=1;
		while (ligne != null)
		{
			monStreamWriter.WriteLine(numLigne.ToString("0000000000")+ligne);
			numLigne++;
			ligne = monStreamReader.ReadLine();
		}
		
		monStreamReader.Close();
		monStreamWriter.Close();

		
		File.Copy(sNomFicTra+".tmp", sNomFicTra, true);
		File.Delete(sNomFicTra+".tmp");

	}// CreaFicCorrIndRsa
	
	/// <summary>
	/// Rebuilds the working tables from sNomFicRSA, removes records that do not match the period's
	/// classification, applies the rule script and fills CATETAB. A failed import, enrichment,
	/// script run or final update throws.
	/// </summary>
	public void tt_FeuillExtract(string sConnStr, string sRepTrav,  string sExecRegle, string sNomFicRSA, string sFINESS, bool bSSR,bool bLS,bool bPSY, int iChampPMSI, int iStatut, int iYear, int iPeriod, int iTypEtab )
	{
		QUATEVIA.API.PP.MCO.DATIM.DataLoader ODataLoader = new QUATEVIA.API.PP.MCO.DATIM.DataLoader(sConnStr, sRepTrav);
		ImportRss olmRSS= new ImportRss();
		QUATEVIA.API.PP.UTILS.BD.AccesBD MonAccesBD = new QUATEVIA.API.PP.UTILS.BD.AccesBD (sConnStr);
		
		
		// The results of these deletes and drops are not checked, so a table that does not exist
		// yet does not stop the run.
		MonAccesBD.doREQ_ACT("DELETE * FROM T_RESULDATIM");
		//il reste des infos dans res_rsa_elu du coup lorsqu'il y a trop pas de messages dans le compte rendu
		MonAccesBD.doREQ_ACT("DELETE * FROM RES_RSA_ELUS");
		
		MonAccesBD.doREQ_ACT("DROP TABLE T_ACT");
		MonAccesBD.doREQ_ACT("DROP TABLE T_CMA");
		MonAccesBD.doREQ_ACT("DROP TABLE T_CMAS1");
		MonAccesBD.doREQ_ACT("DROP TABLE T_CMAS2");
		MonAccesBD.doREQ_ACT("DROP TABLE T_DIA");
		MonAccesBD.doREQ_ACT("DROP TABLE T_GHM");
		MonAccesBD.doREQ_ACT("DROP TABLE T_RSA");
		MonAccesBD.doREQ_ACT("DROP TABLE T_VAR");
		//on rajoute T_TRA
		MonAccesBD.doREQ_ACT("DROP TABLE T_TRA");

		
		
		//Import fichier TRA->TR4
		string sCodeAppLogique ;
		// Years other than 2006 and 2007 use the same code as 2008.
		switch (iYear)
		{
			case 2006:			sCodeAppLogique =  "213"; 
								break;
			case 2007:			sCodeAppLogique = "214"; 
								break;
			case 2008:			sCodeAppLogique = "215"; 
								break;
			default:			sCodeAppLogique = "215"; 
								break;
		}
			
		if(!ODataLoader.ImporterFicExt(sNomFicRSA, sCodeAppLogique,1))
			throw new Exception("Problème accès base de données de DALIA");

		//on enrichit
		if(!olmRSS.ImportTTra(sConnStr, sRepTrav, sNomFicRSA, sCodeAppLogique,1))
			throw new Exception("Problème accès base de données de DALIA{1}");
			
		//on indexe les tables concernées
		MonAccesBD.doREQ_ACT("CREATE INDEX IDXR1 ON T_RSA(NOBS) WITH IGNORE NULL");
		// The indexes are created after the import because the drops above removed the tables
		// together with their indexes.
		MonAccesBD.doREQ_ACT("CREATE INDEX IDXR2 ON T_DIA(NOBS) WITH IGNORE NULL");
		MonAccesBD.doREQ_ACT("CREATE INDEX IDXR3 ON T_ACT(NOBS) WITH IGNORE NULL");
		MonAccesBD.doREQ_ACT("CREATE INDEX IDXR4 ON T_VAR(NOBS) WITH IGNORE NULL");
		
		//on supprime ensuite les rss qui n'ont pas la bonne classification
		MonAccesBD.doREQ_ACT("DELETE * FROM T_RSA WHERE VERCGENRSA NOT IN (SELECT VERCLASSIF FROM VERCLASSIF WHERE NOPERIODE =" + iPeriod.ToString() + ")");
				
		//on supprime les diagnostics associés
		MonAccesBD.doREQ_ACT("DELETE * FROM T_DIA WHERE NOBS IN (SELECT T_DIA.NOBS FROM T_DIA LEFT JOIN T_RSA ON T_DIA.NOBS = T_RSA.NOBS WHERE (((T_RSA.FINESS) Is Null)))");		
		// Removes rows whose NOBS has no matching T_RSA row, detected by a null FINESS from the
		// LEFT JOIN. These deletes must follow the T_RSA delete so they also clear the records it
		// excluded.
		MonAccesBD.doREQ_ACT("DELETE * FROM T_ACT WHERE NOBS IN (SELECT T_ACT.NOBS FROM T_ACT LEFT JOIN T_RSA ON T_ACT.NOBS = T_RSA.NOBS WHERE (((T_RSA.FINESS) Is Null)))");		
		MonAccesBD.doREQ_ACT("DELETE * FROM T_VAR WHERE NOBS IN (SELECT T_VAR.NOBS FROM T_VAR LEFT JOIN T_RSA ON T_VAR.NOBS = T_RSA.NOBS WHERE (((T_RSA.FINESS) Is Null)))");		
		
		//On applique les transformations du fichier MDL
		CS_Script.CS_Script olmCSScript = new CS_Script.CS_Script();

		if(!olmCSScript.ExecuteSource(sExecRegle, sConnStr, iTypEtab, bSSR, bLS, bPSY ))
			throw new Exception("Problème d'E/S du fichier d'entrée");

		if (!MonAccesBD.doREQ_ACT("UPDATE T_RESULDATIM INNER JOIN REF_LIB_TEST ON T_RESULDATIM.TEST = REF_LIB_TEST.TEST SET T_RESULDATIM.CATETAB =  REF_LIB_TEST.CATETAB"))
			throw new Exception("Problème de mise à jour de la table pendant le traitement DATIM");
	}
	
	
	/// <summary>
	/// Writes a 10-digit, 1-based line number over characters 12 to 21 of each line and keeps the
	/// rest; on the third line, "0000000003" replaces those ten characters. A line shorter than 22
	/// characters raises an error rewrapped as "Indexation RSA".
	/// </summary>
	private void ReindexRSA(string sFicRSA)
	{
		StreamReader monStreamReader = new StreamReader(sFicRSA,Encoding.Default);
		StreamWriter monStreamWriter = new StreamWriter(sFicRSA+".tmp",false, Encoding.Default);
		string ligne =string.Empty;
		int numLigne=1;
		try
		{
			while ((ligne = monStreamReader.ReadLine()) != null)
			{
				monStreamWriter.WriteLine("{0}{1}{2}",ligne.Substring(0,12),numLigne.ToString("0000000000"),ligne.Substring(22));
				numLigne++;
			}
		}
		catch(Exception ex)
		{
			throw new Exception( "Indexation RSA"+System.Environment.NewLine+ex.Message , ex.InnerException);
		}
		finally
		{
			monStreamReader.Close();
			monStreamWriter.Close();
		}

		try
		{
			// The temporary file replaces the original only after the finally block above has
			// closed both streams.
			File.Copy(sFicRSA+".tmp", sFicRSA, true);
			if (File.Exists(sFicRSA+".tmp"))
				File.Delete(sFicRSA+".tmp");

		}
		catch(Exception ex)
		{
			throw new Exception( "Indexation RSA"+System.Environment.NewLine+ex.Message , ex.InnerException);
		}

	}


}// OTraitDATIM
}
