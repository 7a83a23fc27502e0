using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using LogTools;
using MarkCSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MarkCSharp.Tests
{
    /// <summary>
    /// The real Form1 shown on its own UI thread, its Load reading the shipped Config.xml, the card
    /// stand-in as the device and the controller on "ctrl", the other end of COM1 (stubs/start.sh test).
    /// The form is never closed: Form1_FormClosing kills the process.
    /// </summary>
    public class Station : IDisposable
    {
        public const string LogDir = "Log"; // beside the exe, which is the tests' current folder
        public Form1 Form;
        public SerialPort Controller;

        public Station()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            ManualResetEvent shown = new ManualResetEvent(false);
            Thread ui = new Thread(delegate ()
            {
                Form = new Form1();
                Form.Shown += delegate { shown.Set(); };
                Application.Run(Form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(shown.WaitOne(30000), "Form1 did not come up");
            Controller = new SerialPort("ctrl", 9600);
            Controller.NewLine = "\r\n";
            Controller.ReadTimeout = 3000;
            Controller.Open();
        }

        /// <summary>
        /// Form1's receive thread never returns, and the test run can't end while it waits in a
        /// read: it is woken and the port closed under it, so that it ends on its next read with
        /// "Specified port is not open" (printed, and let pass by the test host).
        /// </summary>
        public void Dispose()
        {
            Controller.Write("x");
            Thread.Sleep(50);
            Form1._tempcom.Close();
        }

        public string Ask(string packet)
        {
            Send(packet);
            return Controller.ReadLine();
        }

        public void Send(string packet)
        {
            Thread.Sleep(300); // Form1 drops what arrives while it finishes the last packet
            Controller.Write(packet + "\r");
        }

        public string ControlText(string name)
        {
            return (string)Form.Invoke(new Func<string>(delegate { return Form.Controls[name].Text; }));
        }

        public void ClickAutoMarking()
        {
            Form.Invoke(new Action(delegate { ((Button)Form.Controls["button1"]).PerformClick(); }));
        }

        public static int Outputs()
        {
            return File.Exists("MarkEzd-out.txt") ? int.Parse(File.ReadAllText("MarkEzd-out.txt").Trim()) : 0;
        }

        public static bool WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 5000)
                {
                    return false;
                }
                Thread.Sleep(5);
            }
            return true;
        }
    }

    [CollectionDefinition("station")]
    public class StationCollection : ICollectionFixture<Station> { }

    [Collection("station")]
    public class JobTests
    {
        readonly Station m_station;

        public JobTests(Station station)
        {
            m_station = station;
        }

        [Fact]
        public void StartRaisesReadyOutput()
        {
            Assert.Equal(1, Station.Outputs() & 1);
        }

        [Fact]
        public void StartWithoutComPortStaysUpAndNotReady()
        {
            // The program run from a folder with no COM1: once its message is answered, it must stay up.
            string folder = Path.Combine(Path.GetTempPath(), "MarkCSharp-nocom");
            string outputs = Path.Combine(folder, "MarkEzd-out.txt");
            Directory.CreateDirectory(folder);
            File.Delete(outputs);
            Process program = Process.Start(new ProcessStartInfo("mono", "\"" + Path.GetFullPath("MarkCSharp.exe") + "\"") { UseShellExecute = false, WorkingDirectory = folder });
            try
            {
                Process click = Process.Start(new ProcessStartInfo("sh", "-c \"w=$(timeout 30 xdotool search --sync --onlyvisible --name '^OK$' | head -1) && [ -n \\\"$w\\\" ] && xdotool mousemove --window $w 10 10 click 1\"") { UseShellExecute = false });
                click.WaitForExit();
                Assert.True(click.ExitCode == 0, "message not answered"); // else a missing message would pass as staying up
                Assert.False(program.WaitForExit(3000), "program ended");
                Assert.False(File.Exists(outputs), "ready raised");
            }
            finally
            {
                if (!program.HasExited) // else Kill throws and hides the failure above
                {
                    program.Kill();
                }
            }
        }

        [Fact]
        public void LoadTemplateAnswersAndShowsPath()
        {
            Assert.Equal("GA,OK", m_station.Ask("GA,A"));
            Assert.Equal("A.ezd", m_station.ControlText("txtPath"));

            File.WriteAllText("../x.ezd", "SN=1\n"); // exists, but outside the template folder
            try
            {
                Assert.Equal("GA,NG", m_station.Ask("GA,../x"));
                Assert.Equal("GA,NG", m_station.Ask("GA,nothere"));
            }
            finally
            {
                File.Delete("../x.ezd");
            }
        }

        [Fact]
        public void ChangeTextAnswers()
        {
            Assert.Equal("GA,OK", m_station.Ask("GA,A"));
            Assert.Equal("C2,OK", m_station.Ask("C2,SN,A0002"));
            Assert.Equal("C2,NG", m_station.Ask("C2,zz,1"));
            m_station.Send("C2,SN"); // odd count: no answer, so the next answer is the next packet's
            Assert.Equal("C2,OK", m_station.Ask("C2,DATE,2027-01-01"));
        }

        [Fact]
        public void AutoMarkingMarksOnSignalAfterStopAndStart()
        {
            Assert.Equal("GA,OK", m_station.Ask("GA,A"));
            m_station.ClickAutoMarking();
            m_station.ClickAutoMarking();
            Thread.Sleep(300);
            m_station.ClickAutoMarking();
            Assert.Equal("停止自动打标", m_station.ControlText("button1"));

            // A fifo as the marks file holds the stand-in's mark until the line is read.
            File.Delete("MarkEzd-marks.txt");
            Process.Start(new ProcessStartInfo("mkfifo", "MarkEzd-marks.txt") { UseShellExecute = false }).WaitForExit();
            try
            {
                File.WriteAllText("MarkEzd-in.txt", "1");
                Assert.True(Station.WaitFor(() => Station.Outputs() == 3), "marking output not on");
                File.WriteAllText("MarkEzd-in.txt", "0");
                Assert.Equal("A0001\t2026-12-13\n", File.ReadAllText("MarkEzd-marks.txt"));
                Assert.True(Station.WaitFor(() => Station.Outputs() == 5), "end output not pulsed");
                Assert.True(Station.WaitFor(() => Station.Outputs() == 1), "outputs not back to ready");
            }
            finally
            {
                m_station.ClickAutoMarking();
                File.Delete("MarkEzd-in.txt");
                File.Delete("MarkEzd-marks.txt");
            }
        }

        [Fact]
        public void LogReachesListAndDayFile()
        {
            WriteLog.ShowMessageToList("测试日志", true);
            string last = (string)m_station.Form.Invoke(new Func<string>(delegate
            {
                ListBox list = (ListBox)m_station.Form.Controls["listBox1"];
                return (string)list.Items[list.Items.Count - 1];
            }));
            Assert.EndsWith("测试日志", last);
            string day = Path.Combine(Station.LogDir, DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            Assert.Contains(last, File.ReadAllText(day));
        }
    }
}
