/*
 * Supplies the French month names used to label processing periods in the period combo box.
 */
using System;
using System.Windows.Forms;


namespace configuration.format
{
    public class OFmtInterface
    {
        /// <summary>
        /// The order must follow the calendar: CreaPeriode reads entry i+iNbTri-1 as month
        /// i+iNbTri, so with quarters (iNbTri = 3) and i = 0 it shows Mois[2] for month 3.
        /// </summary>
        public static string[] Mois = new String[]{"Janvier", "Février", "Mars", "Avril", "Mai", "Juin", "Juillet", "Aout", "Septembre", "Octobre", "Novembre", "Décembre"};

        public OFmtInterface()
        {
        }
    }
}
