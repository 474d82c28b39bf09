/*
 * Opens the account dialog FormIAP once with a saved account and once without. Each time it checks
 * that the title is the decoded email, the expiry label matches, and Login or Logoff is offered to
 * match isLogin.
 */
using System.Windows.Forms;
using Shadowsocks.Model;
using Shadowsocks.Util;
using Shadowsocks.View;
using Xunit;

namespace Shadowsocks.Tests
{
    public class FormTests
    {
        [Theory]
        [InlineData(true, "user@example.com", "2030-01-01 00:00:00")]
        [InlineData(false, "", "")]
        public void AccountDialogShowsTheSavedAccount(bool isLogin, string email, string expireDate)
        {
            Configuration config = Fresh.Config();
            // The fields are stored encoded, as LoginForm stores them, so the form must decode
            // them to pass.
            config.email = AFEUtil.simpleEncrpt(email);
            config.expireDate = AFEUtil.simpleEncrpt(expireDate);

            using (FormIAP form = new FormIAP(isLogin))
            {
                form.Show();
                Assert.Equal(email, form.Text);
                Assert.Equal(expireDate, Fresh.Find(form, "lblExpireDate").Text);
                Assert.Equal(!isLogin, Fresh.Find(form, "buttonLogin").Visible);
                Assert.Equal(isLogin, Fresh.Find(form, "buttonLogoff").Visible);
            }
        }
    }
}
