/*
 * Implements the login dialog. On load it fills the email box with the saved email, decoded, and
 * sets its captions through I18N. The Login button stores both fields encoded, logs in with the
 * typed text, saves the configuration and closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Shadowsocks.Controller;
using Shadowsocks.Model;
using Shadowsocks.Util;

namespace Shadowsocks.View
{
    public class LoginForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label lblEmail;
        private TextBox textEmail;
        private Label lblPassword;
        private TextBox textPassword;
        private Button buttonLogin;

        public LoginForm()
        {
            InitializeComponent();
        }

        private void LoginForm_Load(object sender, EventArgs e)
        {
            textEmail.Text = AFEUtil.simplyDecrypt(Program.MainController.GetCurrentConfiguration().email);
            UpdateTexts();
        }

        private void UpdateTexts()
        {
            this.Text = I18N.GetString("Login");
            lblEmail.Text = I18N.GetString("Email");
            lblPassword.Text = I18N.GetString("Password");
            buttonLogin.Text = I18N.GetString("Login");
        }

        private void buttonLogin_Click(object sender, EventArgs e)
        {
            // Kept encoded; an empty field logs off through userLogin.
            Configuration config = Program.MainController.GetCurrentConfiguration();
            config.email = AFEUtil.simpleEncrpt(textEmail.Text);
            config.password = AFEUtil.simpleEncrpt(textPassword.Text);
            // The save comes after userLogin, so it also writes any change userLogin has made to
            // the same configuration object by then.
            AFEUtil.userLogin(textEmail.Text, textPassword.Text);
            Program.MainController.SaveConfig(config);
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. Pressing Enter clicks Login through AcceptButton, and the password
        /// box masks what is typed.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblEmail = new Label();
            this.textEmail = new TextBox();
            this.lblPassword = new Label();
            this.textPassword = new TextBox();
            this.buttonLogin = new Button();
            this.SuspendLayout();
            // 
            // lblEmail
            // 
            this.lblEmail.Location = new Point(38, 40);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.Size = new Size(150, 25);
            this.lblEmail.TabIndex = 0;
            this.lblEmail.Text = "Email";
            this.lblEmail.TextAlign = ContentAlignment.MiddleRight;
            // 
            // textEmail
            // 
            this.textEmail.Location = new Point(200, 37);
            this.textEmail.Name = "textEmail";
            this.textEmail.Size = new Size(300, 31);
            this.textEmail.TabIndex = 1;
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new Point(38, 100);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new Size(150, 25);
            this.lblPassword.TabIndex = 2;
            this.lblPassword.Text = "Password";
            this.lblPassword.TextAlign = ContentAlignment.MiddleRight;
            // 
            // textPassword
            // 
            this.textPassword.Location = new Point(200, 97);
            this.textPassword.Name = "textPassword";
            this.textPassword.Size = new Size(300, 31);
            this.textPassword.TabIndex = 3;
            this.textPassword.UseSystemPasswordChar = true;
            // 
            // buttonLogin
            // 
            this.buttonLogin.Location = new Point(241, 160);
            this.buttonLogin.Name = "buttonLogin";
            this.buttonLogin.Size = new Size(173, 51);
            this.buttonLogin.TabIndex = 4;
            this.buttonLogin.Text = "Login";
            this.buttonLogin.UseVisualStyleBackColor = true;
            this.buttonLogin.Click += new EventHandler(this.buttonLogin_Click);
            // 
            // LoginForm
            // 
            this.AcceptButton = this.buttonLogin;
            this.AutoScaleDimensions = new SizeF(12F, 25F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(600, 240);
            this.Controls.Add(this.buttonLogin);
            this.Controls.Add(this.textPassword);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.textEmail);
            this.Controls.Add(this.lblEmail);
            this.Name = "LoginForm";
            this.Text = "Login";
            this.Load += new EventHandler(this.LoginForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
