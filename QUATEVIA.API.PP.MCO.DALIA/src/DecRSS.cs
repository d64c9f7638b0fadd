using System;
using System.IO;
using System.Text;

namespace QUATEVIA.API.PP.MCO.DALIA
{
    public class DecRSS
    {
        private string NomFicRSS;
        private string RepSor;

        public DecRSS()
        {
            RepSor = string.Empty;
            NomFicRSS = string.Empty;
        }

        /// <summary>
        /// Méthode permettant de décomposer un RSS en 3 fichiers CSV distincts
        /// </summary>
        public void DecouperRSS(string VersionRSS)
        {
            int LongPartieFixe;     //Longueur de la partie fixe du RSS
            int LongBlocDas;        //Longueur d'un bloc DAS
            int LongCleRSS;         //Longueur de la clé du RSS
            int LongBlocAct;        //Longueur d'un bloc ACT
            int LongDetActe;        //Longueur du détail d'un acte
            int PosCleRSS;          //Position de la clé du RSS
            int PosBlocVersion;     //Position du bloc Version du RSS
            int LongBlocVersion;    //Longueur du bloc Version du RSS
            int PosNombreDAS;       //Position du nb DAS
            int PosNombreOActes;    //Position du nb d'actes oubliés
            int PosNombreActes;     //Position du nb d'actes

            // Any version other than "111" uses the later layout, whose longer key moves the
            // counts and the end of the fixed part 22 characters further.
            if (VersionRSS == "111")
            {
                LongPartieFixe = 143;
                LongBlocDas = 8;
                LongCleRSS = 7;
                LongBlocAct = 26;
                LongDetActe = 8;
                PosCleRSS = 27;
                PosBlocVersion = 9;
                LongBlocVersion = 3;
                PosNombreDAS = 103;
                PosNombreOActes = 105;
                PosNombreActes = 107;
            }
            else
            {
                LongPartieFixe = 165;
                LongBlocDas = 8;
                LongCleRSS = 20;
                LongBlocAct = 26;
                LongDetActe = 8;
                PosCleRSS = 27;
                PosBlocVersion = 9;
                LongBlocVersion = 3;
                PosNombreDAS = 125;
                PosNombreOActes = 127;
                PosNombreActes = 129;
            }

            // Both paths are checked before any output file is created or truncated.
            if (!File.Exists(FileToProcess))
            {
                throw new FileNotFoundException("Fichier de RSS introuvable !");
            }
            if (!Directory.Exists(ResultDir))
            {
                throw new DirectoryNotFoundException("Dossier résultat introuvable !");
            }

            // The reader and the writers are closed whatever happens while reading, so the outputs
            // written so far are flushed and no file stays locked.
            var FicRSS = new StreamReader(FileToProcess, Encoding.Default);
            StreamWriter TxtFicRSS = new StreamWriter(ResultDir + "\\rss_fix.txt", false, Encoding.Default);
            StreamWriter TxtFicDAS = new StreamWriter(ResultDir + "\\rss_das.txt", false, Encoding.Default);
            StreamWriter TxtFicAct = new StreamWriter(ResultDir + "\\rss_act.txt", false, Encoding.Default);
            String Ligne = String.Empty;
            // Initial key is only there to differ from the first real key, so the first matching
            // line always resets Ind to 1.
            String CleRSS = "#$#$$$$";
            int Ind = 1;

            try
            {
                while ((Ligne = FicRSS.ReadLine()) != null)
                {
                    // Shorter lines are skipped silently, since the fixed part would not fit.
                    if (Ligne.Length >= LongPartieFixe)
                    {
                        // Lines from another format version are ignored, so a file mixing versions
                        // only yields the records of the requested one.
                        if (String.Compare(Ligne, PosBlocVersion, VersionRSS, 0, LongBlocVersion) == 0)
                        {
                            // Consecutive lines sharing the same key are numbered 1, 2, 3...; a new
                            // key restarts at 1. Only adjacent lines are grouped, so the input must be
                            // sorted by key.
                            if (String.Compare(Ligne, PosCleRSS, CleRSS, 0, LongCleRSS) != 0)
                            {
                                Ind = 1;
                                CleRSS = Ligne.Substring(PosCleRSS, LongCleRSS);
                            }
                            else
                            {
                                Ind = Ind + 1;
                            }

                            // Lines beyond the 25th for one key are skipped in all three outputs, but
                            // still counted, so the numbering of the key stays consistent.
                            if (Ind <= 25)
                            {
                                //Ecriture de la partie fixe du RSS
                                TxtFicRSS.WriteLine("{0}{1}", Ind.ToString().PadLeft(2, '0'), Ligne.Substring(0, LongPartieFixe));

                                //Détails des DAS
                                int nbreDas = 0;
                                // A non-numeric count gives 0, so the line still gets its fixed part
                                // written but no diagnosis lines.
                                try
                                {
                                    nbreDas = Convert.ToInt32(Ligne.Substring(PosNombreDAS, 2));
                                }
                                catch
                                {
                                    nbreDas = 0;
                                }

                                for (int i = 0; i < nbreDas; i++)
                                {
                                    // Diagnosis blocks follow the fixed part directly, 8 characters
                                    // each, of which only the first 6 are kept.
                                    TxtFicDAS.WriteLine("{0}{1}{2}{3}", CleRSS, Ind.ToString().PadLeft(2, '0'), (i + 1).ToString().PadLeft(2, '0'), Ligne.Substring(LongPartieFixe + i * LongBlocDas, 6));
                                }

                                //Détails des Actes
                                int nbreActeOubli = 0;
                                try
                                {
                                    nbreActeOubli = Convert.ToInt32(Ligne.Substring(PosNombreOActes, 2));
                                }
                                catch
                                {
                                    nbreActeOubli = 0;
                                }
                                int nbreActe = 0;
                                try
                                {
                                    nbreActe = Convert.ToInt32(Ligne.Substring(PosNombreActes, 2));
                                }
                                catch
                                {
                                    nbreActe = 0;
                                }

                                String detActe = string.Empty;
                                for (int i = 0; i < nbreActe; i++)
                                {
                                    // Offset skips the fixed part, then all diagnosis and
                                    // forgotten-act blocks (both counted at the 8-character diagnosis
                                    // block size), then i act blocks of 26, then 8 more. Example with
                                    // "111", 2 diagnoses, 1 forgotten act, second act: 143 + 3*8 + 26
                                    // + 8 = 201. A line too short for this offset throws and ends the
                                    // whole run.
                                    detActe = Ligne.Substring(LongPartieFixe + (nbreActeOubli + nbreDas) * LongBlocDas + i * LongBlocAct + 8, LongDetActe);
                                    // The 8-character act detail is written as its first 7 characters,
                                    // a slash, then the last one.
                                    TxtFicAct.WriteLine("{0}{1}{2}{3}/{4}", CleRSS, Ind.ToString().PadLeft(2, '0'), (i + 1).ToString().PadLeft(2, '0'), detActe.Substring(0, 7), detActe.Substring(7, 1));
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                TxtFicAct.Close();
                TxtFicDAS.Close();
                TxtFicRSS.Close();
                FicRSS.Close();
            }
        }

        /// <summary>
        /// Permet de définir ou d'obtenir le nom du fichier de RSS d'entrée
        /// </summary>
        public string FileToProcess
        {
            get
            {
                return NomFicRSS;
            }
            set
            {
                NomFicRSS = value;
            }
        }

        /// <summary>
        /// Permet de définir ou d'obtenir le chemin d'accès du répertoire où seront enregistrés les fichiers CSV d'information des RSS
        /// </summary>
        public string ResultDir
        {
            get
            {
                return RepSor;
            }
            set
            {
                RepSor = value;
            }
        }
    }

    public class DecRSSException : Exception
    {
        public DecRSSException()
            : base()
        {
        }

        public DecRSSException(string message)
            : base(message)
        {
        }

        public DecRSSException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
