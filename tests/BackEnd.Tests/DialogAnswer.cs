using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace BackEnd.Tests
{
    // The host's user at a modal dialog: while in scope, answers the first visible form of type T on the
    // form's own thread, whichever thread shows it (Mono's WinForms timers fire only on their own thread).
    sealed class DialogAnswer<T> : IDisposable where T : Form
    {
        volatile bool done;
        readonly Thread poller;

        public DialogAnswer(Action<T> answer)
        {
            poller = new Thread(() =>
            {
                while (!done)
                {
                    T dlg = null;
                    try { dlg = Application.OpenForms.OfType<T>().FirstOrDefault(d => d.Visible); }
                    catch (InvalidOperationException) { }
                    if (dlg != null)
                    {
                        done = true;
                        dlg.BeginInvoke((MethodInvoker)(() => answer(dlg)));
                    }
                    Thread.Sleep(100);
                }
            }) { IsBackground = true };
            poller.Start();
        }

        public void Dispose() { done = true; poller.Join(); }
    }
}
