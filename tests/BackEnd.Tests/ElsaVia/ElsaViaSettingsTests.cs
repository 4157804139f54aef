using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using BackEnd.Tests.CubeClient;
using MpsServer;
using Xunit;

namespace BackEnd.Tests.ElsaVia
{
    /// <summary>
    /// The settings dialog, stored settings, alerts and forced log-off: `Host.exe elsavia` in a process of its own (the
    /// dialog needs the message loop, which WinForms under Mono keeps per process), the stub MPS server and the SMTP
    /// stand-in in-process; the SMS gateway stand-in prints in the host's output.
    /// </summary>
    public class ElsaViaSettingsTests : IDisposable
    {
        readonly Server _mps = MpsClientTests.StartServer();
        readonly SmtpServer.Server _smtp = StartSmtp();
        readonly List<string> _lines = new List<string>(), _mails = new List<string>();
        Process _host;

        static SmtpServer.Server StartSmtp()
        {
            var rnd = new Random();
            for (int i = 0; ; i++)
            {
                try { return new SmtpServer.Server(rnd.Next(20000, 32767)); }
                catch (SocketException) when (i < 20) { }
            }
        }

        public ElsaViaSettingsTests()
        {
            _smtp.Output = m => { lock (_mails) _mails.Add(m); };
        }

        void Launch(params string[] commands)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Host.exe") + "\" elsavia")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            info.EnvironmentVariables["TZ"] = "Asia/Taipei";
            _host = Process.Start(info);
            _host.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
            _host.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add("stderr: " + e.Data); };
            _host.BeginOutputReadLine();
            _host.BeginErrorReadLine();
            Run(commands);
        }

        void Quit()
        {
            try { _host.StandardInput.WriteLine("quit"); }
            catch (IOException) { }
            if (!_host.WaitForExit(10000)) _host.Kill();
            lock (_lines) _lines.Clear();
        }

        void Start(params string[] commands)
        {
            Launch(commands);
            Wait(@"^log: Connection 1, Logon success\.");
            Wait(@"^log: Connection 2, Logon success\.");
        }

        void Run(params string[] commands)
        {
            foreach (string c in commands)
                _host.StandardInput.WriteLine(c);
        }

        /// <summary>The first of <paramref name="list"/> matching, waiting up to <paramref name="seconds"/>.</summary>
        static Match Wait(List<string> list, string pattern, int seconds = 15)
        {
            for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); ; Thread.Sleep(50))
            {
                string[] all;
                lock (list) all = list.ToArray();
                Match m = all.Select(l => Regex.Match(l, pattern)).FirstOrDefault(x => x.Success);
                if (m != null) return m;
                Assert.True(DateTime.UtcNow < end, "no line " + pattern + " among:\n" + string.Join("\n", all));
            }
        }

        Match Wait(string pattern, int seconds = 15) { return Wait(_lines, pattern, seconds); }

        Match Mail(string pattern) { return Wait(_mails, pattern); }

        /// <summary>Settings stored by a host run before (the alerter reads them at the start): alerts after 3 s.</summary>
        void AlertSettings()
        {
            Launch("settings " + _mps.Port + " demo pw " + _smtp.Port + " 3");
            Wait("^settings: ");
            Quit();
        }

        public void Dispose()
        {
            if (_host != null)
                Quit();
            _mps.Stop();
            _smtp.Stop();
        }

        [Fact]
        public void DialogSavesSettingsReconnectsToChosenServerAndTestAlertGoesOut()
        {
            Server other = MpsClientTests.StartServer();
            try
            {
                Start("settings " + _mps.Port + " demo pw", "connect");
                Run("dialog ok " + other.Port + " " + _smtp.Port + " 7", "properties");
                Wait("^dialog '.*': servers .*127.0.0.1:" + _mps.Port);
                Wait("^SMS from alert to 0900000000: 凱衛行情警示測試$");
                Mail(@"(?s)^mail from <alert@127\.0\.0\.1> to <alert@127\.0\.0\.1>:.*Subject: MC行情異常：Connection 1.*凱衛行情警示測試");
                Wait("^settings: 127.0.0.1:" + other.Port + " 127.0.0.1:" + other.Port + " account demo, alerts after 7 s: e-mail True 127.0.0.1:" + _smtp.Port + ", SMS True");
                Wait(@"^log: Connection 1, Logon \.\.\. \(Address=127\.0\.0\.1; Port=" + other.Port);
                Wait(@"^log: Connection 2, Logon \.\.\. \(Address=127\.0\.0\.1; Port=" + other.Port);
                Assert.True(other.Describe().Count() >= 2);
                Quit();
                Start("connect", "dialog cancel", "properties");
                Wait(@"^log: Connection 1, Logon \.\.\. \(Address=127\.0\.0\.1; Port=" + other.Port);
                Wait("^settings: 127.0.0.1:" + other.Port + " 127.0.0.1:" + other.Port + " account demo, alerts after 7 s: e-mail True 127.0.0.1:" + _smtp.Port + ", SMS True");
            }
            finally
            {
                other.Stop();
            }
        }

        [Fact]
        public void QuoteStallSendsMailAndSms()
        {
            AlertSettings();
            DateTime now = DateTime.UtcNow.AddHours(8); // a session from now on, whatever the day (stalls alert in sessions only)
            Start("connect", "session " + now.AddMinutes(-3).ToString("HH:mm", CultureInfo.InvariantCulture) + "-"
                + now.AddHours(1).ToString("HH:mm", CultureInfo.InvariantCulture), "rt 2 GC1 future tick trade CME");
            Wait("^log: Connection 2, 啟動警示設定為3秒$");
            Run("stop 2");
            Wait("^SMS from alert to 0900000000: Connection 2, 最後收到 GC1 行情時間為.*行情已暫停超出使用者設定界限\\(3秒\\)$");
            Mail(@"(?s)Subject: MC行情異常：Connection 2.*Connection 2, 最後收到 GC1 行情時間為\d{4}/\d\d/\d\d \d\d:\d\d:\d\d，行情已暫停");
        }

        [Fact]
        public void ForcedLogOffDisconnectsBothAndSendsTheDisconnectAlert()
        {
            AlertSettings();
            Start("connect");
            Assert.Equal(2, _mps.SysMessage(10, "logged on elsewhere"));
            Wait("^log: Connection [12], demo重複登入，已斷線。$");
            Wait("^ConnectionStatus .* eCS_OFFLINE$");
            Wait(@"^SMS from alert to 0900000000: 行情於 \d{4}/\d\d/\d\d \d\d:\d\d:\d\d 斷線$");
            Mail(@"(?s)Subject: MC行情斷線：Connection 1.*行情於 .* 斷線");
            Wait("^log: 行情斷線：寄送Email至 alert@127.0.0.1發送簡訊至 0900000000 $");
            Thread.Sleep(1000);
            Assert.Empty(_mps.Describe());
            Run("quit");
            Assert.True(_host.WaitForExit(10000), "the host ends once both log-off boxes are answered");
        }
    }
}
