using System;
using System.Data;
using System.Data.OleDb;

namespace QUATEVIA.API.PP.UTILS.BD
{
    /// <summary>
    /// Description résumée de AccesBD.
    /// </summary>
    public class AccesBD
    {
        #region proprietes de la classe
        /// <summary>
        /// The connection string of this instance.
        /// </summary>
        private string sConnectionBase;
        #endregion
        #region constructeur
        /// <summary>
        /// Constructeur de la classe
        /// </summary>
        /// <param name="sCnxString"></param>
        public AccesBD(string sCnxString)
        {
            sConnectionBase = sCnxString;
        }

        #endregion
        #region methodes

        public DataSet doREQ_SEL_DS(String sRequete, String sNomTable)
        {
            OleDbDataAdapter da = new OleDbDataAdapter(sRequete, sConnectionBase);
            DataSet ds = new DataSet();
            try
            {
                // The adapter opens and closes the connection itself during Fill.
                da.Fill(ds, sNomTable);
                return ds;
            }
            finally
            {
                da.Dispose();
            }
        }
        /// <summary>
        /// Méthode qui permet d'éxecuter une requête dont on attend un résultat de la part
        /// de la bd en terme d'une datatable
        /// </summary>
        /// <param name="sRequete"></param>
        /// <param name="sNomTable"></param>
        /// <returns></returns>
        public DataTable doREQ_SEL_DT(String sRequete, String sNomTable)
        {
            OleDbDataAdapter da = new OleDbDataAdapter(sRequete, sConnectionBase);
            DataSet ds = new DataSet();
            try
            {
                da.Fill(ds, sNomTable);
                // Returns null if no table of that name was filled.
                return ds.Tables[sNomTable];
            }
            finally
            {
                da.Dispose();
            }
        }
        /// <summary>
        /// Méthode qui permet d'exécuter une requête dont on ne veut pas de résultat
        /// </summary>
        /// <param name="sRequete"></param>
        /// <returns></returns>
        public bool doREQ_ACT(String sRequete)
        {
            OleDbConnection CnxBase = new OleDbConnection(sConnectionBase);
            OleDbCommand CmdBase = new OleDbCommand(sRequete, CnxBase);
            try
            {
                // Zero means no timeout; a long statement blocks the caller indefinitely.
                CmdBase.CommandTimeout = 0;
                CnxBase.Open();
                CmdBase.ExecuteNonQuery();
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                CmdBase.Dispose();
                CnxBase.Close();
            }
        }
        /// <summary>
        /// Méthode qui permet d'éxecuter une requête dont on attend un résultat 
        /// </summary>
        /// <param name="sRequete"></param>
        /// <returns></returns>
        public virtual object doREQ_SEL(String sRequete)
        {
            OleDbConnection CnxBase = new OleDbConnection(sConnectionBase);
            OleDbCommand CmdBase = new OleDbCommand(sRequete, CnxBase);

            try
            {
                CmdBase.CommandTimeout = 0;
                CnxBase.Open();
                return CmdBase.ExecuteScalar();
            }
            catch
            {
                return null;
            }
            finally
            {
                CmdBase.Dispose();
                CnxBase.Close();
            }
        }
        /// <summary>
        /// Méthode permettant d'importer un fichier txt dans la bd en utilisant
        /// la méthode ligne / colonne
        /// </summary>
        /// <param name="sNomFichier"></param>
        /// <param name="sNomTable"></param>
        /// <returns></returns>
        public bool ImporterFichier(String sNomFichier, String sNomTable, int iTypBD)
        {
            //initialisation de la requête
            string sRequete = "";
            //on rcupère le nom du fichier français à venir importer à partir du pathname byte du fichier
            System.IO.FileInfo ofic = new System.IO.FileInfo(sNomFichier);
            switch (iTypBD)
            {
                case 1:
                    // Type 1 reads the file through the Jet text driver with no header row; type 2
                    // builds an OPENROWSET statement on the server side.
                    sRequete = "SELECT * INTO " + sNomTable + " FROM [Text;Database=" + ofic.DirectoryName + ";HDR=no;FMT=Delimited].[" + ofic.Name + "]";
                    break;
                case 2:
                    sRequete = "SELECT * INTO " + sNomTable + " FROM OPENROWSET('Microsoft.Jet.OLEDB.4.0','Text;Database=" + ofic.DirectoryName + ";','SELECT * FROM " + ofic.Name + "')";
                    break;
                default:
                    return false;
            }
            // The existing table is dropped first; its failure (table absent) is ignored through
            // the false return.
            doREQ_ACT("DROP TABLE " + sNomTable);
            return doREQ_ACT(sRequete);
        }
        #endregion
    }
}
