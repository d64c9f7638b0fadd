using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows.Forms;
using QUATEVIA.API;
using QUATEVIA.API.PP.DATIM.RSS.Crypt;
using QUATEVIAUtils;
using QUATEVIAStructures;
using QUATEVIAExceptions;
namespace NOMNAMESPACE
{
    /// <summary>
    /// Empty class with no members.
    /// </summary>
    public class NOMCLASSE
    {
    }
}
