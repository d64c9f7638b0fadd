/*
 * Declares an empty public class with no members or behaviour.
 */
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows.Forms;
using QUATEVIA.API;
namespace NOMNAMESPACE
{
    public class NOMCLASSE
    {
    }
}
