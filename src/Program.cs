/*
 * Starts the application by running FormMain on a single-threaded apartment thread.
 */
using System;
using System.Windows.Forms;

namespace LabelRe_Printer
{
    static class Program
    {
        // Main
        [STAThread]
        static void Main()
        {
            Application.Run(new FormMain());
        }
    }
}
