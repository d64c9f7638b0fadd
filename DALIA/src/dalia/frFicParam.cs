/*
 * Edits two paths, the RSF file and the medical-units file. Assigning OConfCurr loads both from
 * the configuration's ini file into the text boxes, and each Parcourir button fills its own box
 * through the one shared open-file dialog. OK writes the trimmed boxes back and closes with
 * DialogResult.OK. Annuler closes with Cancel and writes nothing. The caller then reads sFicRSF
 * and sFicUM.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Ini;

namespace dalia
{
	/// <summary>
	/// Choix des fichiers de RSF et d'unités médicales remis au logiciel d'anonymisation des
	/// établissements ex-OQN ; ils sont gardés dans le fichier ini, section AGRAF.
	/// </summary>
	public class frFicParam : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox gbFicAno;
		private System.Windows.Forms.Label labRSF;
		private System.Windows.Forms.Label labUM;
		private System.Windows.Forms.TextBox tbRSF;
		private System.Windows.Forms.TextBox tbUM;
		private System.Windows.Forms.Button btParcRSF;
		private System.Windows.Forms.Button btParcUM;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.Button btAnnul;
		private System.Windows.Forms.OpenFileDialog ofdFic;

		private commun.OConfig ConfCurr = null;
		private string Statut;

		public frFicParam(string sStatut)
		{
			// Statut has to be set before InitializeComponent, which builds the window title from
			// it; a null Statut would leave the title ending in "(statut )".
			this.Statut = sStatut;
			InitializeComponent();
		}

		/// <summary>
		/// Configuration courante : les fichiers déjà choisis sont relus dans son fichier ini
		/// </summary>
		public commun.OConfig OConfCurr
		{
			get {return ConfCurr;}
			// btOK_Click reads ConfCurr.sFicIni, so this property has to be assigned before the
			// user can press OK.
			set
			{
				ConfCurr = value;
				IniFile OIni = new IniFile(ConfCurr.sFicIni);
				this.tbRSF.Text = OIni.IniReadValue("AGRAF", "RSF");
				this.tbUM.Text = OIni.IniReadValue("AGRAF", "UM");
			}
		}

		/// <summary>
		/// Fichier de RSF choisi
		/// </summary>
		public string sFicRSF
		{
			get {return this.tbRSF.Text.Trim();}
		}

		/// <summary>
		/// Fichier d'unités médicales choisi
		/// </summary>
		public string sFicUM
		{
			get {return this.tbUM.Text.Trim();}
		}

		private void InitializeComponent()
		{
			this.gbFicAno = new System.Windows.Forms.GroupBox();
			this.labRSF = new System.Windows.Forms.Label();
			this.labUM = new System.Windows.Forms.Label();
			this.tbRSF = new System.Windows.Forms.TextBox();
			this.tbUM = new System.Windows.Forms.TextBox();
			this.btParcRSF = new System.Windows.Forms.Button();
			this.btParcUM = new System.Windows.Forms.Button();
			this.btOK = new System.Windows.Forms.Button();
			this.btAnnul = new System.Windows.Forms.Button();
			this.ofdFic = new System.Windows.Forms.OpenFileDialog();
			this.gbFicAno.SuspendLayout();
			this.SuspendLayout();
			// 
			// gbFicAno
			// 
			this.gbFicAno.BackColor = System.Drawing.Color.NavajoWhite;
			this.gbFicAno.Controls.Add(this.labRSF);
			this.gbFicAno.Controls.Add(this.tbRSF);
			this.gbFicAno.Controls.Add(this.btParcRSF);
			this.gbFicAno.Controls.Add(this.labUM);
			this.gbFicAno.Controls.Add(this.tbUM);
			this.gbFicAno.Controls.Add(this.btParcUM);
			this.gbFicAno.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.gbFicAno.Location = new System.Drawing.Point(8, 8);
			this.gbFicAno.Name = "gbFicAno";
			this.gbFicAno.Size = new System.Drawing.Size(544, 136);
			this.gbFicAno.TabIndex = 0;
			this.gbFicAno.TabStop = false;
			this.gbFicAno.Text = "Fichiers de traitement pour anonymisation :";
			// 
			// labRSF
			// 
			this.labRSF.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.labRSF.Location = new System.Drawing.Point(16, 28);
			this.labRSF.Name = "labRSF";
			this.labRSF.Size = new System.Drawing.Size(416, 18);
			this.labRSF.Text = "Fichier de RSF :";
			// 
			// tbRSF
			// 
			this.tbRSF.BackColor = System.Drawing.SystemColors.HighlightText;
			this.tbRSF.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.tbRSF.Location = new System.Drawing.Point(16, 48);
			this.tbRSF.Name = "tbRSF";
			this.tbRSF.Size = new System.Drawing.Size(416, 22);
			this.tbRSF.TabIndex = 0;
			// 
			// btParcRSF
			// 
			this.btParcRSF.BackColor = System.Drawing.Color.BlanchedAlmond;
			this.btParcRSF.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.btParcRSF.Location = new System.Drawing.Point(448, 48);
			this.btParcRSF.Name = "btParcRSF";
			this.btParcRSF.Size = new System.Drawing.Size(80, 23);
			this.btParcRSF.TabIndex = 1;
			this.btParcRSF.Text = "Parcourir";
			this.btParcRSF.Click += new System.EventHandler(this.btParcRSF_Click);
			// 
			// labUM
			// 
			this.labUM.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.labUM.Location = new System.Drawing.Point(16, 80);
			this.labUM.Name = "labUM";
			this.labUM.Size = new System.Drawing.Size(416, 18);
			this.labUM.Text = "Fichier d'unités médicales :";
			// 
			// tbUM
			// 
			this.tbUM.BackColor = System.Drawing.SystemColors.HighlightText;
			this.tbUM.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.tbUM.Location = new System.Drawing.Point(16, 100);
			this.tbUM.Name = "tbUM";
			this.tbUM.Size = new System.Drawing.Size(416, 22);
			this.tbUM.TabIndex = 2;
			// 
			// btParcUM
			// 
			this.btParcUM.BackColor = System.Drawing.Color.BlanchedAlmond;
			this.btParcUM.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.btParcUM.Location = new System.Drawing.Point(448, 100);
			this.btParcUM.Name = "btParcUM";
			this.btParcUM.Size = new System.Drawing.Size(80, 23);
			this.btParcUM.TabIndex = 3;
			this.btParcUM.Text = "Parcourir";
			this.btParcUM.Click += new System.EventHandler(this.btParcUM_Click);
			// 
			// btOK
			// 
			this.btOK.BackColor = System.Drawing.Color.PapayaWhip;
			this.btOK.Location = new System.Drawing.Point(344, 152);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(100, 23);
			this.btOK.TabIndex = 4;
			this.btOK.Text = "OK";
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			// 
			// btAnnul
			// 
			this.btAnnul.BackColor = System.Drawing.Color.PapayaWhip;
			this.btAnnul.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btAnnul.Location = new System.Drawing.Point(452, 152);
			this.btAnnul.Name = "btAnnul";
			this.btAnnul.Size = new System.Drawing.Size(100, 23);
			this.btAnnul.TabIndex = 5;
			this.btAnnul.Text = "Annuler";
			// 
			// ofdFic
			// 
			this.ofdFic.Filter = "All Files (*.*)|*.*";
			// 
			// frFicParam
			// 
			this.AcceptButton = this.btOK;
			this.CancelButton = this.btAnnul;
			this.BackColor = System.Drawing.Color.AntiqueWhite;
			this.ClientSize = new System.Drawing.Size(560, 184);
			this.Controls.Add(this.gbFicAno);
			this.Controls.Add(this.btOK);
			this.Controls.Add(this.btAnnul);
			this.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frFicParam";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Fichiers de traitement pour anonymisation (statut " + this.Statut + ")";
			this.gbFicAno.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private void ChoisirFichier(TextBox tbFic, string sTitre)
		{
			this.ofdFic.Title = sTitre;
			if (this.ofdFic.ShowDialog(this) == DialogResult.OK)
			{
				tbFic.Text = this.ofdFic.FileName;
			}
		}

		private void btParcRSF_Click(object sender, System.EventArgs e)
		{
			ChoisirFichier(this.tbRSF, "Fichier de RSF");
		}

		private void btParcUM_Click(object sender, System.EventArgs e)
		{
			ChoisirFichier(this.tbUM, "Fichier d'unités médicales");
		}

		/// <summary>
		/// Les fichiers choisis sont gardés dans le fichier ini pour les prochains lancements
		/// </summary>
		private void btOK_Click(object sender, System.EventArgs e)
		{
			IniFile OIni = new IniFile(ConfCurr.sFicIni);
			OIni.IniWriteValue("AGRAF", "RSF", this.sFicRSF);
			OIni.IniWriteValue("AGRAF", "UM", this.sFicUM);
			// btOK has no DialogResult of its own, so setting it here is what closes a modal
			// dialog, and only after both keys are written.
			this.DialogResult = DialogResult.OK;
		}
	}
}
