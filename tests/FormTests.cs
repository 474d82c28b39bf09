using System.Windows.Forms;
using Shadowsocks.Model;
using Shadowsocks.Util;
using Shadowsocks.View;
using Xunit;

namespace Shadowsocks.Tests
{
    public class FormTests
    {
        static Control Find(Form form, string name)
        {
            return form.Controls.Find(name, true)[0];
        }

        [Theory]
        [InlineData(true, "user@example.com", "2030-01-01 00:00:00")]
        [InlineData(false, "", "")]
        public void AccountDialogShowsTheSavedAccount(bool isLogin, string email, string expireDate)
        {
            Configuration config = Fresh.Config();
            config.email = AFEUtil.simpleEncrpt(email);
            config.expireDate = AFEUtil.simpleEncrpt(expireDate);

            using (FormIAP form = new FormIAP(isLogin))
            {
                form.Show();
                Assert.Equal(email, form.Text);
                Assert.Equal(expireDate, Find(form, "lblExpireDate").Text);
                Assert.Equal(!isLogin, Find(form, "buttonLogin").Visible);
                Assert.Equal(isLogin, Find(form, "buttonLogoff").Visible);
            }
        }
    }
}
