namespace CronDesigner.LocalControls
{
	partial class ListEdition
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private bListEtiquette listeAvecBouton1;
		private System.Windows.Forms.Timer timer1;
		private VegaControl.Templates.VButtonTemplate vAnnulation;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Code généré par le Concepteur de composants

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.listeAvecBouton1 = new CronDesigner.LocalControls.bListEtiquette();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.vAnnulation = new VegaControl.Templates.VButtonTemplate();
			this.SuspendLayout();
			// 
			// listeAvecBouton1
			// 
			this.listeAvecBouton1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.listeAvecBouton1.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
			this.listeAvecBouton1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
			this.listeAvecBouton1.BClone = null;
			this.listeAvecBouton1.BCreer = null;
			this.listeAvecBouton1.BModifier = null;
			this.listeAvecBouton1.BSelect = null;
			this.listeAvecBouton1.BSupprimer = null;
			this.listeAvecBouton1.ColorDisable = System.Drawing.SystemColors.GrayText;
			this.listeAvecBouton1.ColorFondTotal = System.Drawing.SystemColors.Window;
			this.listeAvecBouton1.ColorGrille = System.Drawing.Color.LightGray;
			this.listeAvecBouton1.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(238)))), ((int)(((byte)(249)))));
			this.listeAvecBouton1.ColorSelectContour = System.Drawing.SystemColors.Highlight;
			this.listeAvecBouton1.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(160)))), ((int)(((byte)(208)))), ((int)(((byte)(246)))));
			this.listeAvecBouton1.ColorTotal = System.Drawing.SystemColors.WindowText;
			this.listeAvecBouton1.FenetrePop = false;
			this.listeAvecBouton1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
			this.listeAvecBouton1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
			this.listeAvecBouton1.isRGPD = false;
			this.listeAvecBouton1.Location = new System.Drawing.Point(12, 12);
			this.listeAvecBouton1.Metro = false;
			this.listeAvecBouton1.MultiSelect = true;
			this.listeAvecBouton1.Name = "listeAvecBouton1";
			this.listeAvecBouton1.SelectNiveauTree = 0;
			this.listeAvecBouton1.Size = new System.Drawing.Size(633, 484);
			this.listeAvecBouton1.TabIndex = 1;
			this.listeAvecBouton1.TailleHeader = 20;
			this.listeAvecBouton1.Tailleligne = 18;
			this.listeAvecBouton1.TailleSupHeader = 20;
			this.listeAvecBouton1.Text = "listeAvecBouton1";
			this.vToolTip.SetToolTip(this.listeAvecBouton1, "");
			this.listeAvecBouton1.TreeColumn = null;
			this.listeAvecBouton1.TypeFormSaisie = "";
			this.listeAvecBouton1.SelectedIndexChanged += new Listes.BListView.PSelectedIndexChanged(this.listeAvecBouton1_SelectedIndexChanged);
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 10000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// vAnnulation
			// 
			this.vAnnulation.ButtonTemplate = VegaControl.Templates.VButtonTemplateType.validationAnnulationPropertyDesign;
			this.vAnnulation.Enabled = false;
			this.vAnnulation.Location = new System.Drawing.Point(570, 507);
			this.vAnnulation.Name = "vAnnulation";
			this.vAnnulation.TabIndex = 2;
			this.vToolTip.SetToolTip(this.vAnnulation, "");
			this.vAnnulation.UseVisualStyleBackColor = true;
			this.vAnnulation.Click += new System.EventHandler(this.vAnnulation_Click);
			// 
			// ListEdition
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(657, 541);
			this.ControlBox = false;
			this.Controls.Add(this.vAnnulation);
			this.Controls.Add(this.listeAvecBouton1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ListEdition";
			this.ShowIcon = false;
			this.Text = "Liste d\'éditions";
			this.vToolTip.SetToolTip(this, "");
			this.ResumeLayout(false);
		}

		#endregion
	}
}
