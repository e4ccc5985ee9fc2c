/*
 * Shows the jobs in the label print queue and reloads them from the server when the form loads,
 * every two seconds from the timer and when the refresh button is clicked. Each of these paths
 * calls Rafraichir. Rafraichir passes a query to LienSGBDM.SGBDM.Action, then fills the
 * bListFileImpression grid and the summary label from the result, or writes the error text to the
 * label. The _RafraichissementEnCours flag, guarded by a lock on the form, keeps a second refresh
 * from starting until the current one has reported back through either delegate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using DesignProgress;
using LoadResources;
using VegaControl;
using solsaVex.Impression;

namespace CronDesigner.LocalControls
{
	/// <summary>
	/// File d'impression (etiquettes etc.) lue sur le serveur et rafraichie periodiquement.
	/// </summary>
	public class FileImpressionViewer : VForm
	{
		private bListFileImpression bListeFile;
		private IContainer components;
		private Timer timerRafraichir;
		private VButton vBoutonRafraichir;
		private VLabel vLabelResume;

		private bool _RafraichissementEnCours;

		public FileImpressionViewer()
		{
			InitializeComponent();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Rafraichir();
		}

		private void Rafraichir()
		{
			lock(this)
			{
				// A tick or click that arrives while the previous request is still pending is
				// dropped, not queued.
				if(_RafraichissementEnCours)
				{
					return;
				}
				_RafraichissementEnCours = true;
			}
			List<EtatFileImpression> travaux = null;
			LienSGBDM.SGBDM.Action(this, c =>
			{
				travaux = FileImpression.Lister(c, null);
			},
			t =>
			{
				lock(this)
				{
					_RafraichissementEnCours = false;
				}
				// A null result is replaced by an empty list before the grid is regenerated.
				bListeFile.Liste = travaux ?? new List<EtatFileImpression>();
				bListeFile.GeneListeNonThread();
				vLabelResume.Text = (travaux == null || travaux.Count == 0)
					? LoadPack.Translate("Aucune impression en cours.")
					: LoadPack.StringFormat("{0} travail(aux) sur {1} imprimante(s).",
						travaux.Count, NbImprimantes(travaux));
			},
			(t, ex) =>
			{
				lock(this)
				{
					_RafraichissementEnCours = false;
				}
				vLabelResume.Text = LoadPack.StringFormat("Serveur injoignable : {0}", ex.Message);
				return true;
			},
			false);
		}

		/// <summary>
		/// Counts distinct non-empty printer keys, ignoring case: keys "A", "a", "B" and "" give 2.
		/// It counts Cle, not the CleLibelle text shown in the grid, so two keys with the same
		/// label still count as two printers.
		/// </summary>
		private static int NbImprimantes(List<EtatFileImpression> travaux)
		{
			HashSet<string> imprimantes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach(EtatFileImpression travail in travaux)
			{
				if(!string.IsNullOrEmpty(travail.Cle))
				{
					imprimantes.Add(travail.Cle);
				}
			}
			return imprimantes.Count;
		}

		private void timerRafraichir_Tick(object sender, EventArgs e)
		{
			Rafraichir();
		}

		private void vBoutonRafraichir_Click(object sender, EventArgs e)
		{
			Rafraichir();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.bListeFile = new CronDesigner.LocalControls.bListFileImpression();
			this.timerRafraichir = new Timer(this.components);
			this.vBoutonRafraichir = new VButton();
			this.vLabelResume = new VLabel();
			this.SuspendLayout();

			this.bListeFile.Anchor =
				AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.bListeFile.BackColor_ligne1 = Color.FromArgb(220, 232, 255);
			this.bListeFile.BackColor_ligne2 = SystemColors.Window;
			this.bListeFile.BClone = null;
			this.bListeFile.BCreer = null;
			this.bListeFile.BModifier = null;
			this.bListeFile.BSelect = null;
			this.bListeFile.BSupprimer = null;
			this.bListeFile.ColorDisable = SystemColors.GrayText;
			this.bListeFile.ColorFondTotal = SystemColors.Window;
			this.bListeFile.ColorGrille = Color.LightGray;
			this.bListeFile.ColorPreSelectFond = Color.FromArgb(224, 238, 249);
			this.bListeFile.ColorSelectContour = SystemColors.Highlight;
			this.bListeFile.ColorSelectFond = Color.FromArgb(160, 208, 246);
			this.bListeFile.ColorTotal = SystemColors.WindowText;
			this.bListeFile.FenetrePop = false;
			this.bListeFile.ForeColor_ligne1 = SystemColors.WindowText;
			this.bListeFile.ForeColor_ligne2 = SystemColors.WindowText;
			this.bListeFile.isRGPD = false;
			this.bListeFile.Location = new System.Drawing.Point(12, 12);
			this.bListeFile.Metro = false;
			this.bListeFile.MultiSelect = false;
			this.bListeFile.Name = "bListeFile";
			this.bListeFile.SelectNiveauTree = 0;
			this.bListeFile.Size = new System.Drawing.Size(760, 380);
			this.bListeFile.TabIndex = 0;
			this.bListeFile.TailleHeader = 20;
			this.bListeFile.Tailleligne = 18;
			this.bListeFile.TailleSupHeader = 20;
			this.bListeFile.Text = "bListeFile";
			this.vToolTip.SetToolTip(this.bListeFile, "");
			this.bListeFile.TreeColumn = null;
			this.bListeFile.TypeFormSaisie = "";

			this.timerRafraichir.Enabled = true;
			this.timerRafraichir.Interval = 2000;
			this.timerRafraichir.Tick += new System.EventHandler(this.timerRafraichir_Tick);

			this.vLabelResume.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.vLabelResume.AutoSize = false;
			this.vLabelResume.BackColor = SystemColors.Control;
			this.vLabelResume.ForeColor = SystemColors.WindowText;
			this.vLabelResume.Location = new System.Drawing.Point(12, 402);
			this.vLabelResume.Name = "vLabelResume";
			this.vLabelResume.Size = new System.Drawing.Size(660, 20);
			this.vLabelResume.TabIndex = 1;
			this.vLabelResume.Text = "";
			this.vToolTip.SetToolTip(this.vLabelResume, "");

			this.vBoutonRafraichir.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.vBoutonRafraichir.Location = new System.Drawing.Point(678, 398);
			this.vBoutonRafraichir.Name = "vBoutonRafraichir";
			this.vBoutonRafraichir.Size = new System.Drawing.Size(94, 25);
			this.vBoutonRafraichir.TabIndex = 2;
			this.vBoutonRafraichir.Text = "&Rafraichir";
			this.vToolTip.SetToolTip(this.vBoutonRafraichir,
				"Recharge immediatement la liste depuis le serveur");
			this.vBoutonRafraichir.UseVisualStyleBackColor = true;
			this.vBoutonRafraichir.Click += new System.EventHandler(this.vBoutonRafraichir_Click);

			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(784, 435);
			this.Controls.Add(this.vBoutonRafraichir);
			this.Controls.Add(this.vLabelResume);
			this.Controls.Add(this.bListeFile);
			this.MinimizeBox = false;
			this.Name = "FileImpressionViewer";
			this.ShowIcon = false;
			this.Text = "Files d'impression des etiquettes";
			this.vToolTip.SetToolTip(this, "");
			this.ResumeLayout(false);
		}
	}
}
