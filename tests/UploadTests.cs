/*
 * Runs each of the four upload procedures against two devices named in FTD2XX_DEVICES, and one run
 * through the main window. Each device's .bin file in FTD2XX_DIR is compared with the update file,
 * zero-padded to a whole number of frames. The constructor writes 600 seeded random bytes to a
 * fresh temporary folder, which also receives the device files. Tests run one at a time and reset
 * the counters before starting workers. One more test deletes the file, closes the MessageBox that
 * results, and checks that the session still ends without counting a success.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ELNOVO;
using Xunit;

// ThreadDupdate's counters are static and shared by every session.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ELNOVO.Tests
{
    public class UploadTests
    {
        // A file that ends inside a frame, so that the zero padding of the last frame shows.
        readonly byte[] data = new byte[600];
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder. Another
        /// test's .bin files are then never among the two expected.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "elnovo-" + Guid.NewGuid().ToString("N"));
        readonly string file;

        public UploadTests()
        {
            // The fixed seed makes the data the same on every run.
            new Random(7).NextBytes(data);
            Directory.CreateDirectory(dir);
            file = Path.Combine(dir, "update.dat");
            File.WriteAllBytes(file, data);
            // Set before any session opens a device, so every device's received bytes land in this
            // folder.
            Environment.SetEnvironmentVariable("FTD2XX_DIR", dir);
        }

        /// <summary>
        /// Starts one session per attached device as the main window does, waits for all, and
        /// checks that both succeeded and that each device received the file.
        /// </summary>
        void Upload(string devices, Func<ThreadDupdate, ThreadStart> proc, int framedata)
        {
            Environment.SetEnvironmentVariable("FTD2XX_DEVICES", devices);
            ThreadDupdate.readynum = 0;
            ThreadDupdate.susnum = 0;
            // Two workers, matching the two devices that every caller lists. Each session is told
            // the device count is 2.
            Thread[] workers = new Thread[2];
            for (uint i = 0; i < workers.Length; i++)
            {
                ThreadDupdate session = new ThreadDupdate();
                session.ThreadDupdateset(i, (uint)workers.Length, file);
                workers[i] = new Thread(proc(session)) { IsBackground = true };
                workers[i].Start();
            }
            foreach (Thread worker in workers)
            {
                // A session that fails waits on its MessageBox, so the wait is bounded.
                Assert.True(worker.Join(60000));
            }
            // readynum 2 means both sessions ended, and susnum 2 means both succeeded.
            Assert.Equal(2, ThreadDupdate.readynum);
            Assert.Equal(2, ThreadDupdate.susnum);
            AssertEachDeviceReceived(framedata);
        }

        void AssertEachDeviceReceived(int framedata)
        {
            // The file length is rounded up to whole frames. With 600 bytes, 264 gives 3 frames
            // (792 bytes), 512 gives 2 (1024), 64 gives 10 (640) and 528 gives 2 (1056).
            byte[] expected = new byte[(data.Length + framedata - 1) / framedata * framedata];
            data.CopyTo(expected, 0);
            string[] received = Directory.GetFiles(dir, "*.bin");
            // One file per device serial, recreated empty at each handshake.
            Assert.Equal(2, received.Length);
            foreach (string device in received)
            {
                Assert.Equal(expected, File.ReadAllBytes(device));
            }
        }

        [Fact]
        public void NT200TroubleCodesReachEveryDevice()
        {
            Upload("NT200,NT200", s => s.ThreadNT200DTCProc, 264);
        }

        [Fact]
        public void NT200TroubleCodesReportAMissingFileAndStillEnd()
        {
            // A single device, opened as index 0 of a count of 1.
            Environment.SetEnvironmentVariable("FTD2XX_DEVICES", "NT200");
            File.Delete(file);
            ThreadDupdate.readynum = 0;
            ThreadDupdate.susnum = 0;
            ThreadDupdate session = new ThreadDupdate();
            session.ThreadDupdateset(0, 1, file);
            Thread worker = new Thread(session.ThreadNT200DTCProc) { IsBackground = true };
            worker.Start();
            // The session tells of the missing file in a MessageBox, which the test closes.
            Form box = null;
            // Polls for up to 600 × 100 ms, that is 60 seconds.
            for (int i = 0; i < 600 && box == null; i++)
            {
                Thread.Sleep(100);
                box = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            }
            Assert.NotNull(box);
            // The box is closed on the thread that owns it, hence Invoke.
            box.Invoke((MethodInvoker)box.Close);
            Assert.True(worker.Join(60000));
            // The session counts as ready but not as successful.
            Assert.Equal(1, ThreadDupdate.readynum);
            Assert.Equal(0, ThreadDupdate.susnum);
        }

        [Fact]
        public void NT200ProgramReachesEveryDevice()
        {
            Upload("NT200,NT200", s => s.ThreadNT200PROGRAMProc, 512);
        }

        [Fact]
        public void NT300ProgramReachesEveryDevice()
        {
            Upload("NT300,NT300", s => s.ThreadNT300PROGRAMProc, 64);
        }

        [Fact]
        public void NT300TroubleCodesReachEveryDeviceInTwoHalves()
        {
            // With 528-byte frames the 600 bytes need two frames, 1056 bytes with padding.
            Upload("NT300,NT300", s => s.ThreadNT300DTCProc, 528);
        }

        [Fact]
        public void WindowUpdatesEveryDeviceAndReportsTheResult()
        {
            Environment.SetEnvironmentVariable("FTD2XX_DEVICES", "NT300,NT300");
            NT200new window = null;
            ManualResetEvent shown = new ManualResetEvent(false);
            // WinForms needs its own STA thread with a message loop, which Application.Run
            // provides.
            Thread ui = new Thread(() =>
            {
                window = new NT200new();
                window.Shown += (sender, e) => shown.Set();
                Application.Run(window);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Invoke needs the window's handle, which exists once Shown has fired.
            Assert.True(shown.WaitOne(60000));
            Func<string, Control> find = name => window.Controls.Find(name, true)[0];
            window.Invoke((MethodInvoker)(() =>
            {
                // ReadOnly blocks only the user, so the path can be set in code.
                find("textBoxFile").Text = file;
                ((RadioButton)find("radioButtonNT300")).Checked = true;
                ((RadioButton)find("radioButtonDTC")).Checked = true;
                ((Button)find("buttonUpdate")).PerformClick();
            }));
            string result = "";
            // The label stays empty until the tick that finds every session ready.
            for (int i = 0; i < 600 && result.Length == 0; i++)
            {
                Thread.Sleep(100);
                result = (string)window.Invoke((Func<string>)(() => find("labelResult").Text));
            }
            ProgressBar bar = (ProgressBar)find("progressBar1");
            // Read after the result appears, so the bar holds the last tick's values. Both are
            // expected to be 600, the file length.
            int[] progress = (int[])window.Invoke((Func<int[]>)(() => new[] { bar.Value, bar.Maximum }));
            bool enabled = (bool)window.Invoke((Func<bool>)(() => find("buttonUpdate").Enabled));
            // Closing the window makes Application.Run return, so the UI thread can be joined.
            window.Invoke((MethodInvoker)window.Close);
            ui.Join();
            Assert.Equal("Succeeded: 2 of 2", result);
            Assert.Equal(new[] { data.Length, data.Length }, progress);
            Assert.True(enabled);
            AssertEachDeviceReceived(528);
        }
    }
}
