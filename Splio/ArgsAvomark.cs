/*
 * Edits the settings of the Avomark cron job. LoadFromString reads the XML into a CronArgsAvomark
 * and copies its values into the checkboxes, the numeric fields and the store selector.
 * SaveToString copies the controls back into that same object and returns it as XML. The reprise
 * checkboxes depend on lastexecution, so SetLastExecution has to be called before LoadFromString;
 * otherwise they are compared against DateTime.MinValue.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AvControl;
using lansaVex;
using RepGestionBase.Utilitaire.TacheCron;
using TemplateObjet;
using VegaControl;

namespace Splio
{
    /// <summary>
    /// Options propres au cron Avomark : traitements cochables, durée
    /// maximale en minutes, limite d'enregistrements, et une case
    /// "reprise" qui se décoche seule après le premier passage réussi.
    /// </summary>
    public class ArgsAvomark : VUserControl, ICronConfControlPlus
    {
        /// <summary>
        /// Kept between loading and saving, so any option this control does not set keeps the value
        /// it had when loaded.
        /// </summary>
        private CronArgsAvomark _Options;
        private IContainer components;
        private VPanel vPanel1;
        private VLabel vLabelVolets;
        private VCheckBox vChkExportClients;
        private VCheckBox vChkExportVentes;
        private VCheckBox vChkImportBons;
        private VLabel vLabelReprise;
        private VCheckBox vChkRepriseClients;
        private VCheckBox vChkRepriseVentes;
        private VCheckBox vChkRepriseBons;
        private VLabel vLabelOptions;
        private VCheckBox vChkSimulation;
        private VPanel vPanelDuree;
        private VLabel vLabelDuree;
        private VNumericUpDown vNumDureeMax;
        private VPanel vPanelLimite;
        private VLabel vLabelLimite;
        private VNumericUpDown vNumLimiteTest;
        private VLabel vLabelMagasins;
        private AvMultiMag avMultiMag1;
        /// <summary>
        /// Stays at MinValue until SetLastExecution runs, so any reprise date other than MinValue
        /// counts as still pending.
        /// </summary>
        private DateTime lastexecution = DateTime.MinValue;

        public ArgsAvomark()
        {
            InitializeComponent();
        }

        public void LoadFromString(string XML)
        {
            _Options = SerializableXml<CronArgsAvomark>.LoadFromXML(XML);
            // When the XML yields no object, defaults are used and every store is selected.
            if (_Options == null)
            {
                _Options = new CronArgsAvomark();
                avMultiMag1.SelectTousMagasin();
            }
            else
            {
                avMultiMag1.IncludeListMags(_Options.Magasins);
            }

            vChkExportClients.Checked = _Options.ExportClients;
            vChkExportVentes.Checked = _Options.ExportVentes;
            vChkImportBons.Checked = _Options.ImportBons;

            // La reprise se coche seulement si elle est demandée pour un
            // instant postérieur au dernier passage réussi.
            vChkRepriseClients.Checked = _Options.RepriseClients > lastexecution;
            // Example: RepriseVentes saved at 09:00 followed by a successful run at 09:30 gives
            // 09:00 > 09:30 false, so the box reloads unchecked. A MinValue date never exceeds
            // lastexecution, so it always reloads unchecked.
            vChkRepriseVentes.Checked = _Options.RepriseVentes > lastexecution;
            vChkRepriseBons.Checked = _Options.RepriseBons > lastexecution;

            vChkSimulation.Checked = _Options.ModeSimulation;

            // Example: a stored DureeMaxMinutes of 20000 exceeds the field's Maximum of 10080, so
            // Borne returns 10080 and the assignment does not throw.
            vNumDureeMax.Value = Borne(vNumDureeMax, _Options.DureeMaxMinutes);
            vNumLimiteTest.Value = Borne(vNumLimiteTest, _Options.LimiteTest);
        }

        public void PostData(string NoProfil)
        {
            // Aucune donnée utilisateur à injecter pour ce cron.
        }

        public string SaveToString()
        {
            if (_Options == null)
            {
                _Options = new CronArgsAvomark();
            }

            // The store list is always taken from the selector, including after a load that fell
            // back to defaults.
            _Options.Magasins = avMultiMag1.GetListMags();
            _Options.ExportClients = vChkExportClients.Checked;
            _Options.ExportVentes = vChkExportVentes.Checked;
            _Options.ImportBons = vChkImportBons.Checked;

            // Case cochée = reprise demandée maintenant. La case décochée
            // remet la sentinelle à zéro pour la prochaine fois.
            _Options.RepriseClients = vChkRepriseClients.Checked ? DateTime.Now : DateTime.MinValue;
            _Options.RepriseVentes = vChkRepriseVentes.Checked ? DateTime.Now : DateTime.MinValue;
            _Options.RepriseBons = vChkRepriseBons.Checked ? DateTime.Now : DateTime.MinValue;

            _Options.ModeSimulation = vChkSimulation.Checked;

            // The numeric fields are capped at 10080 and 1000000, so both casts fit in an int.
            _Options.DureeMaxMinutes = (int)vNumDureeMax.Value;
            _Options.LimiteTest = (int)vNumLimiteTest.Value;

            return _Options.ToXml();
        }

        /// <summary>
        /// Only records the date; it affects the next LoadFromString call and does not change boxes
        /// that are already shown.
        /// </summary>
        public void SetLastExecution(DateTime LastExecution)
        {
            lastexecution = LastExecution;
        }

        /// <summary>
        /// Pose la valeur d'un champ numérique en respectant ses bornes,
        /// pour ne pas lever d'exception si une valeur externe sort du
        /// champ (cas d'un paramétrage édité à la main).
        /// </summary>
        private static decimal Borne(VNumericUpDown ctrl, int valeur)
        {
            // Bounds are read from the control itself, so changing Minimum or Maximum in
            // InitializeComponent changes the clamping as well.
            if (valeur < ctrl.Minimum)
            {
                return ctrl.Minimum;
            }
            if (valeur > ctrl.Maximum)
            {
                return ctrl.Maximum;
            }
            return valeur;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Controls docked Top stack in reverse order of Controls.Add, so vLabelVolets, added last,
        /// sits at the top. avMultiMag1, added first and docked Fill, takes the space that remains.
        /// </summary>
        private void InitializeComponent()
        {
            vPanel1 = new VPanel();
            avMultiMag1 = new AvMultiMag();
            vLabelMagasins = new VLabel();
            vPanelLimite = new VPanel();
            vNumLimiteTest = new VNumericUpDown();
            vLabelLimite = new VLabel();
            vPanelDuree = new VPanel();
            vNumDureeMax = new VNumericUpDown();
            vLabelDuree = new VLabel();
            vChkSimulation = new VCheckBox();
            vLabelOptions = new VLabel();
            vChkRepriseBons = new VCheckBox();
            vChkRepriseVentes = new VCheckBox();
            vChkRepriseClients = new VCheckBox();
            vLabelReprise = new VLabel();
            vChkImportBons = new VCheckBox();
            vChkExportVentes = new VCheckBox();
            vChkExportClients = new VCheckBox();
            vLabelVolets = new VLabel();
            vPanel1.SuspendLayout();
            vPanelLimite.SuspendLayout();
            vPanelDuree.SuspendLayout();
            SuspendLayout();
            //
            // vPanel1
            //
            vPanel1.BackColor = SystemColors.Control;
            vPanel1.Controls.Add(avMultiMag1);
            vPanel1.Controls.Add(vLabelMagasins);
            vPanel1.Controls.Add(vPanelLimite);
            vPanel1.Controls.Add(vPanelDuree);
            vPanel1.Controls.Add(vChkSimulation);
            vPanel1.Controls.Add(vLabelOptions);
            vPanel1.Controls.Add(vChkRepriseBons);
            vPanel1.Controls.Add(vChkRepriseVentes);
            vPanel1.Controls.Add(vChkRepriseClients);
            vPanel1.Controls.Add(vLabelReprise);
            vPanel1.Controls.Add(vChkImportBons);
            vPanel1.Controls.Add(vChkExportVentes);
            vPanel1.Controls.Add(vChkExportClients);
            vPanel1.Controls.Add(vLabelVolets);
            vPanel1.Dock = DockStyle.Fill;
            vPanel1.Location = new Point(0, 0);
            vPanel1.Margin = new Padding(2);
            vPanel1.Name = "vPanel1";
            vPanel1.Padding = new Padding(5);
            vPanel1.Size = new Size(723, 455);
            vPanel1.TabIndex = 0;
            //
            // avMultiMag1
            //
            avMultiMag1.BackColor = SystemColors.Control;
            avMultiMag1.Dock = DockStyle.Fill;
            avMultiMag1.LiaisonFiltre = null;
            avMultiMag1.Location = new Point(5, 255);
            avMultiMag1.Name = "avMultiMag1";
            avMultiMag1.Size = new Size(713, 195);
            avMultiMag1.TabIndex = 13;
            //
            // vLabelMagasins
            //
            vLabelMagasins.Dock = DockStyle.Top;
            vLabelMagasins.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold);
            vLabelMagasins.Location = new Point(5, 234);
            vLabelMagasins.Margin = new Padding(2, 0, 2, 0);
            vLabelMagasins.Name = "vLabelMagasins";
            vLabelMagasins.Size = new Size(713, 21);
            vLabelMagasins.TabIndex = 12;
            vLabelMagasins.Text = "Magasins à traiter";
            vLabelMagasins.TextAlign = ContentAlignment.MiddleLeft;
            //
            // vPanelLimite
            //
            vPanelLimite.BackColor = SystemColors.Control;
            vPanelLimite.Controls.Add(vNumLimiteTest);
            vPanelLimite.Controls.Add(vLabelLimite);
            vPanelLimite.Dock = DockStyle.Top;
            vPanelLimite.Location = new Point(5, 209);
            vPanelLimite.Margin = new Padding(2);
            vPanelLimite.Name = "vPanelLimite";
            vPanelLimite.Size = new Size(713, 25);
            vPanelLimite.TabIndex = 11;
            //
            // vNumLimiteTest
            //
            vNumLimiteTest.BackColor = SystemColors.Window;
            vNumLimiteTest.ForeColor = SystemColors.WindowText;
            vNumLimiteTest.Location = new Point(308, 4);
            vNumLimiteTest.Margin = new Padding(2);
            vNumLimiteTest.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            vNumLimiteTest.Name = "vNumLimiteTest";
            vNumLimiteTest.Size = new Size(60, 21);
            vNumLimiteTest.TabIndex = 1;
            //
            // vLabelLimite
            //
            vLabelLimite.Location = new Point(2, 2);
            vLabelLimite.Margin = new Padding(2, 0, 2, 0);
            vLabelLimite.Name = "vLabelLimite";
            vLabelLimite.Size = new Size(304, 20);
            vLabelLimite.TabIndex = 0;
            vLabelLimite.Text = "Limiter à N enregistrements par phase (0 = aucune limite)";
            vLabelLimite.TextAlign = ContentAlignment.MiddleLeft;
            //
            // vPanelDuree
            //
            vPanelDuree.BackColor = SystemColors.Control;
            vPanelDuree.Controls.Add(vNumDureeMax);
            vPanelDuree.Controls.Add(vLabelDuree);
            vPanelDuree.Dock = DockStyle.Top;
            vPanelDuree.Location = new Point(5, 184);
            vPanelDuree.Margin = new Padding(2);
            vPanelDuree.Name = "vPanelDuree";
            vPanelDuree.Size = new Size(713, 25);
            vPanelDuree.TabIndex = 10;
            //
            // vNumDureeMax
            //
            vNumDureeMax.BackColor = SystemColors.Window;
            vNumDureeMax.ForeColor = SystemColors.WindowText;
            vNumDureeMax.Location = new Point(308, 4);
            vNumDureeMax.Margin = new Padding(2);
            vNumDureeMax.Maximum = new decimal(new int[] { 10080, 0, 0, 0 });
            vNumDureeMax.Name = "vNumDureeMax";
            vNumDureeMax.Size = new Size(60, 21);
            vNumDureeMax.TabIndex = 1;
            //
            // vLabelDuree
            //
            vLabelDuree.Location = new Point(2, 2);
            vLabelDuree.Margin = new Padding(2, 0, 2, 0);
            vLabelDuree.Name = "vLabelDuree";
            vLabelDuree.Size = new Size(302, 20);
            vLabelDuree.TabIndex = 0;
            vLabelDuree.Text = "Durée maximale d'exécution en minutes (0 = illimité)";
            vLabelDuree.TextAlign = ContentAlignment.MiddleLeft;
            //
            // vChkSimulation
            //
            vChkSimulation.AutoSize = true;
            vChkSimulation.Dock = DockStyle.Top;
            vChkSimulation.ImageFromIconPack = null;
            vChkSimulation.Location = new Point(5, 167);
            vChkSimulation.Margin = new Padding(2);
            vChkSimulation.Name = "vChkSimulation";
            vChkSimulation.Size = new Size(713, 17);
            vChkSimulation.TabIndex = 9;
            vChkSimulation.Text = "Mode simulation : journaliser sans rien écrire ni envoyer";
            vChkSimulation.UseVisualStyleBackColor = true;
            //
            // vLabelOptions
            //
            vLabelOptions.Dock = DockStyle.Top;
            vLabelOptions.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold);
            vLabelOptions.Location = new Point(5, 146);
            vLabelOptions.Margin = new Padding(2, 0, 2, 0);
            vLabelOptions.Name = "vLabelOptions";
            vLabelOptions.Size = new Size(713, 21);
            vLabelOptions.TabIndex = 8;
            vLabelOptions.Text = "Options d'exécution";
            vLabelOptions.TextAlign = ContentAlignment.MiddleLeft;
            //
            // vChkRepriseBons
            //
            vChkRepriseBons.AutoSize = true;
            vChkRepriseBons.Dock = DockStyle.Top;
            vChkRepriseBons.ImageFromIconPack = null;
            vChkRepriseBons.Location = new Point(5, 129);
            vChkRepriseBons.Margin = new Padding(2);
            vChkRepriseBons.Name = "vChkRepriseBons";
            vChkRepriseBons.Size = new Size(713, 17);
            vChkRepriseBons.TabIndex = 7;
            vChkRepriseBons.Text = "Rebalayer toutes les cartes pour les bons";
            vChkRepriseBons.UseVisualStyleBackColor = true;
            //
            // vChkRepriseVentes
            //
            vChkRepriseVentes.AutoSize = true;
            vChkRepriseVentes.Dock = DockStyle.Top;
            vChkRepriseVentes.ImageFromIconPack = null;
            vChkRepriseVentes.Location = new Point(5, 112);
            vChkRepriseVentes.Margin = new Padding(2);
            vChkRepriseVentes.Name = "vChkRepriseVentes";
            vChkRepriseVentes.Size = new Size(713, 17);
            vChkRepriseVentes.TabIndex = 6;
            vChkRepriseVentes.Text = "Reprendre tout l'historique des ventes";
            vChkRepriseVentes.UseVisualStyleBackColor = true;
            //
            // vChkRepriseClients
            //
            vChkRepriseClients.AutoSize = true;
            vChkRepriseClients.Dock = DockStyle.Top;
            vChkRepriseClients.ImageFromIconPack = null;
            vChkRepriseClients.Location = new Point(5, 95);
            vChkRepriseClients.Margin = new Padding(2);
            vChkRepriseClients.Name = "vChkRepriseClients";
            vChkRepriseClients.Size = new Size(713, 17);
            vChkRepriseClients.TabIndex = 5;
            vChkRepriseClients.Text = "Reprendre tout l'historique des clients";
            vChkRepriseClients.UseVisualStyleBackColor = true;
            //
            // vLabelReprise
            //
            vLabelReprise.Dock = DockStyle.Top;
            vLabelReprise.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold);
            vLabelReprise.Location = new Point(5, 74);
            vLabelReprise.Margin = new Padding(2, 0, 2, 0);
            vLabelReprise.Name = "vLabelReprise";
            vLabelReprise.Size = new Size(713, 21);
            vLabelReprise.TabIndex = 4;
            vLabelReprise.Text = "Reprise complète (la case se décoche d'elle-même après le premier passage réussi)";
            vLabelReprise.TextAlign = ContentAlignment.MiddleLeft;
            //
            // vChkImportBons
            //
            vChkImportBons.AutoSize = true;
            vChkImportBons.Dock = DockStyle.Top;
            vChkImportBons.ImageFromIconPack = null;
            vChkImportBons.Location = new Point(5, 57);
            vChkImportBons.Margin = new Padding(2);
            vChkImportBons.Name = "vChkImportBons";
            vChkImportBons.Size = new Size(713, 17);
            vChkImportBons.TabIndex = 3;
            vChkImportBons.Text = "Importer les bons émis par Avomark";
            vChkImportBons.UseVisualStyleBackColor = true;
            //
            // vChkExportVentes
            //
            vChkExportVentes.AutoSize = true;
            vChkExportVentes.Dock = DockStyle.Top;
            vChkExportVentes.ImageFromIconPack = null;
            vChkExportVentes.Location = new Point(5, 40);
            vChkExportVentes.Margin = new Padding(2);
            vChkExportVentes.Name = "vChkExportVentes";
            vChkExportVentes.Size = new Size(713, 17);
            vChkExportVentes.TabIndex = 2;
            vChkExportVentes.Text = "Exporter les ventes vers Avomark (uniquement les ventes rattachées à une carte de fidélité)";
            vChkExportVentes.UseVisualStyleBackColor = true;
            //
            // vChkExportClients
            //
            vChkExportClients.AutoSize = true;
            vChkExportClients.Dock = DockStyle.Top;
            vChkExportClients.ImageFromIconPack = null;
            vChkExportClients.Location = new Point(5, 23);
            vChkExportClients.Margin = new Padding(2);
            vChkExportClients.Name = "vChkExportClients";
            vChkExportClients.Size = new Size(713, 17);
            vChkExportClients.TabIndex = 1;
            vChkExportClients.Text = "Exporter les clients vers Avomark";
            vChkExportClients.UseVisualStyleBackColor = true;
            //
            // vLabelVolets
            //
            vLabelVolets.Dock = DockStyle.Top;
            vLabelVolets.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold);
            vLabelVolets.Location = new Point(5, 5);
            vLabelVolets.Margin = new Padding(2, 0, 2, 0);
            vLabelVolets.Name = "vLabelVolets";
            vLabelVolets.Size = new Size(713, 18);
            vLabelVolets.TabIndex = 0;
            vLabelVolets.Text = "Traitements à exécuter";
            vLabelVolets.TextAlign = ContentAlignment.MiddleLeft;
            //
            // ArgsAvomark
            //
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Control;
            Controls.Add(vPanel1);
            Margin = new Padding(2);
            Name = "ArgsAvomark";
            Size = new Size(723, 455);
            vPanel1.ResumeLayout(false);
            vPanel1.PerformLayout();
            vPanelLimite.ResumeLayout(false);
            vPanelDuree.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
