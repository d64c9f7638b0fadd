// C#
#pragma warning disable 1591
namespace FICDATIM
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using commun;
    using REQDATIM;
    /// <summary>
    /// Description résumée de OFichiersXml.
    /// </summary>
    public class OFichiersXml
    {
        // Propriétés.
        public ORequetes ORes;
        public string sFicResulDatim, sFicSignRef;
        // Variables internes.
        private string sFicConfRef;
        public OConfig OConfigur;

        /// <summary>
        /// Paths are built from the configuration's directories, so OConfigur must be set first;
        /// the ORequetes instance is opened on the configured database file and is shared by every
        /// later call.
        /// </summary>
        public OFichiersXml(OConfig OConfCurr)
        {
            // Récupère l'environnement particulier.
            OConfigur = OConfCurr;
            // Initialise les chemins des fichiers.
            sFicConfRef = OConfigur.sDirFmt + @"\config_ref.xml";
            sFicResulDatim = OConfigur.sDirResFmtP1 + @"\module_datim.xml";
            sFicSignRef = OConfigur.sDirResFmtP1 + @"\fic_signref.xml";
            ORes = new ORequetes(OConfigur.sFicBd);
        }
        /// <summary>
        /// Hands out the result path only once a file exists there, typically after
        /// CreaFicResulDatim has run; otherwise it throws, so callers cannot pick up a result that
        /// was never produced or was cut short.
        /// </summary>
        public string FicResulDatim
        {
            get
            {
                if (!File.Exists(sFicResulDatim))
                {
                    throw new Exception("Pas de fichier de résultat en cours ou traitement interrompu");
                }
                else
                {
                    return sFicResulDatim;
                }
            }
        }
        /// <summary>
        /// Overwrites the result file with a DALIA root holding a PARAMTRAIT element, then the
        /// result DataSet's XML, then a SCORES block; with ServSSR and ServPsy true and ServLgSej
        /// false, PARAMTRAIT gets two SERV children, SSR then psychiatrie.
        /// </summary>
        public void CreaFicResulDatim(string sFiness, string sTrimLib, string sAnnee, string sTypEtab,
                                      bool ServSSR, bool ServLgSej, bool ServPsy)
        {
            FileInfo fic = new FileInfo(sFicResulDatim);
            StringBuilder builder = new StringBuilder();
            StreamWriter wfic;

            // Date and time come from the current culture's short formats, so their text differs
            // between machines.
            builder.Append("<PARAMTRAIT date=\"" + DateTime.Now.ToShortDateString() + "\" heure=\"" +
                             DateTime.Now.ToShortTimeString() + "\" finess=\"" + sFiness + "\" trimlib=\"" +
                             sTrimLib + "\" annee=\"" + sAnnee + "\" catetab=\"" + sTypEtab + "\">");
            if (ServSSR)
                builder.Append("<SERV>SSR</SERV>");
            if (ServLgSej)
                builder.Append("<SERV>long séjour</SERV>");
            if (ServPsy)
                builder.Append("<SERV>psychiatrie</SERV>");

            builder.Append("</PARAMTRAIT>");

            // Ouvre le fichier en écriture.
            wfic = new StreamWriter(fic.FullName, false, System.Text.Encoding.Default);
            try
            {
                // The declared encoding name is read from the same Encoding.Default the writer
                // uses, so the declaration matches the bytes actually written.
                wfic.WriteLine("<?xml version=" + '"' + "1.0" + '"' + " encoding=" + '"' + System.Text.Encoding.Default.WebName + '"' + "?>");
                wfic.WriteLine("<?xml:stylesheet href=" + '"' + @"..\module_datim.xsl" + '"' + " type=" + '"' + "text/xsl" + '"' + "?>");
                wfic.WriteLine("<DALIA>");
                wfic.WriteLine(builder.ToString());
                // GetXml returns the whole DataSet as an XML fragment; Write is used because the
                // fragment is inserted as is before SCORES.
                wfic.Write(ORes.ODSResDatim.GetXml());
                wfic.WriteLine("<SCORES>");
                wfic.WriteLine("<Q1>{0}</Q1>", ORes.sScoreQ1);
                wfic.WriteLine("<Q2>{0}</Q2>", ORes.sScoreQ2);
                wfic.WriteLine("</SCORES>");
                wfic.WriteLine("</DALIA>");
            }
            finally
            {
                // Closing in finally releases the file even when a write throws, though the file
                // may then hold partial XML.
                wfic.Close();
            }
            builder.Remove(0, builder.Length);
        }
        /// <summary>
        /// Delegates to ORequetes, passing both result directories and the input file.
        /// </summary>
        public void CreaFicTestDatim(string sFicEntree)
        {
            ORes.RenvoiDSResSejDATIM(OConfigur.sDirResFmtP1, OConfigur.sDirResP1, sFicEntree);
        }
        /// <summary>
        /// Overwrites the signature file with a declaration, a stylesheet instruction and then sXml
        /// exactly as given.
        /// </summary>
        public void CreaFicSignKitRef(string sXml)
        {
            FileInfo fic = new FileInfo(sFicSignRef);
            StreamWriter wfic;
            // Ouvre le fichier en écriture.
            wfic = new StreamWriter(fic.FullName, false, System.Text.Encoding.Default);
            wfic.WriteLine("<?xml version=" + '"' + "1.0" + '"' + " encoding=" + '"' + "ISO-8859-1" + '"' + "?>");
            wfic.WriteLine("<?xml:stylesheet href=" + '"' + @"..\sign_ref.xsl" + '"' + " type=" + '"' + "text/xsl" + '"' + "?>");
            wfic.WriteLine(sXml);
            wfic.Close();
        }
        /// <summary>
        /// Streams the configuration file and walks the REF, then ANNEE, then TRIMESTRE path that
        /// matches the arguments, returning the text of the first VERSION reached, or an empty
        /// string when nothing matches.
        /// </summary>
        public string RenvoiParamConfig(string sTrim, string sAnnee, string sStat, string sParam)
        {
            string sRetour = "";

            XmlTextReader xrd = new XmlTextReader(sFicConfRef);
            // With no resolver, external DTDs or entities referenced by the file are not fetched.
            xrd.XmlResolver = null;

            // Scanning stops at end of file or once a non-empty value is found; an empty VERSION
            // text keeps it going.
            while(!xrd.EOF && sRetour == "")
            {
                if(xrd.Read())
                {
                    switch(xrd.Name)
                    {
                        case "REF":
                            // A match steps into the element's children; a mismatch skips the
                            // whole subtree, so its nested elements are never examined.
                            if(String.Compare(xrd.GetAttribute("statut"), sStat) == 0)
                                xrd.Read();
                            else
                                xrd.Skip();
                            break;

                        case "ANNEE":
                            if(String.Compare(xrd.GetAttribute("valeur"), sAnnee) == 0)
                                xrd.Read();
                            else
                                xrd.Skip();
                            break;

                        case "TRIMESTRE":
                            if(String.Compare(xrd.GetAttribute("valeur"), sTrim) == 0)
                                xrd.Read();
                            else
                                xrd.Skip();
                            break;

                        case "VERSION":
                            // Here xrd.Name is always VERSION, so a value is returned only when
                            // sParam equals VERSION.
                            if(String.Compare(xrd.Name, sParam) == 0)
                            {
                                xrd.Read();
                                // After Read, the reader sits on the node following the start tag,
                                // normally its text content.
                                sRetour = xrd.Value;
                            }
                            break;

                        default:
                            sRetour = "";
                            break;
                    }
                }
            }
            xrd.Close();

            return(sRetour);
        }
    }
}
