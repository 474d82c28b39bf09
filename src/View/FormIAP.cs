/*
 * A dialog that shows the signed-in account's package expiry date and a contact image, and offers
 * login or logoff. On load it picks which button to show from the flag given to the constructor,
 * fetches the image over the web, and fills the expiry label and window title from decrypted
 * configuration fields. Both buttons close the dialog and then open the login form.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

using Shadowsocks.Controller;
using Shadowsocks.Util;

namespace Shadowsocks.View
{
    public class FormIAP : Form
    {
        bool isLogin = false;

        private System.ComponentModel.IContainer components = null;
        private PictureBox pictureContactus;
        private Label lblContactUS;
        private Label lblExpireInfo;
        private Button buttonLogin;
        private Button buttonLogoff;
        private Label lblExpireDate;

        public FormIAP(bool isLogin)
        {
            this.isLogin = isLogin;
            InitializeComponent();
        }

        private void FormIAP_Load(object sender, EventArgs e)
        {
            // The two buttons sit at the same position, so this flag decides which one the user
            // sees.
            buttonLogin.Visible = !isLogin;
            buttonLogoff.Visible = isLogin;

            // If fetching or decoding the image fails, the picture box stays empty and the rest of
            // the dialog still loads.
            try
            {
                // The contactPictureUrl app setting is used when present; otherwise the fixed
                // fallback address is used.
                WebRequest req = WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["contactPictureUrl"] ?? "https://www.vendor.example/images/contactus2.png");
                using (var resp = req.GetResponse())
                {
                    // A copy, as the image may read its stream for as long as it lives; the response is
                    // closed, else each opening of the dialog holds one of the host's few connections.
                    using (var img = Image.FromStream(resp.GetResponseStream()))
                    {
                        pictureContactus.Image = new Bitmap(img);
                    }
                }
            }
            catch (Exception)
            {
            }

            lblExpireDate.Text = AFEUtil.simplyDecrypt(Program.MainController.GetCurrentConfiguration().expireDate);
            
            // The decrypted email replaces the designer title "Buy Servers".
            this.Text = AFEUtil.simplyDecrypt(Program.MainController.GetCurrentConfiguration().email);
            // Runs after InitializeComponent, so the translated strings replace the designer's
            // English defaults.
            UpdateTexts();
        }

        private void UpdateTexts()
        {
            buttonLogin.Text = I18N.GetString("Login");
            buttonLogoff.Text = I18N.GetString("Logoff");
            lblExpireInfo.Text = I18N.GetString("Current Package Valid Until:");
            lblContactUS.Text = I18N.GetString("Contact us via Wechat to buy servers");
        }

        private void buttonLogin_Click(object sender, EventArgs e)
        {
            this.Close();
            Program.MenuController.ShowLoginForm(false);
        }

        private void buttonLogoff_Click(object sender, EventArgs e)
        {
            this.Close();
            Program.MenuController.ShowLoginForm(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormIAP));
            this.pictureContactus = new PictureBox();
            this.lblContactUS = new Label();
            this.lblExpireInfo = new Label();
            this.buttonLogin = new Button();
            this.buttonLogoff = new Button();
            this.lblExpireDate = new Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureContactus)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureContactus
            // 
            this.pictureContactus.Location = new Point(156, 88);
            this.pictureContactus.Name = "pictureContactus";
            this.pictureContactus.Size = new Size(348, 398);
            this.pictureContactus.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureContactus.TabIndex = 0;
            this.pictureContactus.TabStop = false;
            // 
            // lblContactUS
            // 
            this.lblContactUS.Location = new Point(151, 44);
            this.lblContactUS.Name = "lblContactUS";
            this.lblContactUS.Size = new Size(370, 25);
            this.lblContactUS.TabIndex = 1;
            this.lblContactUS.Text = "Contact us via Wechat to buy servers";
            this.lblContactUS.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblExpireInfo
            // 
            this.lblExpireInfo.Location = new Point(38, 509);
            this.lblExpireInfo.Name = "lblExpireInfo";
            this.lblExpireInfo.Size = new Size(330, 25);
            this.lblExpireInfo.TabIndex = 2;
            this.lblExpireInfo.Text = "Current Package Valid Until:";
            this.lblExpireInfo.TextAlign = ContentAlignment.MiddleRight;
            // 
            // buttonLogin
            // 
            this.buttonLogin.Location = new Point(241, 585);
            this.buttonLogin.Name = "buttonLogin";
            this.buttonLogin.Size = new Size(173, 51);
            this.buttonLogin.TabIndex = 3;
            this.buttonLogin.Text = "Login";
            this.buttonLogin.UseVisualStyleBackColor = true;
            this.buttonLogin.Click += new EventHandler(this.buttonLogin_Click);
            // 
            // buttonLogoff
            // 
            this.buttonLogoff.Location = new Point(241, 585);
            this.buttonLogoff.Name = "buttonLogoff";
            this.buttonLogoff.Size = new Size(173, 51);
            this.buttonLogoff.TabIndex = 4;
            this.buttonLogoff.Text = "Logoff";
            this.buttonLogoff.UseVisualStyleBackColor = true;
            this.buttonLogoff.Click += new EventHandler(this.buttonLogoff_Click);
            // 
            // lblExpireDate
            // 
            this.lblExpireDate.ForeColor = SystemColors.Highlight;
            this.lblExpireDate.Location = new Point(366, 509);
            this.lblExpireDate.Name = "lblExpireDate";
            this.lblExpireDate.Size = new Size(216, 25);
            this.lblExpireDate.TabIndex = 5;
            this.lblExpireDate.Text = "1900-01-01 01:01:01";
            // 
            // FormIAP
            // 
            this.AutoScaleDimensions = new SizeF(12F, 25F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(668, 687);
            this.Controls.Add(this.lblExpireDate);
            this.Controls.Add(this.buttonLogoff);
            this.Controls.Add(this.buttonLogin);
            this.Controls.Add(this.lblExpireInfo);
            this.Controls.Add(this.lblContactUS);
            this.Controls.Add(this.pictureContactus);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormIAP";
            this.Text = "Buy Servers";
            this.Load += new EventHandler(this.FormIAP_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureContactus)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
