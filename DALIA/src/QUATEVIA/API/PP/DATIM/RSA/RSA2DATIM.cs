namespace QUATEVIA.API.PP.DATIM.RSA {
	using System;
	using System.IO;
	using System.Text;

	/// <summary> Conversion des fichiers RSA pour DATIM.
	/// </summary>
	public class RSA2DATIM {
		const int POS_VER = 9;							// pos version trame
		const int LG_VER = 3;							// Lg version trame

		const int LG_RSA_FIX = 150;						// Lg bloc fixe RSA
		const int POS_NB_RUM = 50;						/// Position Nb RUM
		const int LG_NB_RUM = 2;						/// Lg Nb RUM
		const int LG_INFO_UM = 10;						/// Lg d'une info UM

		const int POS_NB_DAS = 144;						// Position Nb DAS
		const int LG_NB_DAS = 2;						// Lg Nb DAS
		const int POS_NB_ACT = 146;						// Position nb acte
		const int LG_NB_ACT = 4;						// Lg Nb acte
		const int LG_COD_DAS = 6;						// Lg code DAS diag DP + diag associés
		const int LG_COD_ACT = 8;						// Lg code CCAM
		const int LG_INFO_ACT = 21;						// Longueur Infos activité
		const int LG_NB_OCC = 2;						// Longueur du Nb Occurrences

		/// <summary> Constructeur de la classe
		/// </summary>
		public RSA2DATIM() {

		}

		/// <summary> Transforme un segment RSA 211 en 213
		/// </summary>
		/// <param name="sLigRSA"></param>
		/// <returns> segment RSA 211 transformé
		/// </returns>
		private string tt_RSA_211(string sLigRSA) {
			StringBuilder sbTT_RSA_211 = new StringBuilder("");
			try {
				// Every extraction throws if the line is shorter than the fixed block, which the
				// outer catch turns into an empty result.
				sbTT_RSA_211.Append(sLigRSA.Substring(0 , LG_RSA_FIX));
				int iNbUM;
				try {
					iNbUM = Convert.ToInt32(sLigRSA.Substring(POS_NB_RUM, LG_NB_RUM));
				} catch {
					// An unreadable count falls back to zero, so the block it sizes is skipped
					// rather than failing the line.
					iNbUM = 0;
				}
            
				int iNbDas;
				try {
					iNbDas = Convert.ToInt32(sLigRSA.Substring(POS_NB_DAS,LG_NB_DAS));
				} catch {
					iNbDas = 0;
				}
            
				int iNbAct;
				try {
					iNbAct = Convert.ToInt32(sLigRSA.Substring(POS_NB_ACT,LG_NB_ACT));
				} catch {
					iNbAct = 0;
				}

				// Each unit block is skipped: e.g. 3 units and 2 diagnoses keep chars 180 to 191,
				// the twelve-char diagnosis list after 150 + 3*10.
				sbTT_RSA_211.Append(sLigRSA.Substring(LG_RSA_FIX + (iNbUM  * LG_INFO_UM), iNbDas * LG_COD_DAS));
				// Offset +3 skips the leading part of each 21-char activity record to reach its
				// 8-char code; the occurrence count sits at +19 in the same record.
				int iDebCodAct = LG_RSA_FIX + (iNbUM  * LG_INFO_UM)+ (iNbDas * LG_COD_DAS) + 3;
				int iDebNbOcc = LG_RSA_FIX + (iNbUM  * LG_INFO_UM)+ (iNbDas * LG_COD_DAS) + 19;

				// The act count is four digits, so up to 9999 records may be read; a line shorter
				// than the declared records throws and the whole line becomes empty.
				for (int i = 0 ; i < iNbAct ; i++) {
					sbTT_RSA_211.Append(sLigRSA.Substring(iDebCodAct + (i * LG_INFO_ACT),LG_COD_ACT));
					sbTT_RSA_211.Append(sLigRSA.Substring(iDebNbOcc + (i * LG_INFO_ACT),LG_NB_OCC));
				}

				return sbTT_RSA_211.ToString();
			} catch {
				return "";
			}
		}

		/// <summary> Transforme un segment RSA 213 en 213
		/// </summary>
		/// <param name="sLigRSA"></param>
		/// <returns> segment RSA 213 transformé
		/// </returns>
		private string tt_RSA_213(string sLigRSA) {
			StringBuilder sbTT_RSA_213 = new StringBuilder("");
			const int POS_NB_DAS = 168;						// Position Nb DAS
			const int LG_NB_DAS = 2;						// Lg Nb DAS
			const int POS_NB_ACT = 170;						// Position nb acte
			const int LG_NB_ACT = 4;						// Lg Nb acte
			const int LG_COD_DAS = 6;						// Lg code DAS diag DP + diag associés
			const int LG_COD_ACT = 8;						// Lg code CCAM
			const int LG_INFO_ACT = 21;						// Longueur Infos activité
			const int LG_NB_OCC = 2;						// Longueur du Nb Occurrences
			const int POS_NB_RUM = 50;						/// Position Nb RUM
			const int LG_NB_RUM = 2;						/// Lg Nb RUM
			const int LG_INFO_UM = 9;						/// Lg d'une info UM

			try {
				// The fixed block is 174 chars here against 150 in the older layout, and unit
				// records are 9 chars instead of 10.
				sbTT_RSA_213.Append(sLigRSA.Substring(0 , 174));
				int iNbUM;
				try {
					iNbUM = Convert.ToInt32(sLigRSA.Substring(POS_NB_RUM, LG_NB_RUM));
				} catch {
					iNbUM = 0;
				}
            
				int iNbDas;
				try {
					iNbDas = Convert.ToInt32(sLigRSA.Substring(POS_NB_DAS,LG_NB_DAS));
				} catch {
					iNbDas = 0;
				}
            
				int iNbAct;
				try {
					iNbAct = Convert.ToInt32(sLigRSA.Substring(POS_NB_ACT,LG_NB_ACT));
				} catch {
					iNbAct = 0;
				}

				sbTT_RSA_213.Append(sLigRSA.Substring(174 + (iNbUM  * LG_INFO_UM), iNbDas * LG_COD_DAS));
				int iDebCodAct = 174 + (iNbUM  * LG_INFO_UM)+ (iNbDas * LG_COD_DAS) + 3;
				int iDebNbOcc = 174 + (iNbUM  * LG_INFO_UM)+ (iNbDas * LG_COD_DAS) + 19;

				for (int i = 0 ; i < iNbAct ; i++) {
					sbTT_RSA_213.Append(sLigRSA.Substring(iDebCodAct + (i * LG_INFO_ACT),LG_COD_ACT));
					sbTT_RSA_213.Append(sLigRSA.Substring(iDebNbOcc + (i * LG_INFO_ACT),LG_NB_OCC));
				}

				return sbTT_RSA_213.ToString();
			} catch {
				return "";
			}
		}

		/// <summary> Transforme un segment RSA 214 en 213
		/// </summary>
		/// <param name="sLigRSA"></param>
		/// <returns> segment RSA 214 transformé
		/// </returns>
		private string tt_RSA_214(string sLigRSA) {
			StringBuilder sbTT_RSA_214 = new StringBuilder("");
			const int POS_NB_DAS = 171;						// Position Nb DAS
			const int LG_NB_DAS = 2;						// Lg Nb DAS
			const int POS_NB_ACT = 173;						// Position nb acte
			const int LG_NB_ACT = 4;						// Lg Nb acte
			const int LG_COD_DAS = 6;						// Lg code DAS diag DP + diag associés
			const int LG_COD_ACT = 8;						// Lg code CCAM
			const int LG_INFO_ACT = 21;						// Longueur Infos activité
			const int LG_NB_OCC = 2;						// Longueur du Nb Occurrences
			const int POS_NB_RUM = 50;						/// Position Nb RUM
			const int LG_NB_RUM = 2;						/// Lg Nb RUM
			const int LG_INFO_UM = 9;						/// Lg d'une info UM

			try {
				// Same layout as the previous version shifted by three chars: fixed block 177,
				// counts at 171 and 173.
				sbTT_RSA_214.Append(sLigRSA.Substring(0 , 177));
				int iNbUM;
				try {
					iNbUM = Convert.ToInt32(sLigRSA.Substring(POS_NB_RUM, LG_NB_RUM));
				} catch {
					iNbUM = 0;
				}
            
				int iNbDas;
				try {
					iNbDas = Convert.ToInt32(sLigRSA.Substring(POS_NB_DAS,LG_NB_DAS));
				} catch {
					iNbDas = 0;
				}
            
				int iNbAct;
				try {
					iNbAct = Convert.ToInt32(sLigRSA.Substring(POS_NB_ACT,LG_NB_ACT));
				} catch {
					iNbAct = 0;
				}

				sbTT_RSA_214.Append(sLigRSA.Substring(177 + (iNbUM  * LG_INFO_UM), iNbDas * LG_COD_DAS));
				int iDebCodAct = 177 + (iNbUM  * LG_INFO_UM)+ (iNbDas * LG_COD_DAS) + 3;
				int iDebNbOcc = 177 + (iNbUM  * LG_INFO_UM)+ (iNbDas * LG_COD_DAS) + 19;

				for (int i = 0 ; i < iNbAct ; i++) {
					sbTT_RSA_214.Append(sLigRSA.Substring(iDebCodAct + (i * LG_INFO_ACT),LG_COD_ACT));
					sbTT_RSA_214.Append(sLigRSA.Substring(iDebNbOcc + (i * LG_INFO_ACT),LG_NB_OCC));
				}

				return sbTT_RSA_214.ToString();
			} catch {
				return "";
			}
		}

		/// <summary> Transforme un segment RSA 215 en 213
		/// </summary>
		/// <param name="sLigRSA"></param>
		/// <returns> segment RSA 215 transformé
		/// </returns>
		private string tt_RSA_215(string sLigRSA) {
			StringBuilder sbTT_RSA_215 = new StringBuilder("");
			const int POS_NB_DAS = 181;						// Position Nb DAS
			const int LG_NB_DAS = 2;						// Lg Nb DAS
			const int POS_NB_ACT = 183;						// Position nb acte
			const int LG_NB_ACT = 4;						// Lg Nb acte
			const int LG_COD_DAS = 6;						// Lg code DAS diag DP + diag associés
			const int LG_COD_ACT = 8;						// Lg code CCAM
			// Activity records grow to 23 chars, which is why the code and count offsets below
			// become +5 and +21.
			const int LG_INFO_ACT = 23;						// Longueur Infos activité
			const int LG_NB_OCC = 2;						// Longueur du Nb Occurrences
			const int POS_NB_RUM = 50;						/// Position Nb RUM
			const int LG_NB_RUM = 2;						/// Lg Nb RUM
			const int LG_INFO_UM = 19;						/// Lg d'une info UM

			try {
				sbTT_RSA_215.Append(sLigRSA.Substring(0 , 187));
				int iNbUM;
				try {
					iNbUM = Convert.ToInt32(sLigRSA.Substring(POS_NB_RUM, LG_NB_RUM));
				} catch {
					iNbUM = 0;
				}
            
				int iNbDas;
				try {
					iNbDas = Convert.ToInt32(sLigRSA.Substring(POS_NB_DAS,LG_NB_DAS));
				} catch {
					iNbDas = 0;
				}
            
				int iNbAct;
				try {
					iNbAct = Convert.ToInt32(sLigRSA.Substring(POS_NB_ACT,LG_NB_ACT));
				} catch {
					iNbAct = 0;
				}

				// Unit records are 19 chars, so 2 units skip 38 chars after the 187-char fixed
				// block.
				sbTT_RSA_215.Append(sLigRSA.Substring(187 + (iNbUM  * LG_INFO_UM), iNbDas * LG_COD_DAS));
				int iDebCodAct = 187 + (iNbUM  * LG_INFO_UM)+ (iNbDas * LG_COD_DAS) + 5;
				int iDebNbOcc = 187 + (iNbUM  * LG_INFO_UM)+ (iNbDas * LG_COD_DAS) + 21;

				for (int i = 0 ; i < iNbAct ; i++) {
					sbTT_RSA_215.Append(sLigRSA.Substring(iDebCodAct + (i * LG_INFO_ACT),LG_COD_ACT));
					sbTT_RSA_215.Append(sLigRSA.Substring(iDebNbOcc + (i * LG_INFO_ACT),LG_NB_OCC));
				}

				return sbTT_RSA_215.ToString();
			} catch {
				return "";
			}
		}


		/// <summary> Transforme un fichier RSA version 211,213,214,215 en version 213 utilisable pour DATIM
		/// </summary>
		/// <param name="sNomFicRSA"></param>
		/// <param name="sRepOut"></param>
		/// <returns> 
		///		0 - Tout est ok
		///		1 - Problème lié à l'écriture du fichier de sortie
		///		2 - Problème lié à la lecture du fichier d'entrée
		/// </returns>
		public int tt_RSA_DATIM(string sNomFicRSA, string sRepOut) {

			//
			// Effacer le fichier rsa_rtt.txt
			//
			try {
				// Any failure to remove the previous output reports code 1 before the input is
				// opened; a missing file is not treated as a failure by File.Delete.
				File.Delete(sRepOut + @"\rsa_rtt.txt");
			} catch {
				return 1;
			}

			// These constructors run outside the try, so an unopenable input or output throws to
			// the caller instead of returning a code; the input is closed first when the output fails.
			StreamReader srRsa = new StreamReader(sNomFicRSA,Encoding.Default);
			StreamWriter swRttRsa;
			try {
				swRttRsa = new StreamWriter(sRepOut + @"\rsa_rtt.txt",false,Encoding.Default);
			} catch {
				srRsa.Close();
				throw;
			}

			string sLigFic;
			StringBuilder sbLigOut = new StringBuilder("");
			int iNbUM;

			try {
				while ((sLigFic = srRsa.ReadLine()) != null) {
          
					// Récupérer la ligne du fichier d'entrée
					//
					switch (sLigFic.Substring(POS_VER,LG_VER)) {
						// Lines of these versions are already in the target format and pass
						// through unchanged.
						case "209" :
						case "210" : 
							sbLigOut.Append(sLigFic);
							break;
						case "211" :
							sbLigOut.Append(tt_RSA_211(sLigFic));
							break;
						case "212" :
							// Here only the unit blocks are dropped; everything after them is kept
							// whole, with no per-record trimming.
							sbLigOut.Append(sLigFic.Substring(0,LG_RSA_FIX));
							try {
								iNbUM = Convert.ToInt32(sLigFic.Substring(POS_NB_RUM, LG_NB_RUM));
							} catch {
								iNbUM = 0;
							}
							sbLigOut.Append(sLigFic.Substring(LG_RSA_FIX + (iNbUM * LG_INFO_UM)));
							break;
						case "213" :
							sbLigOut.Append(tt_RSA_213(sLigFic));
							break;
						case "214" :
							sbLigOut.Append(tt_RSA_214(sLigFic));
							break;
						case "215" :
							sbLigOut.Append(tt_RSA_215(sLigFic));
							break;
					}

					// Ecriture de la ligne dans le fichier de sortie
					//
					if (sbLigOut.Length > 0) {
						swRttRsa.WriteLine(sbLigOut.ToString());
					}
					// Vider la StringBuilder
					//
					sbLigOut.Remove(0,sbLigOut.Length);
        
				}
				return 0;
			} catch {
				return 2;
			} finally {
				// Both streams are closed on every path, including after return 0, so the output
				// is flushed only here.
				if (swRttRsa != null) {
					swRttRsa.Close();
				}
				if (srRsa != null) {
					srRsa.Close();
				}
			}
		}
	} // Fin de la classe
} // fin du namespace
