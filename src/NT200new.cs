/*
 * Drives the update window. Browse puts the chosen path into the read-only box. Update resets
 * ThreadDupdate's static counters and starts one background worker per FTDI device it counts,
 * choosing one of four session procedures by model and file kind. The 200 ms timer then reads
 * those counters into the progress bar and result label. sessioncount is the only state carried
 * from the click to the ticks, and the counters must be reset before the first worker starts.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using FTD2XX_NET;

namespace ELNOVO
{
    /// <summary>
    /// The main window. Update starts one ThreadDupdate session per attached device, on a worker
    /// thread each, and the timer shows their shared progress until every session has ended.
    /// </summary>
    public partial class NT200new : Form
    {
        /// <summary>
        /// Number of sessions started by the last Update. Each tick compares readynum with it, so
        /// it is set before the timer starts.
        /// </summary>
        int sessioncount;

        public NT200new()
        {
            InitializeComponent();
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                textBoxFile.Text = openFileDialog1.FileName;
            }
        }

        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            if (textBoxFile.Text.Trim().Length == 0)
            {
                MessageBox.Show("Please choose the update file first.");
                return;
            }
            // Without this reset a second run would still count the first run's finished and
            // successful sessions, and the first tick would end it at once.
            ThreadDupdate.readynum = 0;
            ThreadDupdate.susnum = 0;
            ThreadDupdate.processnum = 0;
            uint ftdiDeviceCount = 0;
            new FTDI().GetNumberOfDevices(ref ftdiDeviceCount);
            // With no device attached one session still runs, so that its own message tells the user.
            sessioncount = Math.Max((int)ftdiDeviceCount, 1);
            for (uint i = 0; i < sessioncount; i++)
            {
                ThreadDupdate session = new ThreadDupdate();
                // Each session gets its own index and the real device count, which is 0 when the
                // single fallback session runs.
                session.ThreadDupdateset(i, ftdiDeviceCount, textBoxFile.Text);
                ThreadStart proc;
                if (radioButtonNT200.Checked)
                {
                    proc = radioButtonDTC.Checked ? new ThreadStart(session.ThreadNT200DTCProc) : session.ThreadNT200PROGRAMProc;
                }
                else
                {
                    proc = radioButtonDTC.Checked ? new ThreadStart(session.ThreadNT300DTCProc) : session.ThreadNT300PROGRAMProc;
                }
                // Background threads don't keep the process alive if the window is closed while a
                // session is still running.
                new Thread(proc) { IsBackground = true }.Start();
            }
            // The button stays disabled until every session is ready, so no new run can reset the
            // shared counters under running workers.
            buttonUpdate.Enabled = false;
            labelResult.Text = "";
            progressBar1.Value = 0;
            timer1.Start();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Max with 1 keeps Maximum at 1 or more before processmax is known. Min keeps Value
            // within Maximum, because ProgressBar throws when Value exceeds it. For example,
            // processmax 0 and processnum 0 give Maximum 1 and Value 0.
            progressBar1.Maximum = Math.Max(ThreadDupdate.processmax, 1);
            progressBar1.Value = Math.Min(ThreadDupdate.processnum, progressBar1.Maximum);
            if (ThreadDupdate.readynum >= sessioncount)
            {
                timer1.Stop();
                buttonUpdate.Enabled = true;
                labelResult.Text = "Succeeded: " + ThreadDupdate.susnum + " of " + sessioncount;
            }
        }
    }
}
