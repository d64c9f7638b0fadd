using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using QUATEVIA.API.PP.UTILS.BD;

namespace QUATEVIA.API.PP.MCO.DATIM
{
    /// <summary>
    /// Kit de références d'une période : un zip qui contient schema.ini (une section par fichier de
    /// table), un fichier texte par table et les règles chiffrées rules.cyp.
    /// </summary>
    public class RefDATIM
    {
        // tables chargées par le dernier import, dans l'ordre de schema.ini
        private readonly List<string> TablesChargees = new List<string>();

        public string ConnectionString { get; set; }
        public string FileName { get; set; }
        public string ReferenceDir { get; set; }

        /// <summary>
        /// Extrait le kit dans ReferenceDir puis importe chaque fichier nommé dans son schema.ini
        /// dans la table du même nom. Un kit absent ou un import en échec lève une exception.
        /// </summary>
        public void ImporterKitRef()
        {
            if (!File.Exists(FileName))
            {
                throw new FileNotFoundException("Kit de références introuvable", FileName);
            }
            Directory.CreateDirectory(ReferenceDir);
            using (ZipArchive zip = ZipFile.OpenRead(FileName))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    if (entry.Name != string.Empty)
                    {
                        entry.ExtractToFile(Path.Combine(ReferenceDir, entry.Name), true);
                    }
                }
            }

            AccesBD oAccesBD = new AccesBD(ConnectionString);
            TablesChargees.Clear();
            foreach (string sLigne in File.ReadAllLines(Path.Combine(ReferenceDir, "schema.ini"), Encoding.Default))
            {
                string sFic = sLigne.Trim();
                if (!sFic.StartsWith("[") || !sFic.EndsWith("]"))
                {
                    continue;
                }
                sFic = sFic.Substring(1, sFic.Length - 2);
                string sTable = Path.GetFileNameWithoutExtension(sFic);
                if (!oAccesBD.ImporterFichier(Path.Combine(ReferenceDir, sFic), sTable, 1))
                {
                    throw new Exception("Importation de la table de référence " + sTable + " impossible");
                }
                TablesChargees.Add(sTable);
            }
        }

        /// <summary>
        /// Un élément XML qui nomme le kit et, pour chaque table chargée, son nombre de lignes relu
        /// dans la base.
        /// </summary>
        public string ReferencesVersionInfo
        {
            get
            {
                AccesBD oAccesBD = new AccesBD(ConnectionString);
                StringBuilder sb = new StringBuilder();
                using (XmlWriter xw = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    xw.WriteStartElement("KITREF");
                    xw.WriteAttributeString("nom", new FileInfo(FileName).Name);
                    foreach (string sTable in TablesChargees)
                    {
                        xw.WriteStartElement("TABLE");
                        xw.WriteAttributeString("nom", sTable);
                        xw.WriteAttributeString("lignes", Convert.ToString(oAccesBD.doREQ_SEL("SELECT COUNT(*) FROM " + sTable)));
                        xw.WriteEndElement();
                    }
                    xw.WriteEndElement();
                }
                return sb.ToString();
            }
        }
    }
}
