/*
 * Dialog that shows the software name and version, read from a new commun.OConfig at construction;
 * its single button, also the accept button, closes it with DialogResult.OK when shown modally.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dalia
{
	/// <summary>
	/// Fenêtre A propos : nom et version du logiciel, lus dans les paramètres de l'application
	/// </summary>
	public class Apropos : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labLogiciel;
		private System.Windows.Forms.Button btOK;

		public Apropos()
		{
			InitializeComponent();
			commun.OConfig OConf = new commun.OConfig();
			this.labLogiciel.Text = OConf.RenvoiNomLogiciel() + Environment.NewLine + "Version " + OConf.RenvoiVersionLogiciel();
			this.Text = "A propos de " + OConf.RenvoiNomLogiciel();
		}

		private void InitializeComponent()
		{
			this.labLogiciel = new System.Windows.Forms.Label();
			this.btOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labLogiciel
			// 
			this.labLogiciel.BackColor = System.Drawing.Color.NavajoWhite;
			this.labLogiciel.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.labLogiciel.Location = new System.Drawing.Point(8, 8);
			this.labLogiciel.Name = "labLogiciel";
			this.labLogiciel.Size = new System.Drawing.Size(264, 56);
			this.labLogiciel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// btOK
			// 
			this.btOK.BackColor = System.Drawing.Color.PapayaWhip;
			this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btOK.Location = new System.Drawing.Point(96, 72);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(88, 23);
			this.btOK.TabIndex = 0;
			this.btOK.Text = "OK";
			// 
			// Apropos
			// 
			this.AcceptButton = this.btOK;
			this.BackColor = System.Drawing.Color.AntiqueWhite;
			this.ClientSize = new System.Drawing.Size(280, 104);
			this.Controls.Add(this.labLogiciel);
			this.Controls.Add(this.btOK);
			this.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Apropos";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
	}
}
