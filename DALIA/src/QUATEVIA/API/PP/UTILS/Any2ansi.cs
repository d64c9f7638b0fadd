using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace QUATEVIA.API.PP.UTILS
{
    /// <summary>
    /// Réécrit un fichier en texte ANSI propre : sans marque d'ordre des octets, sans caractères de
    /// contrôle autres que les fins de ligne, sans marque de fin de fichier, avec des fins de ligne
    /// Windows. Les lignes hors des bornes de longueur sont écartées.
    /// </summary>
    public class Any2ansi
    {
        /// <summary>
        /// Lève une exception quand l'entrée ne peut être lue. Les compteurs rendent les octets lus,
        /// les octets écrits et les lignes écrites ; bLog demande le journal des lignes écartées.
        /// </summary>
        public void any2ansi(string sFicEntree, string sFicSortie, string sFicLog, bool bLog, int iMinCarLigne, int iMaxCarLigne,
                             ref long lOctetsLus, ref long lOctetsEcrits, ref long lLignes)
        {
            byte[] tOctets = File.ReadAllBytes(sFicEntree);
            lOctetsLus = tOctets.Length;
            lOctetsEcrits = 0;
            lLignes = 0;
            int iDebut = (tOctets.Length >= 3 && tOctets[0] == 0xEF && tOctets[1] == 0xBB && tOctets[2] == 0xBF) ? 3 : 0;

            StreamWriter swLog = bLog ? new StreamWriter(sFicLog, false, Encoding.Default) : null;
            FileStream fsSortie = new FileStream(sFicSortie, FileMode.Create, FileAccess.Write);
            try
            {
                List<byte> lLigne = new List<byte>();
                int iNumLigne = 0;
                for (int i = iDebut; i <= tOctets.Length; i++)
                {
                    byte b = i < tOctets.Length ? tOctets[i] : (byte)'\n';
                    if (b == '\r' || b == '\n')
                    {
                        // CR LF ends one line, not two; the end of the file ends the last line
                        if ((b == '\n' && i > iDebut && i < tOctets.Length && tOctets[i - 1] == '\r') || (i == tOctets.Length && lLigne.Count == 0))
                        {
                            continue;
                        }
                        iNumLigne++;
                        if (lLigne.Count < iMinCarLigne || lLigne.Count > iMaxCarLigne)
                        {
                            if (swLog != null)
                            {
                                swLog.WriteLine("[LONGUEUR INCORRECTE];ligne {0};{1} caractères;{2}", iNumLigne, lLigne.Count, Encoding.Default.GetString(lLigne.ToArray()));
                            }
                        }
                        else
                        {
                            lLigne.Add((byte)'\r');
                            lLigne.Add((byte)'\n');
                            fsSortie.Write(lLigne.ToArray(), 0, lLigne.Count);
                            lOctetsEcrits += lLigne.Count;
                            lLignes++;
                        }
                        lLigne.Clear();
                    }
                    else if (b >= 0x20 && b != 0x7F)
                    {
                        lLigne.Add(b);
                    }
                }
            }
            finally
            {
                fsSortie.Close();
                if (swLog != null)
                {
                    swLog.Close();
                }
            }
        }
    }
}
