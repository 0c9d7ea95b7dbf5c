// Stand-in for the BarTender print engine SDK (Seagull.BarTender.Print) and its printer, with only the
// members FormMain calls. A template is plain text, one name=value line a named substring; the printer is
// the file that PrinterName names, and a print appends the label's name=value lines to it.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Seagull.BarTender.Print
{
    public enum Result { Success, Failure }

    public enum SaveOptions { DoNotSaveChanges }

    public class Engine
    {
        public Engine(bool start) { }

        public Documents Documents { get; } = new Documents();
        public Window Window { get; } = new Window();

        public void Stop() { }
    }

    public class Window
    {
        public bool Visible { get; set; }
    }

    public class Documents
    {
        // Open
        public LabelFormatDocument Open(string fileName)
        {
            return new LabelFormatDocument(File.ReadAllLines(fileName));
        }
    }

    public class PrintSetup
    {
        public string PrinterName { get; set; }
        public int IdenticalCopiesOfLabel { get; set; }
    }

    public class SubString
    {
        public string Value { get; set; }
    }

    public class LabelFormatDocument
    {
        public PrintSetup PrintSetup { get; } = new PrintSetup();
        public Dictionary<string, SubString> SubStrings { get; }

        public LabelFormatDocument(string[] lines)
        {
            SubStrings = lines.Select(line => line.Split(new[] { '=' }, 2))
                .ToDictionary(pair => pair[0], pair => new SubString { Value = pair[1] });
        }

        // Print
        public Result Print()
        {
            try
            {
                for (int copy = 0; copy < PrintSetup.IdenticalCopiesOfLabel; copy++)
                {
                    File.AppendAllLines(PrintSetup.PrinterName, SubStrings.Select(s => s.Key + "=" + s.Value.Value).Concat(new[] { "" }));
                }
                return Result.Success;
            }
            catch
            {
                return Result.Failure;
            }
        }

        public void Close(SaveOptions options) { }
    }
}
