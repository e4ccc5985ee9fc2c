/*
 * Edits the POP3 server settings (host, port, user and password) and lets the user test them. The
 * Configuration property converts between the text boxes and a VNWURL whose protocol is always set
 * to pop3. The check button starts a Traitment whose worker reads that same property, opens a POP3
 * connection and closes it again. Its completion handler shows a success message only when no
 * error came back.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using LoadResources;
using NetworkLayer.Utilitaires.MailClients;
using VegaControl;
using NetworkLayer.Utilitaires;
using DesignProgress;
using TemplateObjet;

namespace CronDesigner.LocalControls
{
	public class SOAPImportConfigurator : VUserControl
	{
		private System.ComponentModel.IContainer components;

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public NetworkLayer.Utilitaires.VNWURL Configuration
		{
			get
			{
				NetworkLayer.Utilitaires.VNWURL result = new VNWURL();
				result.Protocol = "pop3";
				result.Host = vTextBoxHost.Text;
				// The port box must hold an integer from 0 to 65535. Empty text or anything else
				// makes Convert.ToUInt16 throw, so reading Configuration fails on a bad port, and
				// that includes the read during the connection test.
				result.Port= Convert.ToUInt16(vTextBoxPort.Text);
				result.User = vTextBoxUser.Text;
				result.Password = vTextBoxPass.Text;
				return result;
			}
			set
			{
				// Assigning null fills the fields with localhost and port 110, the usual POP3
				// port.
				NetworkLayer.Utilitaires.VNWURL url = (value == null ? new VNWURL("localhost", 110) : value);
				vTextBoxHost.Text = url.Host;
				vTextBoxUser.Text = url.User;
				vTextBoxPass.Text = url.Password;
				vTextBoxPort.Text = Convert.ToString(url.Port);

			}
		}

		private VTooltip vTooltip1;
		private VTextBox vTextBoxPass;
		private VTextBox vTextBoxUser;
		private VTextBox vTextBoxHost;
		private VButton vButtonCheck;
		private VLabel vLabel4;
		private VLabel vLabel2;
		private VLabel vLabel1;
		private VGroupBox vGroupBox1;
		private VTextBox vTextBoxPort;


		public SOAPImportConfigurator()
		{
			InitializeComponent();
		}

		private void vButtonCheck_Click(object sender, System.EventArgs e)
		{
			Traitment traitmentCheckServer = new Traitment();
			traitmentCheckServer.Title=LoadPack.Translate("Connexion au serveur...");
			traitmentCheckServer.TraitmentProc += new Traitment.TraitmentEventHandler(checkPOP_TraitmentProc);
			traitmentCheckServer.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(checkPOP_TraitmentComplete);
			traitmentCheckServer.BeginExecute(this.FindForm());
		}

		/// <summary>
		/// When there is an error, nothing is shown here and ExceptionHandled is left as it was.
		/// </summary>
		private void checkPOP_TraitmentComplete(Traitment Source, Exception Error, ref bool ExceptionHandled)
		{
			if (Error == null)
				MessageBox.Show(
					LoadPack.Translate("Félicitations, le serveur a répondu favorablement à votre connexion !"),
					LoadPack.Translate("Test réussi!"), 
					MessageBoxButtons.OK, 
					MessageBoxIcon.Asterisk);
		}

		private void checkPOP_TraitmentProc(Traitment Source, ProgressStats Stats)
		{
			Pop3MailClient pop = new Pop3MailClient();
			pop.Connect(Source, this.Configuration);
			pop.Disconnect(Source);
		}


		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.vGroupBox1 = new VegaControl.VGroupBox();
			this.vTextBoxPort = new VegaControl.VTextBox();
			this.vTextBoxPass = new VegaControl.VTextBox();
			this.vTextBoxUser = new VegaControl.VTextBox();
			this.vTextBoxHost = new VegaControl.VTextBox();
			this.vButtonCheck = new VegaControl.VButton();
			this.vLabel4 = new VegaControl.VLabel();
			this.vLabel2 = new VegaControl.VLabel();
			this.vLabel1 = new VegaControl.VLabel();
			this.vTooltip1 = new VegaControl.VTooltip();
			this.vGroupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// vGroupBox1
			// 
			this.vGroupBox1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right); 
			this.vGroupBox1.BackColor = System.Drawing.SystemColors.Control;
			this.vGroupBox1.Controls.Add(this.vTextBoxPort);
			this.vGroupBox1.Controls.Add(this.vTextBoxPass);
			this.vGroupBox1.Controls.Add(this.vTextBoxUser);
			this.vGroupBox1.Controls.Add(this.vTextBoxHost);
			this.vGroupBox1.Controls.Add(this.vButtonCheck);
			this.vGroupBox1.Controls.Add(this.vLabel4);
			this.vGroupBox1.Controls.Add(this.vLabel2);
			this.vGroupBox1.Controls.Add(this.vLabel1);
			this.vGroupBox1.Location = new System.Drawing.Point(0, 0);
			this.vGroupBox1.Name = "vGroupBox1";
			this.vGroupBox1.Size = new System.Drawing.Size(396, 109);
			this.vGroupBox1.TabIndex = 0;
			this.vGroupBox1.TabStop = false;
			this.vGroupBox1.Text = "Importation des requêtes";
			this.vTooltip1.SetToolTip(this.vGroupBox1, "");
			// 
			// vTextBoxPort
			// 
			this.vTextBoxPort.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right); 
			this.vTextBoxPort.ForceColor = false;
			this.vTextBoxPort.Location = new System.Drawing.Point(337, 22);
			this.vTextBoxPort.Name = "vTextBoxPort";
			this.vTextBoxPort.Size = new System.Drawing.Size(51, 20);
			this.vTextBoxPort.TabIndex = 2;
			this.vTooltip1.SetToolTip(this.vTextBoxPort, "");
			// 
			// vTextBoxPass
			// 
			this.vTextBoxPass.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right); 
			this.vTextBoxPass.ForceColor = false;
			this.vTextBoxPass.Location = new System.Drawing.Point(179, 75);
			this.vTextBoxPass.Name = "vTextBoxPass";
			this.vTextBoxPass.Size = new System.Drawing.Size(113, 20);
			this.vTextBoxPass.TabIndex = 6;
			this.vTooltip1.SetToolTip(this.vTextBoxPass, "");
			this.vTextBoxPass.UseSystemPasswordChar = true;
			// 
			// vTextBoxUser
			// 
			this.vTextBoxUser.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right); 
			this.vTextBoxUser.ForceColor = false;
			this.vTextBoxUser.Location = new System.Drawing.Point(179, 49);
			this.vTextBoxUser.Name = "vTextBoxUser";
			this.vTextBoxUser.Size = new System.Drawing.Size(113, 20);
			this.vTextBoxUser.TabIndex = 4;
			this.vTooltip1.SetToolTip(this.vTextBoxUser, "");
			// 
			// vTextBoxHost
			// 
			this.vTextBoxHost.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right); 
			this.vTextBoxHost.ForceColor = false;
			this.vTextBoxHost.Location = new System.Drawing.Point(179, 22);
			this.vTextBoxHost.Name = "vTextBoxHost";
			this.vTextBoxHost.Size = new System.Drawing.Size(152, 20);
			this.vTextBoxHost.TabIndex = 1;
			this.vTooltip1.SetToolTip(this.vTextBoxHost, "");
			// 
			// vButtonCheck
			// 
			this.vButtonCheck.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right); 
			this.vButtonCheck.IconSize = 32;
			this.vButtonCheck.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
			this.vButtonCheck.ImageFromIconPack = "regarder";
			this.vButtonCheck.Location = new System.Drawing.Point(298, 50);
			this.vButtonCheck.MultiLineLabel = true;
			this.vButtonCheck.Name = "vButtonCheck";
			this.vButtonCheck.Size = new System.Drawing.Size(90, 45);
			this.vButtonCheck.TabIndex = 7;
			this.vButtonCheck.Text = "&Vérifier";
			this.vButtonCheck.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.vTooltip1.SetToolTip(this.vButtonCheck, "Vérifie que les informations FTP sont cohérentes");
			this.vButtonCheck.UseVisualStyleBackColor = true;
			this.vButtonCheck.Click += new System.EventHandler(this.vButtonCheck_Click);
			// 
			// vLabel4
			// 
			this.vLabel4.BackColor = System.Drawing.SystemColors.Control;
			this.vLabel4.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabel4.Location = new System.Drawing.Point(61, 76);
			this.vLabel4.Name = "vLabel4";
			this.vLabel4.Size = new System.Drawing.Size(112, 17);
			this.vLabel4.TabIndex = 5;
			this.vLabel4.Text = "&Mot de passe :";
			this.vLabel4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.vTooltip1.SetToolTip(this.vLabel4, "");
			// 
			// vLabel2
			// 
			this.vLabel2.BackColor = System.Drawing.SystemColors.Control;
			this.vLabel2.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabel2.Location = new System.Drawing.Point(49, 50);
			this.vLabel2.Name = "vLabel2";
			this.vLabel2.Size = new System.Drawing.Size(124, 17);
			this.vLabel2.TabIndex = 3;
			this.vLabel2.Text = "&Nom d\'utilisateur :";
			this.vLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.vTooltip1.SetToolTip(this.vLabel2, "");
			// 
			// vLabel1
			// 
			this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
			this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
			this.vLabel1.Location = new System.Drawing.Point(37, 24);
			this.vLabel1.Name = "vLabel1";
			this.vLabel1.Size = new System.Drawing.Size(136, 15);
			this.vLabel1.TabIndex = 0;
			this.vLabel1.Text = "&Adresse du serveur POP3 :";
			this.vLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.vTooltip1.SetToolTip(this.vLabel1, "");
			// 
			// SOAPImportConfigurator
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.vGroupBox1);
			this.Name = "SOAPImportConfigurator";
			this.Size = new System.Drawing.Size(396, 112);
			this.vTooltip1.SetToolTip(this, "");
			this.vGroupBox1.ResumeLayout(false);
			this.vGroupBox1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
