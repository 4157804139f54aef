// Host stand-in: a plain console program in place of the trading platform that loads the plug-ins.
// `Host.exe <plug-in>` creates the plug-in's start class with `new` (one PluginHost subclass per plug-in,
// one file each), then reads typed commands from standard input, one per line, and runs each on the
// UI thread (a WinForms message loop), where the plug-in and its call-backs live. `wait N` pauses the
// reading for N seconds while events go on arriving; `quit` or the end of input stops the plug-in.
// A message box that a plug-in shows is answered as the host's user would: printed, then its default button pressed.
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Host
{
    public abstract class PluginHost
    {
        public abstract string Name { get; }
        public abstract void Start();
        public abstract bool Command(string cmd, string[] args);
        public virtual void Stop() { }
        public static Action<string> Output = s => Console.WriteLine(s);
        public static void Print(string format, params object[] args)
        {
            Output(args.Length == 0 ? format : string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args));
        }
    }

    static class Program
    {
        static System.Threading.Timer messageBoxes;
        static Form answered;

        [STAThread]
        static int Main(string[] args)
        {
            var hosts = typeof(Program).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(PluginHost)) && !t.IsAbstract)
                .Select(t => (PluginHost)Activator.CreateInstance(t)).ToList();
            var host = args.Length > 0 ? hosts.FirstOrDefault(h => h.Name == args[0]) : null;
            if (host == null)
            {
                Console.WriteLine("usage: Host.exe <" + string.Join("|", hosts.Select(h => h.Name)) + ">");
                return 1;
            }
            var ui = new Form { ShowInTaskbar = false, WindowState = FormWindowState.Minimized };
            ui.Load += (s, e) =>
            {
                ui.Hide();
                host.Start();
                new Thread(() => ReadCommands(host, ui)) { IsBackground = true }.Start();
            };
            messageBoxes = new System.Threading.Timer(AnswerMessageBox, null, 200, 200);
            Application.Run(ui);
            return 0;
        }

        // on the box's own thread (Mono's WinForms timers fire only on the thread that made them); the newest box first,
        // since a box shown while another is open runs inside that one's modal loop, which ends only after it
        static void AnswerMessageBox(object state)
        {
            Form box = null;
            try { box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm"); }
            catch (InvalidOperationException) { }
            if (box == null || box == answered)
                return;
            answered = box;
            box.BeginInvoke((MethodInvoker)delegate
            {
                var text = box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                PluginHost.Print("messagebox '{0}': {1}", box.Text, text != null ? text.GetValue(box) : "");
                box.AcceptButton.PerformClick();
            });
        }

        static void ReadCommands(PluginHost host, Form ui)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                    continue;
                if (words[0] == "quit")
                    break;
                if (words[0] == "wait")
                {
                    Thread.Sleep(TimeSpan.FromSeconds(words.Length > 1 ? double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture) : 1));
                    continue;
                }
                PluginHost.Print("> " + line);
                ui.Invoke((MethodInvoker)delegate
                {
                    try
                    {
                        if (!host.Command(words[0], words.Skip(1).ToArray()))
                            PluginHost.Print("unknown command: " + words[0]);
                    }
                    catch (Exception ex)
                    {
                        PluginHost.Print("error: " + ex);
                    }
                });
            }
            ui.Invoke((MethodInvoker)delegate
            {
                try { host.Stop(); }
                catch (Exception ex) { PluginHost.Print("error: " + ex); }
                Application.Exit();
            });
        }
    }
}
