/*
 * Exposes a COM class whose login method opens a broker login dialog and returns the entered user
 * name and password through out parameters. It also returns the current calendar month. Before the
 * dialog opens, the method shows a 1x1 top-most form placed off screen, and it disposes both forms
 * after the dialog returns.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using Fenvivia;
namespace BelnoNo.TallaLio
{
    [ComVisible(true), Guid("6F82CBA2-8D99-4905-AB7D-210323BE352D"), ClassInterface(ClassInterfaceType.None), ProgId("BelnoNo.TallaLio64.1")]
    public class BelnoNo : IBelnoNo
    {
        #region IBelnoNo 成員

        public BelnoNo()
        {
        }

        public bool ShowLoginDialog(out string MCusername, out string MCpassword)
        {
            // The helper form is shown, focused and raised before the dialog is created, and it
            // lives only until the dialog's result is taken.
            Form _MyMainForm = new Form();
            _MyMainForm.Size = new Size(1, 1);
            _MyMainForm.StartPosition = FormStartPosition.Manual;
            Rectangle VirtualScreen = SystemInformation.VirtualScreen;
            _MyMainForm.Location = new Point(VirtualScreen.Bottom + 10, VirtualScreen.Right + 10);// 讓它顯現在真正螢幕外
            _MyMainForm.Show();
            _MyMainForm.Focus();
            _MyMainForm.BringToFront();
            _MyMainForm.ShowInTaskbar = false;
            _MyMainForm.TopMost = true;
            BrokerLoginDlg aa = new BrokerLoginDlg();
            // The dialog's return value is passed straight through to the COM caller.
            bool blnReturn = aa.ShowLoginDialog(out MCusername, out MCpassword);
            aa.Dispose();
            _MyMainForm.Dispose();
            return blnReturn;
        }

        #endregion
        /// <summary>
        /// Yields 1 to 12 from the local machine's date.
        /// </summary>
        public int getmonth()
        {
            return DateTime.Today.Month;
        }
    }
}
