/*
 * A Windows Forms control that prints labels for a single article. It can either queue a job for
 * an Eltron printer or build a label sheet and show it in a preview. Init stores the parent form,
 * which later background tasks, dialogs and message boxes use. ChangeToModele stores the article
 * number and, in a background task, looks up the label format of the article's model, then shows
 * it (or the user's default format) in the format picker. The print button reads the picker, the
 * quantity and the stored article; the Eltron path hands the job to EmpileImpression, which adds
 * it to the shared ListEdition window.
 */
using System;
using AvForm;
using AvTextBox;
using CronDesigner.LocalControls;
using DesignProgress;
using EditionsSpec.Etiquettes;
using ImpressionDirect;
using LoadResources;
using Port;
using RepGestionBase;
using RepGestionSQL;
using System.Windows.Forms;
using VegaControl;
using logger;
using LienSGBDM;
using Parametre;
using System.Collections.Generic;
using Parametrage.PortUI;
using TemplateObjet;
using VReport.Etiquette;


namespace FicheStock.Etiquette
{
    /// <summary>
    /// Description résumée de EditEtiquette.
    /// </summary>
    internal class EditEtiquette : VUserControl
    {
        private Form _ParentForm;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Label format number found by ChangeToModele, possibly replaced by the user's default.
        /// EmpileImpression passes it on as No_Etiquette, and it keeps its value from one article
        /// to the next.
        /// </summary>
        string no_etiquette_default = null;
        private VegaControl.VLabel vLabel1;
        private VegaControl.VNumericUpDown vNumericUpDown1;
        private VegaControl.VLabel vLabel4;
        private AvTextBox.AvRechFile avRechFileEtq;
        private VegaControl.VButton vButtonPrint;
        /// <summary>
        /// Starts empty and is set only by ChangeToModele; both print paths print this one article.
        /// </summary>
        private string _No_Article = "";

        public EditEtiquette()
        {
            //
            // Requis pour la prise en charge du Concepteur Windows Forms
            //
            InitializeComponent();

            // With the Eltron option on, only the heading text changes here; the format picker
            // stays visible.
            if (ParamIDirect.OptionIDirect.EltronBon)
            {
                this.vLabel4.Text = LoadPack.Translate("Les étiquettes seront imprimées sur Eltron");
            }
        }
        public void Init(Form Form)
        {
            this._ParentForm = Form;
        }
        public void ChangeToModele(string NoArticle)
        {
            _No_Article = NoArticle;

            new Traitment()
                        .OnDo((Src, stats) =>
                        {
                            // The article number is placed into the SQL with single quotes
                            // doubled, and null is treated as empty. The LEFT JOINs from article
                            // through critmod to modele still return a row with a null format when
                            // an article has no criterion or no model.
                            new SQLDirectReader(SGBDM.ListeConnexions, string.Format("SELECT m.no_etiquette FROM article AS a "
                                + "LEFT JOIN critmod AS c ON (c.no_critmod = a.no_critmod) "
                                + "LEFT JOIN modele AS m ON (m.no_modele = c.no_modele) "
                                + "WHERE a.no_article = '{0}'", (_No_Article ?? "").Replace("'", "''")))
                                .OnData((reader, result) =>
                                {
                                    // With several rows, the last one read wins; a model without
                                    // format gives null. With no row, no_etiquette_default keeps its
                                    // previous value, possibly from an earlier article.
                                    while (result.DataReader.Read())
                                    {
                                        reader.CancelCheck();
                                        no_etiquette_default = result.DataReader.IsDBNull(0) ? null : result.DataReader.GetString(0);
                                    }
                                })
                                .Execute(Src);
                        }).OnEnd((Traitment Source, Exception Error, ref bool ExceptionHandled) =>
                        {                           
                            // The picker is updated only if the query succeeded and the model gave
                            // a format. The user's ParamsEtDefaut setting then takes precedence,
                            // with 0 meaning no default. Example: the model gives "12" and the
                            // parameter is 5, so the picker shows "5"; if the parameter is 0, it
                            // shows "12".
                            if (Error == null && no_etiquette_default != null)
                            {
                                string def_Etq = CurrentUser.Params.GetInt64("ParamsEtDefaut").ToString();
                                if (def_Etq != null && def_Etq != "" && def_Etq != "0")
                                {
                                    no_etiquette_default = def_Etq;                                     
                                }

                                this.avRechFileEtq.Choix = no_etiquette_default;
                            }
                        }).BeginExecute(_ParentForm);
        }
        private void EmpileImpression(TOptionPort port, string libelle)
        {
            // The options cover one article line in IP mode, using the quantity from the spinner.
            // They carry both the model's format and the format currently chosen in the picker.
            OptionBons optionPrint = new OptionBons();
            List<string> list = new List<string>
            {
                _No_Article
            };
            optionPrint.Ligne = list;
            optionPrint.Mode = OptionBons.Modes.IP;
            optionPrint.Qte = vNumericUpDown1.ValueInt;
            optionPrint.No_Etiquette = no_etiquette_default;
            optionPrint.PrintToEtqNo= avRechFileEtq.Choix;

            TypeEditionEtq typeEditionEtq = new TypeEditionEtq();

            typeEditionEtq.Direct = true;
            typeEditionEtq.port = port;
            // A non-empty libelle is appended in brackets. For example, "Zone A" gives a name
            // composed from "Impression d'etiquette article [Zone A]".
            typeEditionEtq.Name = ListEdition.ComposeNom(LoadPack.Translate("Impression d'etiquette article") + ((!string.IsNullOrEmpty(libelle)) ? " [" + libelle + "]" : ""));
            typeEditionEtq.Etat = LoadPack.Translate("En attente ...");
            // The delegate captures port and optionPrint, so printing happens only when
            // ListEdition runs the job, not here.
            typeEditionEtq.Impression = delegate (RepGestionBase.ContexteMetier c)
            {
                port.PrintEtiquetteBon(c, optionPrint);
            };
            // The lock makes creating or reusing the single ListEdition window and adding the job
            // one step. The window is created and shown the first time, and only activated on
            // later calls.
            lock (ListEdition.mutex)
            {
                if (ListEdition.FormEdition == null)
                {
                    ListEdition.FormEdition = new ListEdition();
                    ListEdition.FormEdition.Show();
                }
                else
                {
                    ListEdition.FormEdition.Activate();
                }
                ListEdition.FormEdition.AddTypeEditionEtq(typeEditionEtq);
            }
        }

        private void vButtonPrint_Click(object sender, System.EventArgs e)
        {
            if (ParamIDirect.OptionIDirect.EltronBon)
            {
                TOptionPort tOptionPort = ParamIDirect.OptionIDirect.PortEltron;
                // When printer selection is enabled, the job is queued from the dialog's
                // ApresParentReactive handler, and only on OK with a non-zero port type. The
                // method then returns, so the configured Eltron port is not used.
                if (Parametre.CurrentUser.Params.GetBool("ParamsIEltronListe"))
                {
                    SelectionImprimantes selectionImprimantes = new SelectionImprimantes();
                    selectionImprimantes.ApresParentReactive += delegate (object s, EventArgs e2)
                    {
                        if (selectionImprimantes.DialogResult == DialogResult.OK)
                        {
                            tOptionPort = selectionImprimantes.Port;
                            if (tOptionPort.TypeDePort != 0)
                            {
                                EmpileImpression(tOptionPort, selectionImprimantes.Libelle);
                            }
                        }
                    };
                    selectionImprimantes.ShowDialog((ThemeForm)base.FindForm());
                    selectionImprimantes.Dispose();
                    return;
                }
                // A port type of 0 means no Eltron port is configured: a message is shown and
                // nothing is queued. Otherwise the configured port is used with no printer label.
                if (tOptionPort.TypeDePort == 0)
                {
                    MessageBox.Show(this._ParentForm, LoadPack.Translate("Aucun port d'imprimante Eltron n'a été paramétré"), LoadPack.Translate("Erreur de paramétrage"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                if (tOptionPort.TypeDePort != 0)
                {
                    EmpileImpression(tOptionPort, "");
                }

            }
            else
            {
                // The sheet path needs a format in the picker. If it is empty, an error is logged
                // with its code and the method stops without building anything.
                string noEtq = avRechFileEtq.Choix;
                if (noEtq == null || noEtq == "")
                {
                    UEG_Exception uEG_Exception = new UEG_Exception(33554594, new object[] { });
                    logger.ULog.AppLog.Error(uEG_Exception);
                    return;
                }
                
                string nbEtq = vNumericUpDown1.ValueInt.ToString();

                ConfigurationPlanche cfg = new ConfigurationPlanche();
                PlancheEtiquettes pe = null;

                // The background step loads the chosen format and builds a sheet configuration
                // from its Normal layout for the single article and quantity. It then creates the
                // sheet, which the end callback reads through the captured pe variable.
                new Traitment().OnDo(delegate (Traitment src, ProgressStats stats)
                {
                    Etiquettes etqDefaut = EditionsSpec.Etiquettes.PlancheEtiquettes.LoadEtiquetteFormat(src, SGBDM.ListeConnexions, noEtq, false);

                    cfg.ConstructPlancheArticle(
                        src,
                        Parametre.CurrentUser.Params,
                        SGBDM.ListeConnexions,
                        etqDefaut.Normal,
                        new string[] { _No_Article },
                        null,
                        nbEtq, null);

                    ContexteMetier ctx = new ContexteFrontEnd(src);
                    pe = new PlancheEtiquettes(ctx, cfg);
                }).OnEnd(delegate (Traitment Source, Exception Error, ref bool ExceptionHandled)
                {
                    // Only on success is the parent form's integrated toolbox closed and the sheet
                    // previewed in the current culture.
                    if (Error == null)
                    {
                        ((VForm)this._ParentForm).CloseIntegratedToolbox(null);
                        
                        Impressions.VReporter.BuildAndPreview(_ParentForm as VForm, pe, LoadPack.CurrentCulture);
                    }
                }).BeginExecute(_ParentForm);
            }
        }

        /// <summary>
        /// Nettoyage des ressources utilisées.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			// Components are released only on an explicit dispose; the base class is disposed in
			// both cases.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Code généré par le Concepteur Windows Forms
		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{            
            this.vLabel4 = new VegaControl.VLabel();
            this.avRechFileEtq = new AvTextBox.AvRechFile();
            this.vNumericUpDown1 = new VegaControl.VNumericUpDown();
            this.vLabel1 = new VegaControl.VLabel();
            this.vButtonPrint = new VegaControl.VButton();
            this.SuspendLayout();
            // 
            // vLabel4
            // 
            this.vLabel4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vLabel4.Location = new System.Drawing.Point(7, 9);
            this.vLabel4.Name = "vLabel4";
            this.vLabel4.Size = new System.Drawing.Size(243, 16);
            this.vLabel4.TabIndex = 0;
            this.vLabel4.Text = "Imprimer sur une étiquette au format :";
            // 
            // avRechFileEtq
            // 
            this.avRechFileEtq.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.avRechFileEtq.BackColor = System.Drawing.SystemColors.Control;
            this.avRechFileEtq.FormSize = new System.Drawing.Size(0, 0);
            this.avRechFileEtq.IgnoreRef = "";
            this.avRechFileEtq.Location = new System.Drawing.Point(10, 28);
            this.avRechFileEtq.Name = "avRechFileEtq";
            this.avRechFileEtq.Size = new System.Drawing.Size(240, 21);
            this.avRechFileEtq.TabIndex = 1;
            this.avRechFileEtq.TableToUse = AvTextBox.AvRechFile.table.etiquette;
            // 
            // vNumericUpDown1
            // 
            this.vNumericUpDown1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vNumericUpDown1.BackColor = System.Drawing.SystemColors.Window;
            this.vNumericUpDown1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vNumericUpDown1.Location = new System.Drawing.Point(117, 56);
            this.vNumericUpDown1.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.vNumericUpDown1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.vNumericUpDown1.Name = "vNumericUpDown1";
            this.vNumericUpDown1.Size = new System.Drawing.Size(133, 21);
            this.vNumericUpDown1.TabIndex = 3;
            this.vNumericUpDown1.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // vLabel1
            // 
            this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel1.Location = new System.Drawing.Point(7, 60);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(91, 17);
            this.vLabel1.TabIndex = 2;
            this.vLabel1.Text = "Quantité à sortir :";
            // 
            // vButtonPrint
            // 
            this.vButtonPrint.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vButtonPrint.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vButtonPrint.IconSize = 32;
            this.vButtonPrint.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.vButtonPrint.ImageFromIconPack = "imprimer";
            this.vButtonPrint.Location = new System.Drawing.Point(10, 89);
            this.vButtonPrint.MultiLineLabel = true;
            this.vButtonPrint.Name = "vButtonPrint";
            this.vButtonPrint.Size = new System.Drawing.Size(240, 40);
            this.vButtonPrint.TabIndex = 4;
            this.vButtonPrint.Text = "&Editer";
            this.vButtonPrint.UseVisualStyleBackColor = true;
            this.vButtonPrint.Click += new System.EventHandler(this.vButtonPrint_Click);
            // 
            // EditEtiquette
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vButtonPrint);
            this.Controls.Add(this.vLabel4);
            this.Controls.Add(this.avRechFileEtq);
            this.Controls.Add(this.vNumericUpDown1);
            this.Controls.Add(this.vLabel1);
            this.Name = "EditEtiquette";
            this.Size = new System.Drawing.Size(260, 139);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
