/*
 * Reprints a product label from a scanned code. Key presses on the form build up an input buffer;
 * Enter with more than nine characters starts a chain of three blocking HTTP GET lookups against
 * the configured host (gift, then serial number, then SKU), each parsed with Json.NET and feeding
 * its first result into the next query. If the SKU family is "400", the BarTender document opened
 * on Load gets its named substrings filled and prints to the configured printer. The Printing flag
 * blocks new input while a chain runs, and the engine and document are closed when the form
 * closes.
 */
using System;
using System.Threading.Tasks;
using Seagull.BarTender.Print;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Configuration;
using Newtonsoft.Json;

namespace LabelRe_Printer
{
    public class FormMain : Form
    {
        /// <summary>
        /// The engine is started in First_Setup and stopped in Finish; label is the document opened
        /// from it and reused for every print.
        /// </summary>
        Engine engine;
        LabelFormatDocument label;
        Result result;
        /// <summary>
        /// Read once from app settings when the form is built; Host prefixes every lookup path and
        /// Printer names the target printer.
        /// </summary>
        string Host = ConfigurationManager.AppSettings["Host"];
        string Printer = ConfigurationManager.AppSettings["Printer"];
        /// <summary>
        /// DataInput collects accepted characters until Enter; GiftID holds the code accepted for
        /// the current chain.
        /// </summary>
        string DataInput = "";
        string GiftID = "";

        /// <summary>
        /// Each lookup's result is kept in a field so the next step and PrintLabel can read it.
        /// </summary>
        GetGift DataGift;
        GetSN DataSN;
        GetSKU DataSKU;
        /// <summary>
        /// Set by an accepted Enter and cleared when the chain ends; while it is true, Key_Pressed
        /// ignores every key.
        /// </summary>
        bool Printing;

        public FormMain()
        {
            InitializeComponent();
        }

        // GET - GetInfo
        private async Task<string[]> GetInfo(string url)
        {
            string status;
            string res;
            using (HttpClient client = new HttpClient())
            {
                HttpResponseMessage response = await client.GetAsync(url);
                status = response.StatusCode.ToString();
                res = await response.Content.ReadAsStringAsync();
            }
            return new string[] { status, res };
        }

        // InfoGift
        private void InfoGift()
        {
            try
            {
                // Wait blocks the calling UI thread until the pool task finishes, and a network
                // failure reaches the catch below wrapped in an AggregateException.
                var task = Task.Run(() => GetInfo(Host + @"/shopfloor/gift/?GiftId=" + GiftID));
                task.Wait();
                // Any status other than OK ends the chain quietly by clearing Printing.
                if (task.Result[0].Equals("OK"))
                {
                    DataGift = JsonConvert.DeserializeObject<GetGift>(task.Result[1]);
                    InfoSN();
                }
                else
                {
                    Printing = false;
                }
            }
            catch
            {
                // Any exception, including an empty results array, repeats the same request by
                // calling this method again.
                InfoGift();
            }
        }

        // InfoSN
        private void InfoSN()
        {
            try
            {
                // Only the first serial number from the gift lookup is used.
                var task = Task.Run(() => GetInfo(Host + @"/shopfloor/productsn/?serialnumber=" + DataGift.results[0].SerialNumber));
                task.Wait();
                if (task.Result[0].Equals("OK"))
                {
                    DataSN = JsonConvert.DeserializeObject<GetSN>(task.Result[1]);
                    InfoSKU();
                }
                else
                {
                    Printing = false;
                }
            }
            catch
            {
                InfoSN();
            }
        }

        // InfoSKU
        private void InfoSKU()
        {
            try
            {
                var task = Task.Run(() => GetInfo(Host + @"/shopfloor/products/?sku_code=" + DataSN.results[0].SkuCode));
                task.Wait();
                if (task.Result[0].Equals("OK"))
                {
                    DataSKU = JsonConvert.DeserializeObject<GetSKU>(task.Result[1]);
                    // Only family "400" prints; any other family shows a message and ends the
                    // chain.
                    if (DataSKU.results[0].Family.Equals("400"))
                    {
                        PrintLabel();
                    }
                    else
                    {
                        MessageBox.Show("Model Này Không Được Hỗ Trợ!");
                        Printing = false;
                    }
                }
                else
                {
                    Printing = false;
                }
            }
            catch
            {
                InfoSKU();
            }
        }

        // PrintLabel
        private void PrintLabel()
        {
            try
            {
                // The scanned code, not the looked-up serial number, goes into lblSN.
                label.SubStrings["lblSN"].Value = GiftID;
                label.SubStrings["lblModelName"].Value = DataSKU.results[0].ModelName;
                label.SubStrings["lblCodeAffiliate"].Value = DataSKU.results[0].CodeAffiliate;
                label.SubStrings["lblCodeUPC"].Value = DataSKU.results[0].CodeUPC;
            }
            catch { }
            finally
            {
                // Because this is in finally, it prints even when an assignment above threw, and
                // fields not reached keep their values from the previous print.
                result = label.Print();
                if (result == Result.Failure)
                {
                    MessageBox.Show("Lỗi Trong Quá Trình In Tem\r\nHãy Khởi Động Lại Máy Tính & Máy In!");
                }
                Printing = false;
            }
        }

        // First_Setup
        private void First_Setup(object obj, EventArgs arg)
        {
            // Printing
            CheckForIllegalCrossThreadCalls = false;
            try
            {
                // Label.btw is loaded from the current working directory, which may differ from
                // the executable's folder.
                engine = new Engine(true);
                label = engine.Documents.Open(Directory.GetCurrentDirectory() + "\\Label.btw");
                engine.Window.Visible = false;
                label.PrintSetup.PrinterName = Printer;
                label.PrintSetup.IdenticalCopiesOfLabel = 1;
            }
            catch
            {
                // On failure engine or label can stay null.
                MessageBox.Show("Hãy Kiểm Tra Lại File Tem Hoặc Tên Máy In!");
            }
        }

        // Key_Pressed
        private void Key_Pressed(object obj, KeyPressEventArgs arg)
        {
            if (!Printing)
            {
                // Only ASCII digits (48–57) and letters (65–90, 97–122) are buffered, so any other
                // character is dropped.
                if ((arg.KeyChar >= 48 && arg.KeyChar <= 57) || (arg.KeyChar >= 65 && arg.KeyChar <= 90) || (arg.KeyChar >= 97 && arg.KeyChar <= 122))
                {
                    DataInput += arg.KeyChar.ToString();
                }
                if (arg.KeyChar == (char)Keys.Enter)
                {
                    DataInput = DataInput.ToUpper();
                    // For example, "abc123def4" (10 characters) becomes "ABC123DEF4" and starts a
                    // lookup, while nine characters or fewer are discarded.
                    if (DataInput.Length > 9)
                    {
                        Printing = true;
                        GiftID = DataInput;
                        labelScan.Text = GiftID;
                        // Runs synchronously on the UI thread, so the form does not respond until
                        // the chain ends.
                        InfoGift();
                    }
                    // The buffer is cleared on every Enter, accepted or not.
                    DataInput = "";
                }
            }
        }

        // Finish
        private void Finish(object obj, FormClosingEventArgs arg)
        {
            try
            {
                // Close
                label?.Close(SaveOptions.DoNotSaveChanges);
                // label?.Close allows for a failed setup, and any exception from Stop is
                // swallowed.
                engine.Stop();
            }
            catch { }
        }
        #region GUI
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Fixes the window size and wires the Load, KeyPress and FormClosing handlers that drive
        /// the whole scan-to-print flow.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.labelScan = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Italic);
            this.label1.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(393, 19);
            this.label1.TabIndex = 0;
            this.label1.Text = "Công Cụ In Lại Tem Hỗ Trợ 400 Seri - Minh Khoa Phát Triển";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Segoe UI Semibold", 10F, System.Drawing.FontStyle.Bold);
            this.label2.ForeColor = System.Drawing.SystemColors.MenuHighlight;
            this.label2.Location = new System.Drawing.Point(12, 39);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(98, 19);
            this.label2.TabIndex = 1;
            this.label2.Text = "Scan Để In Lại";
            // 
            // labelScan
            // 
            this.labelScan.Font = new System.Drawing.Font("Segoe UI Semibold", 32F, System.Drawing.FontStyle.Bold);
            this.labelScan.ForeColor = System.Drawing.Color.Green;
            this.labelScan.Location = new System.Drawing.Point(71, 75);
            this.labelScan.Name = "labelScan";
            this.labelScan.Size = new System.Drawing.Size(275, 59);
            this.labelScan.TabIndex = 2;
            this.labelScan.Text = "Minh Khoa";
            this.labelScan.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(421, 159);
            this.Controls.Add(this.labelScan);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(437, 198);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(437, 198);
            this.Name = "FormMain";
            this.ShowIcon = false;
            this.Text = "In Lại Tem";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Finish);
            this.Load += new System.EventHandler(this.First_Setup);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Key_Pressed);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelScan;
    }

    #region Model-IMS
    /// <summary>
    /// These classes match the JSON "results" arrays, and Json.NET ignores by default any JSON
    /// properties not declared here.
    /// </summary>
    public class GetGift
    {
        public ResultGift[] results { get; set; }
    }

    public class ResultGift
    {
        public string SerialNumber { get; set; }
    }

    public class GetSN
    {
        public ResultSN[] results { get; set; }
    }

    public class ResultSN
    {
        public string SkuCode { get; set; }
    }

    public class GetSKU
    {
        public ResultSKU[] results { get; set; }
    }

    public class ResultSKU
    {
        /// <summary>
        /// Family is checked against "400", and the other three fields are copied onto the label.
        /// </summary>
        public string Family { get; set; }
        public string ModelName { get; set; }
        public string CodeUPC { get; set; }
        public string CodeAffiliate { get; set; }
    }
    #endregion
}
