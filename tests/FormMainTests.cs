/*
 * Drives FormMain through its load and key-press handlers and checks the label text it writes. One
 * server is started when the class is first used, and it answers lookups from data.json for every
 * test. Each test works in its own empty temp folder, so the Label.btw copied there and the
 * labels.txt read back are local to that test. ScanForm counts the dialogs each step raises, so a
 * test can assert how many messages that step showed.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ims;
using Xunit;

namespace LabelRe_Printer
{
    // FormMainTests: the real FormMain, reached through the events it wires, against the stand-ins of stubs/
    public class FormMainTests : IDisposable
    {
        static readonly ImsServer Server = StartServer();
        readonly string home = Directory.GetCurrentDirectory();
        /// <summary>
        /// A fresh random folder for each test instance, so one test's files do not carry over to
        /// the next.
        /// </summary>
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        readonly string first = Label("GIFT400001", "M401 Wireless", "AF-401", "012345678905");

        // ScanForm: Setup and Scan answer how many message boxes they showed, each closed by a timer
        class ScanForm : FormMain
        {
            public int Setup()
            {
                return MessageBoxes(() => OnLoad(EventArgs.Empty));
            }

            public int Scan(string code)
            {
                return MessageBoxes(() =>
                {
                    // Each character goes through OnKeyPress, and a final carriage return ends the
                    // code.
                    foreach (char key in code + "\r")
                    {
                        OnKeyPress(new KeyPressEventArgs(key));
                    }
                });
            }

            static int MessageBoxes(Action action)
            {
                int shown = 0;
                // A Forms timer ticks only while a message loop runs, so its ticks come while a
                // modal dialog is shown inside action. Each tick closes every open form other than
                // FormMain and adds one to the count for each.
                using (Timer timer = new Timer { Interval = 100 })
                {
                    timer.Tick += (obj, arg) =>
                    {
                        foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(form => !(form is FormMain)).ToList())
                        {
                            shown++;
                            dialog.Close();
                        }
                    };
                    timer.Start();
                    action();
                }
                return shown;
            }
        }

        static ImsServer StartServer()
        {
            ImsServer server = new ImsServer(ConfigurationManager.AppSettings["Host"], Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
            server.Start();
            return server;
        }

        public FormMainTests()
        {
            // The current directory is process-wide, so it is switched here and restored in
            // Dispose before the folder is deleted.
            Directory.SetCurrentDirectory(folder);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(home);
            Directory.Delete(folder, true);
        }

        static ScanForm StartForm()
        {
            // Loading expects Label.btw in the current folder, and Setup must then show no
            // message.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Label.btw"), "Label.btw");
            ScanForm form = new ScanForm();
            Assert.Equal(0, form.Setup());
            return form;
        }

        static string Label(string sn, string model, string affiliate, string upc)
        {
            return "lblSN=" + sn + "\nlblModelName=" + model + "\nlblCodeAffiliate=" + affiliate + "\nlblCodeUPC=" + upc + "\n\n";
        }

        static string Printed()
        {
            // A missing file reads as empty, meaning nothing was printed.
            return File.Exists("labels.txt") ? File.ReadAllText("labels.txt") : "";
        }

        [Fact]
        public void ScanPrintsOneLabelOfTheLookedUpProduct()
        {
            using (ScanForm form = StartForm())
            {
                // A lowercase code with a hyphen is expected to show as GIFT400001 and to print
                // with no message.
                Assert.Equal(0, form.Scan("gift-400001"));
                Assert.Equal("GIFT400001", form.Controls["labelScan"].Text);
                Assert.Equal(first, Printed());
                form.Scan("GIFT400002");
                Assert.Equal(first + Label("GIFT400002", "M402 Pro", "AF-402", "012345678912"), Printed());
            }
        }

        [Fact]
        public void CodeShorterThanTenIsDiscarded()
        {
            using (ScanForm form = StartForm())
            {
                // Nine characters, one short of ten: nothing is shown or printed, and the next
                // full code still prints.
                form.Scan("GIFT40000");
                Assert.NotEqual("GIFT40000", form.Controls["labelScan"].Text);
                Assert.Equal("", Printed());
                form.Scan("GIFT400001");
                Assert.Equal(first, Printed());
            }
        }

        [Fact]
        public void UnknownCodeEndsQuietly()
        {
            using (ScanForm form = StartForm())
            {
                Assert.Equal(0, form.Scan("GIFT999999"));
                Assert.Equal("", Printed());
                form.Scan("GIFT400001");
                Assert.Equal(first, Printed());
            }
        }

        [Fact]
        public void UnsupportedModelShowsMessageAndPrintsNothing()
        {
            using (ScanForm form = StartForm())
            {
                // This code's product is expected to be unsupported and to raise exactly one
                // message.
                Assert.Equal(1, form.Scan("GIFT500001"));
                Assert.Equal("", Printed());
            }
        }

        [Fact]
        public void FailuresShowTheirMessages()
        {
            // No Label.btw has been copied yet, so loading shows one message.
            using (ScanForm form = new ScanForm())
            {
                Assert.Equal(1, form.Setup());
            }
            // A folder in the place of labels.txt is expected to make printing fail and raise one
            // message.
            Directory.CreateDirectory("labels.txt");
            using (ScanForm form = StartForm())
            {
                Assert.Equal(1, form.Scan("GIFT400001"));
            }
        }
    }
}
