/*
 * Converts fixed-width text records into another fixed-width layout, following field rules read
 * from an XML format file. bInitialiseTransformations must run first, because it fills the rule
 * table and the rule count that bTransformeFichier walks for each input line. bTransformeFichier
 * calls iRecopie or iGetZoneActe depending on the kind of each rule. When the format needs
 * hospitalisation identifiers, iGetHOSPPMSI loads a sorted lookup from stay ids to admission ids
 * into two parallel lists. bTransformeFichier binary-searches those lists only when
 * bHospPmsiCharge is true.
 */
namespace FileTransformer
{
	using System;
	using System.Collections;
	using System.Windows.Forms;
	using System.Xml;
	using System.IO;
	using System.Text;
	using commun;
	/// <summary>
	/// Description résumée de Outils.
	/// </summary>
		// passage en Public pour acces dll nunit
	public class OutilsTransformation
	{	
		// tableau qui va contenir les règles de transformation
		public string[,] tTableauTransformation;
		/// <summary>
		/// Holds every accepted HOSP-PMSI line, right-padded to 27 characters and sorted; each
		/// iGetHOSPPMSI call rebuilds it.
		/// </summary>
		public ArrayList tTableauAux;
		
		// listes des idséjour et id admissions pour associer les champs libres
		public ArrayList tTableauIdSejour;
		/// <summary>
		/// Parallel to tTableauIdSejour: index k holds the 20-character admission id of the
		/// 7-character stay id at index k. Both lists must grow together and stay in sorted stay
		/// order for BinarySearch to work.
		/// </summary>
		public ArrayList tTableauIdAdm;
		
		/// <summary>
		/// Rule kind "4" joins these day-month strings with the year to form the output period
		/// field.
		/// </summary>
		public string sDebutPeriode = "0101";
		public string sFinPeriode = "3103";
		public string sAnnee = "2004";
		
		// booléens permettant de vérifier si les règles 
		// tiennent compte de l'hospitalisation PMSI et de la période
		public bool bUtilisePeriode = false;
		/// <summary>
		/// bInitialiseTransformations resets these at the start of each load and sets them when a
		/// "periode" or "hosppmsi" rule is present.
		/// </summary>
		public bool bUtiliseHospPmsi = false;
		// Indique si le fichier des Id HospPmsi a été correctement lu 
		public bool bHospPmsiCharge = false;
		
		// répertoire de log
		private string sRepertoireLog;
		
		//nb de transformations à effectuer défini à partir du nb de champs dans le fichiedr XML à lire
		private int nb_transformations = 0;
		
		private static FileInfo fiApplication = new FileInfo(Application.ExecutablePath);
		
		/// <summary>
		/// Only the log directory comes from the configuration. It is joined directly with file
		/// names, so it must end with a path separator.
		/// </summary>
		public OutilsTransformation(string sPath) {
			OConfig monConfig = new OConfig();
			sRepertoireLog = monConfig.sDirLog;
		}

		
		/// <summary>
		/// Copies a 1-based slice of sChaineIn into sChaineOut and returns 0. It returns 1 when the
		/// slice is out of range or a needed alignment is neither 'l' nor 'r'. Lengths of -1 and -1
		/// copy from iPosSource to the end, and equal lengths copy as is. Example: "ABCDEF",
		/// position 2, lengths 3 and 5, 'l', '0' gives "00BCD"; with 'r' it gives "BCD00".
		/// </summary>
		public int iRecopie(string sChaineIn, out StringBuilder sChaineOut, int iPosSource, int iLongSource, int iLongDest, char cAlign, char cInsert)
		{
			sChaineOut= new StringBuilder("");
			try
			{
				if((iLongSource == -1) && (iLongDest == -1))
					sChaineOut.Append(sChaineIn.Substring(iPosSource-1,(sChaineIn.Length-(iPosSource-1))));
				else if(iLongSource == iLongDest)
					sChaineOut.Append(sChaineIn.Substring(iPosSource-1,iLongSource));
				else
				{
					// This check runs before any padding, so an unknown alignment returns 1 and
					// leaves sChaineOut empty.
					if ((cAlign!='r') && (cAlign!='l'))
						return 1;
					// PadLeft and PadRight never truncate, so when iLongDest is below iLongSource
					// the slice keeps its full source length.
					if(cAlign=='l')
						sChaineOut.Append(sChaineIn.Substring(iPosSource-1,iLongSource).PadLeft(iLongDest,cInsert));
					if(cAlign=='r') 							
						sChaineOut.Append(sChaineIn.Substring(iPosSource-1,iLongSource).PadRight(iLongDest,cInsert));
				}
			}
			catch (Exception ex)
			{
				return 1;
			}

			return 0;
		} // eof iRecopie
	

	
		/// <summary>
		/// Loads one rule per "champ" element into tTableauTransformation and sets
		/// nb_transformations to their count. Returns false when reading or parsing fails,
		/// including when there are more than 100 fields.
		/// </summary>
		public bool bInitialiseTransformations(string sFichierFormat)
		{
			// Row layout: column 0 holds the rule kind "0" to "4" and column 1 the label used in
			// error logs. For kind "0", columns 2 to 6 hold source position, source length,
			// destination length, alignment and pad character. For kind "1", column 2 holds the
			// constant.
			tTableauTransformation= new string[100,7];
			nb_transformations = 0;

				
			XmlTextReader textReader = new XmlTextReader(sFichierFormat);
			textReader.XmlResolver = null;
			bUtilisePeriode = false;
			bUtiliseHospPmsi = false;
		
			try
			{
				while(textReader.Read())
				{
					if((textReader.Name == "champ") && (textReader.NodeType == System.Xml.XmlNodeType.Element))
					{
						// A "champ" with an unknown or missing type still takes a row with a null
						// kind. bTransformeFichier skips such a row through its default case, but
						// the row still shifts the index ranges used there.
						switch(textReader.GetAttribute("type"))
						{
							case "recopie" : tTableauTransformation[nb_transformations, 0] = "0";
								tTableauTransformation[nb_transformations, 1] =  textReader.GetAttribute("libelle");
								tTableauTransformation[nb_transformations, 2] = textReader.GetAttribute("pos_source");
								tTableauTransformation[nb_transformations, 3] =  textReader.GetAttribute("long_source");
								tTableauTransformation[nb_transformations, 4] =  textReader.GetAttribute("long_destination");
								tTableauTransformation[nb_transformations, 5] =  textReader.GetAttribute("pad");
								tTableauTransformation[nb_transformations, 6] =  textReader.GetAttribute("car_pad");
								break;
							case "constante" : tTableauTransformation[nb_transformations, 0] = "1";
								tTableauTransformation[nb_transformations, 1] =  textReader.GetAttribute("libelle");
								tTableauTransformation[nb_transformations, 2] =  textReader.GetAttribute("valeur");
								break;
							case "hosppmsi" : tTableauTransformation[nb_transformations, 0] = "2";
								tTableauTransformation[nb_transformations, 1] =  textReader.GetAttribute("libelle");
								bUtiliseHospPmsi = true;
								break;
							case "zoneacte" : tTableauTransformation[nb_transformations, 0] = "3";
								tTableauTransformation[nb_transformations, 1] =  textReader.GetAttribute("libelle");
								
								break;
							case "periode" : tTableauTransformation[nb_transformations, 0] = "4";
								tTableauTransformation[nb_transformations, 1] =  textReader.GetAttribute("libelle");
								bUtilisePeriode = true;
								break;
						}
						++nb_transformations;
					}
				}
			}
			catch (Exception ex)
			{
				textReader.Close();
				return false;
			}
			textReader.Close();
			
			
			return true;
		} // eof bInitialiseTransformations
		
		
		public bool bCreeRepertoire(string sRepertoire)
		{
			if(!Directory.Exists(sRepertoire))
			{
				Directory.CreateDirectory(sRepertoire);
			}
			return true;
		} // eof bCreeRepertoire
	
	

		//réécriture de iGetHOSPPMSI
		public int iGetHOSPPMSI(string sFichierHOSPPMSI, out int iNbLues, out int iNbOK, out int iNbKO, out int iNbDoublons, 
			out int iNbIgnorees)
		{
			// Reads the HOSP-PMSI file into sorted parallel lists and counts lines read, kept,
			// rejected, empty and with multiple matches. It then overwrites HospPmsi.txt in the
			// log directory with these counts and the messages. It returns 0 in every completed
			// path and leaves bHospPmsiCharge unchanged.
			iNbLues =0;
			iNbOK = 0;
			iNbKO = 0;
			iNbDoublons = 0;
			iNbIgnorees = 0;
			string sRecup;
			sRecup="";
						
			// initialisation du flux de lecture
			StreamReader monFlux = new StreamReader(sFichierHOSPPMSI,System.Text.Encoding.Default);
			StreamWriter monFluxLog;

			StringBuilder oLog = new StringBuilder();
			tTableauAux = new System.Collections.ArrayList();
			tTableauIdSejour = new System.Collections.ArrayList();
			tTableauIdAdm = new System.Collections.ArrayList();
			
			while((sRecup = monFlux.ReadLine()) != null)
			{
				iNbLues = iNbLues + 1;
				if(sRecup.Length == 0)
					iNbIgnorees = iNbIgnorees + 1;
				else if((sRecup.Length < 8) || (sRecup.Length > 27))
				{
					iNbKO = iNbKO + 1;
					oLog.Append("[ERREUR][Ligne n°" + iNbLues.ToString() + "][taille incorrecte][" + sRecup + "]\r\n");
				}
				else
				{
					// Padding every kept line to 27 characters keeps Substring(7,20) in range,
					// even for an 8-character line.
					tTableauAux.Add(sRecup.PadRight(27,' '));
					iNbOK = iNbOK + 1;
				}
			}
			
			// on trie les identifiants d'hospitalisations pour tout mettre dans l'ordre
			tTableauAux.Sort();
			
			int j;
			int i = 0;
			for(j=0;j<tTableauAux.Count;j++)
			{
				if(j!= 0)
				{
					// Each entry is compared only with the last entry kept. A line with the same
					// stay id but a different admission id is logged as a duplicate and dropped,
					// so the lowest admission id per stay wins. A line equal in both parts is
					// added again. The logged number is the position in the sorted list, not the
					// file line.
					if((tTableauIdSejour[i-1].ToString() == tTableauAux[j].ToString().Substring(0,7))
						&& (tTableauIdAdm[i-1].ToString() != tTableauAux[j].ToString().Substring(7,20)))
					{
						iNbDoublons = iNbDoublons + 1;
						oLog.Append("[INFO][Ligne n°" + j + "][Doublon][" + tTableauAux[j] + "]\r\n");
					}
					else
					{
						tTableauIdSejour.Add(tTableauAux[j].ToString().Substring(0,7));
						tTableauIdAdm.Add(tTableauAux[j].ToString().Substring(7,20));
						i++;
					}
				}
				else
				{
					tTableauIdSejour.Add(tTableauAux[j].ToString().Substring(0,7));
					tTableauIdAdm.Add(tTableauAux[j].ToString().Substring(7,20));
					i++;
				}
			}
			monFlux.Close();
			
			// création du fichier de log
			bCreeRepertoire(sRepertoireLog);
			monFluxLog = new StreamWriter(sRepertoireLog + "HospPmsi.txt",false,System.Text.Encoding.Default);
			monFluxLog.WriteLine("---------------------------------------------------");
			monFluxLog.WriteLine("Rapport de traitement du fichier HOSP-PMSI");
			monFluxLog.WriteLine("Nom du fichier traité : " + sFichierHOSPPMSI);
			monFluxLog.WriteLine("Date : " + System.DateTime.Now.ToString());
			monFluxLog.WriteLine("Nombre de lignes lues               : " + iNbLues);
			monFluxLog.WriteLine("Nombre de lignes ignorées           : " + iNbIgnorees);
			monFluxLog.WriteLine("Nombre de lignes correctes          : " + iNbOK);
			monFluxLog.WriteLine("Nombre de lignes fausses            : " + iNbKO);
			monFluxLog.WriteLine("Nombre de correspondances multiples : " + iNbDoublons);
			monFluxLog.WriteLine("---------------------------------------------------");
			monFluxLog.WriteLine("");
			monFluxLog.Write(oLog.ToString());
			monFluxLog.Close();
			
			return 0;

		} // eof iGetHOSPPMSI
		
		
		/// <summary>
		/// Rebuilds the act area of a record from two-digit counts at offsets 78, 80 and 82. The
		/// first two counts, times 8, give how many characters to copy as is from offset 118. Each
		/// of the third count's 10-character entries is split into 8 and 2 characters, each
		/// preceded by 8 spaces. Example: counts 02, 01, 01 copy 24 characters, then expand
		/// characters 142 to 151. Returns 1 for a non-numeric count or a too-short line.
		/// </summary>
		public int iGetZoneActe(string sLigne, out string sChaineOut)
		{
			sChaineOut = "";
			try
			{
				int iNbD = Convert.ToInt32(sLigne.Substring(78,2));
				int iNbP = Convert.ToInt32(sLigne.Substring(80,2));
				int iNbA = Convert.ToInt32(sLigne.Substring(82,2));

				// iPos is the offset just past the copied block, where the 10-character entries
				// begin.
				int iPos = (iNbD * 8) + (iNbP * 8) + 118;
				sChaineOut = sLigne.Substring(118,(iNbD * 8) + (iNbP * 8) );
			
				for (int i=0; i < iNbA; i++)
				{
					sChaineOut = sChaineOut + "        ";
					sChaineOut = sChaineOut + sLigne.Substring(iPos + (i*10) ,8);
					sChaineOut = sChaineOut + "        ";
					sChaineOut = sChaineOut + sLigne.Substring(iPos + (i*10)+8 ,2);		
				}
			}
			catch 
			{
				return 1;
			}
			return 0;
		} // eof iGetZoneActe
		
		/// <summary>
		/// Applies the loaded rules to each line of sFichierEntree and writes the results to
		/// sFichierSortie, logging problems to Log.txt. Returns true only when no copy, identifier
		/// or act-area rule failed and no exception occurred. Lines rejected for size or record
		/// type count in iNbKO without making the result false.
		/// </summary>
		public bool bTransformeFichier(string sFichierEntree, string sFichierSortie, out int iNbLues, out int iNbOK, 
			out int iNbKO, out int iNbIgnorees)
		{
			bool bOK=true;
			string sFLigne="";
			int iRetour=1;
			iNbLues =0;
			iNbOK = 0;
			iNbKO = 0;
			iNbIgnorees = 0;
			bool bBonneLigne = true;
			
			int iPosIDSej=0;
			StringBuilder oSB = new StringBuilder();
			string sLigneSortie="";
			int iIndiceDebut=0;
			int iIndiceFin=nb_transformations;
			bool bLigneRecopiee =false;
			
		
			// initialisation du flux de lecture
			StreamReader monFlux = new StreamReader(sFichierEntree,System.Text.Encoding.Default);
			StreamWriter monFluxSortie = null, monFluxLog;
			try
			{
				monFluxSortie = new StreamWriter(sFichierSortie,false,System.Text.Encoding.Default);
				monFluxLog = new StreamWriter(sRepertoireLog+"Log.txt",false,System.Text.Encoding.Default);
			}
			catch
			{
				// The files already opened are closed before the error goes on.
				if (monFluxSortie != null) monFluxSortie.Close();
				monFlux.Close();
				throw;
			}
			try
			{
				while((sFLigne = monFlux.ReadLine()) != null)
				{
					sLigneSortie="";
					iNbLues = iNbLues + 1;
					if (sFLigne.Length==0)
						iNbIgnorees = iNbIgnorees + 1;
					else
					{
						bBonneLigne = true;
						iIndiceDebut=0; 	
						iIndiceFin=nb_transformations;
						bLigneRecopiee = false;
						// on test s'il y a le champ identfiant 7 présent car il est utilisé pour aller chercher l'enregistrement 54 dans le fichier HOSP-PMSI
						if((nb_transformations > 10) || (nb_transformations == 2))
						{
							// When the rule count is above 10 or exactly 2, the three characters
							// at offset 9 choose which rows apply; otherwise every row applies to
							// every line.
							if(sFLigne.Length < 12)
							{
								monFluxLog.WriteLine("[ERREUR][Ligne n°" + iNbLues.ToString() + "][Taille ligne incorrecte][" + sFLigne +"]");	
								bBonneLigne = false;	
							}
							else if(sFLigne.Substring(9,3).Equals("110"))
							{
								// Example with 20 rows: "109" uses rows 0 to 10, "110" rows 11 to
								// 15, "011" rows 16 and 17, and "012" rows 18 and 19.
								iIndiceDebut=11;
								iIndiceFin=nb_transformations-4;
							}
							else if(sFLigne.Substring(9,3).Equals("109"))
							{
								iIndiceDebut=0;	
								iIndiceFin=11;
							}
							else if(sFLigne.Substring(9,3).Equals("011"))
							{
								iIndiceDebut=nb_transformations-4;
								iIndiceFin=nb_transformations-2;
							}
							else if(sFLigne.Substring(9,3).Equals("012"))
							{
								iIndiceDebut=nb_transformations-2;
								iIndiceFin=nb_transformations;
							}
							else if(sFLigne.Substring(9,3).Equals("111") || sFLigne.Substring(9,3).Equals("112") || sFLigne.Substring(9,3).Equals("113"))
							{
								// These record types are written unchanged and counted as correct
								// without applying any rule.
								monFluxSortie.WriteLine(sFLigne);
								bLigneRecopiee=true;
							}
							// pas de compatibilité sur les délais d'accouchement en 2006
							else
							{
								monFluxLog.WriteLine("[ERREUR][Ligne n°" + iNbLues.ToString() + "][Format non pris en charge][" + sFLigne + "]");	
								bBonneLigne = false;								
							}
						}
						
						if(bBonneLigne && !bLigneRecopiee)
						{
							for(int i=iIndiceDebut;i<iIndiceFin;++i)
							{
								switch(tTableauTransformation[i,0])
								{
									case "0":
										iRetour = iRecopie(sFLigne, out oSB,
											Convert.ToInt32(tTableauTransformation[i,2]),
											Convert.ToInt32(tTableauTransformation[i,3]),
											Convert.ToInt32(tTableauTransformation[i,4]),
											Convert.ToChar(tTableauTransformation[i,5]), 
											Convert.ToChar(tTableauTransformation[i,6]));
										if(iRetour == 0)
											sLigneSortie = sLigneSortie + oSB;
										else
										{
											// Only the first failing rule of a line is logged, but
											// the remaining rules of the range still run.
											if(bBonneLigne)
											{
												monFluxLog.WriteLine("[ERREUR][Ligne n°" + iNbLues.ToString() + "][" + 
													tTableauTransformation[i,1] + "][" + sFLigne + "]");
											}
											bOK = false;
											bBonneLigne=false;
										}
										break;
									case "1":
										sLigneSortie= sLigneSortie + tTableauTransformation[i,2];
										break;
									case "2":
										if(bHospPmsiCharge)
										{
											// tri des données et recherche binaire pour plus de rapidité
											try
											{
												// The 7 characters at offset 27 are looked up with
												// the same default comparer as the sort in
												// iGetHOSPPMSI, which keeps BinarySearch valid.
												iPosIDSej = tTableauIdSejour.BinarySearch(sFLigne.Substring(27,7));
											}
											catch
											{
												bOK = false;
												bBonneLigne=false;
												monFluxLog.WriteLine("[ERREUR][Ligne n°" + iNbLues.ToString() + "][n° RSS non récupérable][" + sFLigne + "]");
												// This break leaves only the switch, so the loop
												// goes on to the next rule.
												break;
											}
										
											// An unknown stay id is only informational: 20 spaces
											// fill the admission field and the line still counts
											// as correct.
											if(iPosIDSej >= 0)
												sLigneSortie = sLigneSortie + tTableauIdAdm[iPosIDSej];
											else
											{
												monFluxLog.WriteLine("[INFO][Ligne n°" + iNbLues.ToString() + "][n° RSS " +     
													sFLigne.Substring(27,7) + " non déclaré dans HOSP-PMSI]");
												sLigneSortie = sLigneSortie + "                    ";
											}
											// on recopie le résultat obtenu dans la chaine de sortie
											
										}
										else
											sLigneSortie = sLigneSortie + "                    ";
										break;
									case "3":
										string sZoneActe="";
											iRetour = iGetZoneActe(sFLigne,out sZoneActe);
											if (iRetour == 0)
												sLigneSortie = sLigneSortie + sZoneActe;
											else
											{
												monFluxLog.WriteLine("[ERREUR][Ligne n°" + iNbLues.ToString() + "][Zone d'acte][" + sFLigne + "]");	
												bBonneLigne = false;
												bOK = false;
											}
										break;
									case "4":
									sLigneSortie = sLigneSortie + sDebutPeriode + sAnnee + sFinPeriode + sAnnee;
										break;
									default:break;
								} // eof switch
							} // eof for
						} // eof if(bBonneLigne)
									
						// on écrit la ligne sauvegardée dans le fichier de sortie
						if(bBonneLigne)
						{
							// Each non-empty line ends in exactly one of iNbOK or iNbKO.
							iNbOK = iNbOK + 1;
							if(!bLigneRecopiee)
								monFluxSortie.WriteLine(sLigneSortie);
						}
						else
							iNbKO = iNbKO + 1;
					}
				} // eof while
			}
			catch
			{
				// Any exception during the pass returns false, and the counters keep the values
				// reached so far.
				monFlux.Close();
				monFluxSortie.Close();
				monFluxLog.Close();
				return false;
			}
			monFlux.Close();
			monFluxSortie.Close();
			monFluxLog.Close();
			
			if(bOK)
				return true;
			return false;
		}// eof bTransformeFichier
		
		/// <summary>
		/// Returns the "libelle" attribute of the first "format" element, which is null if that
		/// attribute is absent. Returns "Fichier corrompu" when there is no such element or reading
		/// fails.
		/// </summary>
		public string sGetLibelleTransformation(string sFichierFormat)
		{
			XmlTextReader textReader = new XmlTextReader(sFichierFormat);
			textReader.XmlResolver = null;
			string sLibelle="";
					
			try
			{
				while(textReader.Read())
				{
					if((textReader.Name == "format") && (textReader.NodeType == System.Xml.XmlNodeType.Element))
					{
						sLibelle = textReader.GetAttribute("libelle");
						textReader.Close();
						return sLibelle;
					}
				}
			}
			catch (Exception ex)
			{
				textReader.Close();
				return "Fichier corrompu";
			}
			textReader.Close();
			return "Fichier corrompu";
		}

	} // eof class OutilsTransformation
}
