/*
 * Starts the WinForms application after updating a per-user run counter in the registry. On the
 * first run the code creates the key with ID "0". Each later run raises ID by one. Once ID reads
 * 1000, Main returns without opening the window, so the form opens on 1001 launches in all.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;


namespace ELNOVO
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("Test9999", true);
            if (null == rk)
            {
                RegistryKey r1 = Registry.CurrentUser.CreateSubKey("Test9999");
                if (null != r1)
                {
                    r1.SetValue("ID", "0");
                    r1.Close();
                }
            }
            else
            {
                // Convert.ToInt32 parses the stored string. A missing ID value comes back as null,
                // and null converts to 0.
                int v1 = Convert.ToInt32(rk.GetValue("ID"));
                if (v1 < 1000)
                {
                    v1++;
                    rk.SetValue("ID", v1.ToString());
                }
                else
                {
                        // This path leaves the counter at 1000, so every launch after this one
                        // also ends here.
                        return;
                }
                rk.Close();
            }

            Application.Run(new NT200new());
        }
    }
}
