/*
 * Saves scan settings and the chosen scanner to INI files in the folder returned by
 * Functions.profilelocation. Settings are first placed in the static fields of threadexchange,
 * which are shared by all callers. WriteOptions copies them into the "scanoptions" section of
 * ScanOptions.ini, adds scan=true, and applies the settopmost flag to frmMain. The helpers for
 * Scanners.ini read and write its "SelectedScanner" section.
 */
using System;
using Ini;
using Microsoft.Win32;
using System.Windows.Forms;

namespace TSscan_Client
{
    /// <summary>
    /// Holds no state of its own; each method opens a new IniFile on its path.
    /// </summary>
    class ScanOptions
    {
        /// <summary>
        /// Writes each threadexchange string field under a key of the same name, except that
        /// compresion goes to "compression" and datasourcecompression goes to
        /// "DataSourceCompression". Callers must fill threadexchange first, because unset fields
        /// still hold String.Empty, or "60" for quality.
        /// </summary>
        public void WriteOptions()
        {
            IniFile scanoptionsini = new IniFile(Functions.profilelocation("") + "ScanOptions.ini");
            scanoptionsini.IniWriteValue("scanoptions", "adf", threadexchange.adf);
            // scan is always written as "true"; it is not read from threadexchange.
            scanoptionsini.IniWriteValue("scanoptions", "scan", "true");
            scanoptionsini.IniWriteValue("scanoptions", "color", threadexchange.color);
            scanoptionsini.IniWriteValue("scanoptions", "duplex", threadexchange.duplex);
            scanoptionsini.IniWriteValue("scanoptions", "resolution", threadexchange.resolution);
            scanoptionsini.IniWriteValue("scanoptions", "scanner", threadexchange.scanner);
            scanoptionsini.IniWriteValue("scanoptions", "size", threadexchange.size);
            scanoptionsini.IniWriteValue("scanoptions", "quality", threadexchange.quality);
            scanoptionsini.IniWriteValue("scanoptions", "localdialog", threadexchange.localdialog);
            scanoptionsini.IniWriteValue("scanoptions", "progress", threadexchange.progress);
            scanoptionsini.IniWriteValue("scanoptions", "format", threadexchange.format);
            scanoptionsini.IniWriteValue("scanoptions", "compression", threadexchange.compresion);
            scanoptionsini.IniWriteValue("scanoptions", "filename", threadexchange.filename);
            scanoptionsini.IniWriteValue("scanoptions", "brightness", threadexchange.brightness);
            scanoptionsini.IniWriteValue("scanoptions", "contrast", threadexchange.contrast);
            scanoptionsini.IniWriteValue("scanoptions", "PDFCompression", threadexchange.PDFCompression);
            scanoptionsini.IniWriteValue("scanoptions", "ask", threadexchange.ask);
            scanoptionsini.IniWriteValue("scanoptions", "autobright", threadexchange.autobright);
            scanoptionsini.IniWriteValue("scanoptions", "DataSourceCompression", threadexchange.datasourcecompression);
            scanoptionsini.IniWriteValue("scanoptions", "region", threadexchange.region);
            scanoptionsini.IniWriteValue("scanoptions", "regiondriver",threadexchange.regiondriver);
            scanoptionsini.IniWriteValue("scanoptions", "left", threadexchange.left);
            scanoptionsini.IniWriteValue("scanoptions", "top", threadexchange.top);
            scanoptionsini.IniWriteValue("scanoptions", "right", threadexchange.right);
            scanoptionsini.IniWriteValue("scanoptions", "bottom", threadexchange.bottom);
            scanoptionsini.IniWriteValue("scanoptions", "datasourcenoui", threadexchange.datasourcenoui);
            scanoptionsini.IniWriteValue("scanoptions", "DSAsk", threadexchange.DSAsk);
            scanoptionsini.IniWriteValue("scanoptions", "logging", threadexchange.logging);
            scanoptionsini.IniWriteValue("scanoptions", "threshold", threadexchange.threshold);
            scanoptionsini.IniWriteValue("scanoptions", "skipifblank", threadexchange.skipifblank);
            scanoptionsini.IniWriteValue("scanoptions", "deskew", threadexchange.deskew);
            scanoptionsini.IniWriteValue("scanoptions", "crop", threadexchange.crop);
            scanoptionsini.IniWriteValue("scanoptions", "invert", threadexchange.invert);
            scanoptionsini.IniWriteValue("scanoptions", "ocr", threadexchange.ocr);
            scanoptionsini.IniWriteValue("scanoptions", "settopmost", threadexchange.settopmost);
            // bool.Parse accepts only "true" or "false", in any case. Anything else, including the
            // empty default, throws and is ignored, so frmMain.settopmost keeps its old value
            // while the INI entry above is still written.
            try
            {
                frmMain.settopmost = bool.Parse(threadexchange.settopmost);
            }
            catch (Exception) { }

        }
        /// <summary>
        /// Returns the raw pagesizes entry; it is not split or checked here.
        /// </summary>
        public string ReadPageSize()
        {
            IniFile scannerini = new IniFile(Functions.profilelocation("") + "Scanners.ini");
            return scannerini.IniReadValue("SelectedScanner", "pagesizes");
        }
        public string ReadResolutions()
        {
            IniFile scannerini = new IniFile(Functions.profilelocation("") + "Scanners.ini");
            return scannerini.IniReadValue("SelectedScanner", "resolutions");
        }
        /// <summary>
        /// Changes only the scanner key of SelectedScanner; the pagesizes and resolutions entries
        /// read above are left as they are.
        /// </summary>
        public void WriteSelectedScanner(string scanner)
        {
            IniFile scannerini = new IniFile(Functions.profilelocation("") + "Scanners.ini");
            scannerini.IniWriteValue("SelectedScanner", "scanner", scanner);
        }
    }



    /// <summary>
    /// All fields are static, so every instance and thread sees the same values; the empty
    /// constructor adds no per-instance state.
    /// </summary>
    class threadexchange
    {
        public threadexchange()
        {
        }


        /// <summary>
        /// Options are kept as strings and written to the INI unchanged; settopmost is converted to
        /// a bool only inside WriteOptions.
        /// </summary>
        public static string format = String.Empty;
        public static string filename = String.Empty;
        public static string compresion = String.Empty;
        public static string resolution = String.Empty;
        public static string color = String.Empty;
        /// <summary>
        /// quality is the only string field with a non-empty default, so an unset quality is
        /// written as 60.
        /// </summary>
        public static string quality = "60";
        public static string scanner = String.Empty;
        public static string adf = String.Empty;
        public static string duplex = String.Empty;
        public static string localdialog = String.Empty;
        public static string progress = String.Empty;
        public static string size = String.Empty;
        public static string brightness = String.Empty;
        public static string contrast = String.Empty;
        public static string PDFCompression = String.Empty;
        public static string ask = String.Empty;
        public static string autobright = String.Empty;
        public static string datasourcecompression = String.Empty;
        public static string region = String.Empty;
        public static string regiondriver = String.Empty;
        public static string left = String.Empty;
        public static string top = String.Empty;
        public static string right = String.Empty;
        public static string bottom = String.Empty;
        public static string datasourcenoui = String.Empty;
        public static string DSAsk = String.Empty;
        public static string logging = String.Empty;
        public static string threshold = String.Empty;
        public static string skipifblank = String.Empty;
        public static string settopmost = String.Empty;
       
        public static string deskew = String.Empty;
        public static string crop = String.Empty;
        public static string invert = String.Empty;
        /// <summary>
        /// bitonal is the only field that is not a string, and WriteOptions does not write it.
        /// </summary>
        public static bool bitonal = false;
        public static string ocr = String.Empty;

    }
}
