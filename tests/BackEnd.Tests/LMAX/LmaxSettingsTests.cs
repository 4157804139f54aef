using System.Text;
using System.Windows.Forms;
using Com.Lmax.Api;
using LMAX.Common;
using Microsoft.Win32;
using Xunit;

namespace BackEnd.Tests.LMAX
{
    public class LmaxSettingsTests
    {
        [Fact]
        public void LoginDialogAndStorage_SaveAndReload()
        {
            var saved = new LoginParams("https://127.0.0.1/dlg", "demo", "demo", ProductType.Demo) { CacheDownloadedFiles = true };
            ParamsStorage.Save(saved, "BackEndTests");
            Assert.Equal(saved, ParamsStorage.Load("BackEndTests"));
            Assert.Same(LoginParams.Default, ParamsStorage.Load("BackEndTests.None"));

            using (var dlg = new LoginParamsDlg(null, "BackEndTests", "LMAX Settings", true))
            {
                dlg.Show();
                Assert.Equal(saved, dlg.Params);
                dlg.Controls["tbLogin"].Text = "other";
                ((Button)dlg.AcceptButton).PerformClick();
            }
            var reloaded = ParamsStorage.Load("BackEndTests");
            Assert.Equal("other", reloaded.UserName);
            Assert.Equal(saved.Url, reloaded.Url);
            Assert.True(reloaded.CacheDownloadedFiles && reloaded.UseHeartbeats);

            // the registry holds them protected for the user; a value saved in the clear before still loads
            using (var rk = Registry.CurrentUser.CreateSubKey(ProductPathInfo.ProductPathInfo.RegisterPath + @"\LMAX\BackEndTests"))
            {
                Assert.NotEqual(reloaded.AsString(), Encoding.UTF8.GetString(Assert.IsType<byte[]>(rk.GetValue("LoginSettings"))));
                rk.SetValue("LoginSettings", saved.AsString());
            }
            Assert.Equal(saved, ParamsStorage.Load("BackEndTests"));

            // an empty URL is filled from the product type's default
            using (var dlg = new LoginParamsDlg(new LoginParams("", "u", "p", ProductType.Live), "BackEndTests", "LMAX Settings", false))
                Assert.NotEqual("", dlg.Controls["tbURL"].Text);
        }

        [Fact]
        public void ReleaseComRef_LeavesManagedObjectsAlone()
        {
            object o = new object();
            Utils.ReleaseComRef(ref o);
            Utils.FinalReleaseComRef(new object());
            Assert.Null(o);
        }
    }
}
