/*
 * Localizes Windows Forms controls and string fields from per-language XML files, and also
 * generates those files. Generation walks forms and classes and writes each non-blank text as an
 * id element whose key is two deterministic hashes, of an owner name and of the text, joined by a
 * dot. Translation walks the same controls the same way, rebuilds the key from the current text,
 * and swaps in the loaded text when the key is found. The language comes from a custom delegate or
 * a config.xml, and its folder comes from a registry value or a Languages folder beside the
 * assembly. MergeXMLs concatenates generated files into one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Windows.Forms;
using System.Diagnostics;
using BelreTo.Utils;

namespace DalbeDor
{
    public class LanguageManager
    {
        /// <summary>
        /// Matched against a control's Tag with Equals, so the Tag must be a string with exactly
        /// this value. Such a control is skipped, and so is its whole subtree.
        /// </summary>
        private const string LOCALIZATION_DISABLED = "LocalizationDisabled";
        private string languageDirectory = "";
        /// <summary>
        /// Maps key to translated text for one loaded language, filled by ReadFromXML. Each
        /// instance has its own map.
        /// </summary>
        private Dictionary<string, string> controlTextLocalization = new Dictionary<string, string>();
        /// <summary>
        /// Keys already written during the current generation run. The list is static, so all
        /// writers share it, and GenerateLanguageXml clears it at the start of each run.
        /// </summary>
        private static List<string> originalValues = new List<string>();

        /// <summary>
        /// When GetSelectedLanguageCustom is set, GetSelectedLanguage returns its result and never
        /// reads any config.xml.
        /// </summary>
        public delegate string GetSelectedLanguageCustomFunc();
        public static GetSelectedLanguageCustomFunc GetSelectedLanguageCustom = null;

        // ----------------------------------------------------------------------
        // Public Methods
        // ----------------------------------------------------------------------
        public LanguageManager(string languageDirectory)
        {
            this.languageDirectory = languageDirectory;
        }

        /// <summary>
        /// Builds the path from the folder and the language name. For example, "en-EN" in folder D
        /// becomes D\en-EN.xml.
        /// </summary>
        private string GetLanguageFile(string language)
        {
            return languageDirectory + "\\" + language + ".xml";
        }

        /// <summary>
        /// Returns false when the file is missing. Callers then leave every text unchanged.
        /// </summary>
        internal bool LoadLanguage(string language)
        {
            string xmlFile = GetLanguageFile(language);
            if (File.Exists(xmlFile))
            {
                ReadFromXML(xmlFile);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The map is cleared only after Load succeeds, so a file that fails to parse leaves the
        /// previous translations in place. When a key appears more than once, the first entry wins.
        /// Entries missing either attribute are ignored.
        /// </summary>
        private void ReadFromXML(string languageFile)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(languageFile);
            controlTextLocalization.Clear();
            XmlNodeList nodes = doc.SelectNodes("/language/id");
            foreach (XmlNode node in nodes)
            {
                if (node.Attributes["key"] != null && node.Attributes["text"] != null && !controlTextLocalization.ContainsKey(node.Attributes["key"].Value))
                {
                    controlTextLocalization.Add(node.Attributes["key"].Value, node.Attributes["text"].Value);
                }
            }
        }


        internal static string GenerateLanguageXml(string fileName, List<Form> controlList, List<Type> constantClassList)
        {
            return GenerateLanguageXml(fileName, controlList, constantClassList, false);
        }

        /// <summary>
        /// The root language element is never ended explicitly; closing the XmlWriter completes any
        /// open elements. Forms are written before constant classes, and a key seen earlier in the
        /// run suppresses later duplicates through originalValues.
        /// </summary>
        internal static string GenerateLanguageXml(string fileName, List<Form> controlList, List<Type> constantClassList, bool designMode)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "\t";
            settings.NewLineOnAttributes = true;
            XmlWriter writer = XmlWriter.Create(fileName, settings);
            writer.WriteStartElement("language");
            // Must be cleared before writing, or keys from an earlier run would be silently
            // skipped in this file.
            originalValues.Clear();

            if (controlList != null)
            {
                foreach (Form parent in controlList)
                {
                    WriteControlToXML(parent, writer, designMode);
                }
            }

            if (constantClassList != null)
            {
                foreach (Type classType in constantClassList)
                {
                    WriteStringConstantsToXML(classType, writer);
                }
            }

            writer.Flush();
            writer.Close();

            return fileName;
        }

        /// <summary>
        /// The file name is relative, so it lands in the working directory. For example, at
        /// millisecond 42 the name is lang42.xml.
        /// </summary>
        public static string GenerateLanguageXml(List<Form> controlList, List<Type> constantClassList)
        {
            return GenerateLanguageXml("lang" + DateTime.Now.Millisecond + ".xml", controlList, constantClassList);
        }

        public static void TranslateControls(Control parent)
        {
            TranslateControls(parent, RegistryLanguageProductId.NotConfigured);
        }

        /// <summary>
        /// Builds a fresh manager and loads the selected language on every call. If the language
        /// file is absent, nothing is translated.
        /// </summary>
        public static void TranslateControls(Control parent, RegistryLanguageProductId productID)
        {
            LanguageManager lm = new LanguageManager(GetLanguageRootDir(productID));
            if (lm.LoadLanguage(GetSelectedLanguage(productID)))
            {
                TranslateChildControls(parent, lm);
            }
        }

        public static void TranslateConstantClass(Type constantClass)
        {
            TranslateConstantClass(constantClass, RegistryLanguageProductId.NotConfigured);
        }

        public static void TranslateConstantClass(Type constantClass, RegistryLanguageProductId productID)
        {
            LanguageManager lm = new LanguageManager(GetLanguageRootDir(productID));
            if (lm.LoadLanguage(GetSelectedLanguage(productID)))
            {
                TranslateConstantStrings(lm, constantClass);
            }
        }

        /// <summary>
        /// Handles only static non-public fields that are neither const nor readonly, and reads
        /// their values as strings. The value serves as both halves of the key, matching
        /// WriteStringConstantsToXML, so the field must still hold its untranslated text when this
        /// runs.
        /// </summary>
        private static void TranslateConstantStrings(LanguageManager languageManager, Type constantClass)
        {
            foreach (FieldInfo field in constantClass.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            {
                if (!field.IsLiteral && !field.IsInitOnly)
                {
                    field.SetValue(null, languageManager.GetText(GenerateID((string)field.GetValue(null), (string)field.GetValue(null)), (string)field.GetValue(null)));
                }
            }
        }

        /// <summary>
        /// Keys come from the text currently shown, so this must run on untranslated controls.
        /// After a first pass the text has changed, its key usually has no entry, and a second pass
        /// leaves it as it is. The branches compare exact types, so subclasses of these controls
        /// get only the generic Text handling. The form check uses IsSubclassOf, which matches
        /// derived forms only.
        /// </summary>
        private static void TranslateChildControls(Control parent, LanguageManager languageManager)
        {
            // First make sure we are no a netvigator and do the titles
            if (parent.GetType().IsSubclassOf(typeof(BelreTo.Forms.TwTabForm)))
            {
                BelreTo.Forms.TwTabForm navigationDialog = (BelreTo.Forms.TwTabForm)parent;
                navigationDialog.Title = languageManager.GetText(GenerateID(navigationDialog.Name, navigationDialog.Title), navigationDialog.Title);
                navigationDialog.SubTitle = languageManager.GetText(GenerateID(navigationDialog.Name, navigationDialog.SubTitle), navigationDialog.SubTitle);
            }

            // Now do all properties
            foreach (Control child in parent.Controls)
            {
                // A control with LocalizationDisabled is skipped entirely, including the recursion
                // below, so none of its children are translated either.
                if (child.Tag == null || !child.Tag.Equals(LOCALIZATION_DISABLED))
                {
                    if (child.GetType() == typeof(BelreTo.Controls.TwImagePageView))
                    {
                        BelreTo.Controls.TwImagePageView imageView = (BelreTo.Controls.TwImagePageView)child;
                        imageView.TitleText = languageManager.GetText(GenerateID(imageView.Name, imageView.TitleText), imageView.TitleText);
                        imageView.SelectedTextKeyword = languageManager.GetText(GenerateID(imageView.Name, imageView.SelectedTextKeyword), imageView.SelectedTextKeyword);
                        imageView.LoadingText = languageManager.GetText(GenerateID(imageView.Name, imageView.LoadingText), imageView.LoadingText);
                    }
                    else if (child.GetType() == typeof(BelreTo.Controls.TwPageView))
                    {
                        BelreTo.Controls.TwPageView pageView = (BelreTo.Controls.TwPageView)child;
                        // TwPageView texts are checked for null before hashing; the
                        // TwImagePageView and TwListBox branches do no such check.
                        if  (pageView.TitleText != null)
                            pageView.TitleText = languageManager.GetText(GenerateID(pageView.Name, pageView.TitleText), pageView.TitleText);
                        if (pageView.LoadingText != null)
                            pageView.LoadingText = languageManager.GetText(GenerateID(pageView.Name, pageView.LoadingText), pageView.LoadingText);
                    }
                    else if (child.GetType() == typeof(BelreTo.Controls.TwListBox))
                    {
                        BelreTo.Controls.TwListBox twListBox = (BelreTo.Controls.TwListBox)child;
                        twListBox.HeaderName = languageManager.GetText(GenerateID(twListBox.Name, twListBox.HeaderName), twListBox.HeaderName);
                    }
                    else if (child.GetType() == typeof(BelreTo.Controls.TwListView))
                    {
                        BelreTo.Controls.TwListView twListView = (BelreTo.Controls.TwListView)child;
                        foreach (ColumnHeader column in twListView.Columns)
                        {
                            // Column keys use the list view's name as the owner, not the column's
                            // own name.
                            column.Text = languageManager.GetText(GenerateID(twListView.Name, column.Text), column.Text);
                        }
                    }
                    else if (child.GetType() == typeof(MenuStrip))
                    {
                        TranslateMenuStrip(((MenuStrip)child).Items, languageManager);
                    }
                    
                    // Handle any ContextMenu
                    if (child.ContextMenu != null)
                    {
                        foreach (MenuItem item in child.ContextMenu.MenuItems)
                        {
                            // Context menu keys use the menu item's own name, and the walk covers
                            // only top-level items.
                            item.Text = languageManager.GetText(GenerateID(item.Name, item.Text), item.Text);
                        }
                    }

                    // Every child gets its Text translated, including those handled by a type
                    // branch above.
                    child.Text = languageManager.GetText(GenerateID(child.Name, child.Text), child.Text);
                

                    // Check all of this childs children (recurse here!)
                    TranslateChildControls(child, languageManager);
                }
            }
        }

        /// <summary>
        /// Writes every /language/id node in the config, so all of them end up with the same
        /// language. A missing config is first created holding en-EN.
        /// </summary>
        public static void SetSelectedLanguage(string language, RegistryLanguageProductId productID)
        {
            string configXml = GetLanguageRootDir(productID) + "\\" + "config.xml";

            if (productID == RegistryLanguageProductId.TSPrintClient)
            {
                // For this product the config lives in the parent of the assembly's folder instead
                // of the language folder.
                configXml = Directory.GetParent(ThisAssemblyDirectory).FullName + "\\" + "config.xml";
            }

            if (!File.Exists(configXml))
            {
                CreateConfigXml(configXml);
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(configXml);
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("/language/id"))
            {
                node.InnerText = language;
            }

            doc.Save(configXml);
        }

        public static string GetSelectedLanguage()
        {
            return GetSelectedLanguage(RegistryLanguageProductId.NotConfigured);
        }

        /// <summary>
        /// Lookup order: the custom delegate, then config.xml in the language folder, then
        /// config.xml in the parent of the assembly folder, then "en-EN". For TSPrintClient, the
        /// parent config is tried first when it exists.
        /// </summary>
        public static string GetSelectedLanguage(RegistryLanguageProductId productID)
        {
            if (GetSelectedLanguageCustom == null)
            {
                string xmlConfig = GetLanguageRootDir(productID) + "\\" + "config.xml";
                string parentXmlConfig = Directory.GetParent(ThisAssemblyDirectory).FullName + "\\" + "config.xml";

                // TSPrint Client sets its language in the parent directory's config
                if (productID == RegistryLanguageProductId.TSPrintClient && File.Exists(parentXmlConfig))
                {
                    xmlConfig = parentXmlConfig;
                }

                if (File.Exists(xmlConfig))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(xmlConfig);

                    return doc.SelectSingleNode("/language/id").InnerText;
                }
                else if (File.Exists(parentXmlConfig))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(parentXmlConfig);

                    return doc.SelectSingleNode("/language/id").InnerText;
                }
            }
            else
            {
                return GetSelectedLanguageCustom();
            }

            return "en-EN";
        }

        /// <summary>
        /// Produces a language element holding one id element whose text is en-EN. The outer
        /// element is closed when the writer closes.
        /// </summary>
        private static void CreateConfigXml(string configXml)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "\t";
            settings.NewLineOnAttributes = true;
            XmlWriter writer = XmlWriter.Create(configXml, settings);
            writer.WriteStartElement("language");
            writer.WriteStartElement("id");
            writer.WriteString("en-EN");
            writer.WriteEndElement();
            writer.Flush();
            writer.Close();
        }

        public static string[] GetSupportedLanguages()
        {
            return GetSupportedLanguages(RegistryLanguageProductId.NotConfigured);
        }

        /// <summary>
        /// The pattern "*-*.xml" lists only names containing a dash, so config.xml is left out. The
        /// extension is stripped to give the name, for example en-EN.xml becomes en-EN. A missing
        /// folder yields an empty array.
        /// </summary>
        public static string[] GetSupportedLanguages(RegistryLanguageProductId productID)
        {
            List<string> languages = new List<string>();
            string supportedLanguagesDir = GetLanguageRootDir(productID);
            if (!Directory.Exists(supportedLanguagesDir))
            {
                return languages.ToArray();
            }

            string[] xmlFilesInDir = Directory.GetFiles(supportedLanguagesDir, "*-*.xml");
            foreach (var xmlFile in xmlFilesInDir)
            {
                string language = Path.GetFileName(xmlFile).Replace(".xml", "");
                languages.Add(language);
            }

            return languages.ToArray();
        }

        /// <summary>
        /// Reads LanguageDir under a per-product key. The text is trimmed and one leading and one
        /// trailing quote are removed, so a value stored as "C:\Lang" with quotes becomes C:\Lang.
        /// </summary>
        private static string GetLanguageRootDirRegistry(RegistryLanguageProductId productID)
        {
            string languageDirRegistry = RegistryUtil.ReadLocalMachine32("Software\\QuaroRio\\" + ProductIdToString(productID), "LanguageDir");
            if (languageDirRegistry != null && languageDirRegistry.Length > 0)
            {
                // Make sure this "path" has no quotes
                // In one case the path contained quotes and we got an error
                languageDirRegistry = languageDirRegistry.Trim();
                if (languageDirRegistry.StartsWith("\""))
                {
                    languageDirRegistry = languageDirRegistry.Substring(1);
                }
                if (languageDirRegistry.EndsWith("\""))
                {
                    languageDirRegistry = languageDirRegistry.Substring(0, languageDirRegistry.Length - 1);
                }
            }
            return languageDirRegistry;
        }

        /// <summary>
        /// Maps the enum to the registry subkey name. Any value without a case falls back to
        /// "NotConfigured".
        /// </summary>
        private static string ProductIdToString(RegistryLanguageProductId productID)
        {
            switch (productID)
            {
                case RegistryLanguageProductId.TSPrintClient:
                    return "TSPrint Client";
                case RegistryLanguageProductId.TSPrintServer:
                    return "TSPrint Server";
                case RegistryLanguageProductId.TSScanClient:
                    return "TSScan Client";
                case RegistryLanguageProductId.TSScanServer:
                    return "TSScan Server";
                case RegistryLanguageProductId.TSWebCamClient:
                    return "TSWebCam Client";
                case RegistryLanguageProductId.TSWebCamServer:
                    return "TSWebCam Server";
                default:
                    return "NotConfigured";
            }
        }

        /// <summary>
        /// Legacy method call when multiple product types could NOT be installed type side by side
        /// </summary>
        /// <returns></returns>
        public static string GetLanguageRootDir()
        {
            return GetLanguageRootDirDefault();
        }
        
        /// <summary>
        /// The registry path is used only when that folder exists. Otherwise the Languages folder
        /// beside the assembly is used.
        /// </summary>
        public static string GetLanguageRootDir(RegistryLanguageProductId productID)
        {
            string languageDirRegistry = GetLanguageRootDirRegistry(productID);
            if (languageDirRegistry != null && Directory.Exists(languageDirRegistry))
            {
                return languageDirRegistry;
            }

            return GetLanguageRootDirDefault();
        }
        
        private static string GetLanguageRootDirDefault()
        {
            return ThisAssemblyDirectory + @"\Languages";
        }

        private static string ThisAssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI. Taking its path and unescaping it turns, for example,
                // %20 back into a space before the directory is taken.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        /// <summary>
        /// Walks drop-downs recursively. Items that are not exactly ToolStripMenuItem, such as
        /// separators, are skipped along with anything below them.
        /// </summary>
        private static void TranslateMenuStrip(ToolStripItemCollection items, LanguageManager languageManager)
        {
            foreach (object item in items)
            {
                if (item.GetType() == typeof(ToolStripMenuItem))
                {
                    ToolStripMenuItem menuItem = (ToolStripMenuItem)item;
                    menuItem.Text = languageManager.GetText(GenerateID(menuItem.Name, menuItem.Text), menuItem.Text);
                    TranslateMenuStrip(menuItem.DropDownItems, languageManager);
                }
            }
        }

        /// <summary>
        /// Uses the same field filter and key scheme as TranslateConstantStrings, so the keys
        /// written here match the keys looked up there. Prefixing with "" turns a null value into
        /// an empty string, which WriteText then skips.
        /// </summary>
        private static void WriteStringConstantsToXML(Type constantClass, XmlWriter writer)
        {
            foreach (FieldInfo field in constantClass.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField))
            {
                if (!field.IsLiteral && !field.IsInitOnly)
                {
                    WriteText(writer, "" + field.GetValue(null), GenerateID((string)field.GetValue(null), (string)field.GetValue(null)));
                }
            }
        }

        /// <summary>
        /// According to MS documentation, the same string could generate different hashcodes in the future...
        /// Therefore this solution..
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static int GetDeterministicHashCode(string str)
        {
            // Both accumulators start at 5381 * 65536 + 5381 = 352654597, which fits in an int.
            // Shifts and multiplies wrap in the default unchecked context.
            int hash1 = (5381 << 16) + 5381;
            int hash2 = hash1;

            // Even-index characters feed hash1 and odd-index characters feed hash2. For "abc", 'a'
            // and 'c' go to hash1 and 'b' to hash2. The loop breaks at index 2 because that is the
            // last index. An empty string skips the loop.
            for (int i = 0; i < str.Length; i += 2)
            {
                hash1 = ((hash1 << 5) + hash1) ^ str[i];
                if (i == str.Length - 1)
                    break;
                hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
            }

            // Combines the two accumulators into one value that does not depend on the runtime's
            // string hashing, so keys stay stable from run to run.
            return hash1 + (hash2 * 1566083941);
        }

        private static string GenerateID(string controlName, string value)
        {
            // Each hash is made non-negative, so the key is two non-negative numbers joined by a
            // dot. The same name and text always give the same key, and generation and translation
            // depend on that.
            return Math.Abs(GetDeterministicHashCode(controlName)) + "." + Math.Abs(GetDeterministicHashCode(value));
        }

        private static void WriteControlToXML(Control parent, XmlWriter writer, bool designMode)
        {
            // First make sure we are no a netvigator and do the titles
            if (parent.GetType().IsSubclassOf(typeof(BelreTo.Forms.TwTabForm)))
            {
                BelreTo.Forms.TwTabForm navigationDialog = (BelreTo.Forms.TwTabForm)parent;
                WriteText(writer, navigationDialog.Title, GenerateID(navigationDialog.Name, navigationDialog.Title));
                WriteText(writer, navigationDialog.SubTitle, GenerateID(navigationDialog.Name, navigationDialog.SubTitle));
            }

            // Now do all properties
            foreach (Control child in parent.Controls)
            {
                if (child.Tag == null || !child.Tag.Equals(LOCALIZATION_DISABLED))
                {
                    if (child.GetType() == typeof(BelreTo.Controls.TwImagePageView))
                    {
                        BelreTo.Controls.TwImagePageView imageView = (BelreTo.Controls.TwImagePageView)child;
                        WriteText(writer, imageView.TitleText, GenerateID(imageView.Name, imageView.TitleText));
                        WriteText(writer, imageView.SelectedTextKeyword, GenerateID(imageView.Name, imageView.SelectedTextKeyword));
                        WriteText(writer, imageView.LoadingText, GenerateID(imageView.Name, imageView.LoadingText));
                    }
                    else if (child.GetType() == typeof(BelreTo.Controls.TwPageView))
                    {
                        BelreTo.Controls.TwPageView pageView = (BelreTo.Controls.TwPageView)child;
                        if (pageView.TitleText != null)
                            WriteText(writer, pageView.TitleText, GenerateID(pageView.Name, pageView.TitleText));
                        if (pageView.LoadingText != null)
                            WriteText(writer, pageView.LoadingText, GenerateID(pageView.Name, pageView.LoadingText));
                    }
                    else if (child.GetType() == typeof(BelreTo.Controls.TwListBox))
                    {
                        BelreTo.Controls.TwListBox twListBox = (BelreTo.Controls.TwListBox)child;
                        WriteText(writer, twListBox.HeaderName, GenerateID(twListBox.Name, twListBox.HeaderName));
                    }
                    else if (child.GetType() == typeof(BelreTo.Controls.TwListView))
                    {
                        BelreTo.Controls.TwListView twListView = (BelreTo.Controls.TwListView)child;
                        foreach (ColumnHeader column in twListView.Columns)
                        {
                            WriteText(writer, column.Text, GenerateID(twListView.Name, column.Text));
                        }
                    }
                    else if (child.GetType() == typeof(MenuStrip))
                    {
                        WriteToolStripToXML(((MenuStrip)child).Items, writer);
                    }

                    // Handle any ContextMenu
                    if (child.ContextMenu != null)
                    {
                        foreach (MenuItem item in child.ContextMenu.MenuItems)
                        {
                            WriteText(writer, item.Text, GenerateID(item.Name, item.Text));
                        }
                    }

                    string name = child.Name;
                    if (designMode)
                    {
                        // In design mode the name is read through the TypeDescriptor Name property
                        // instead of Control.Name. The key must still equal the one
                        // TranslateChildControls builds from child.Name at run time.
                        name = (string)TypeDescriptor.GetProperties(child)["Name"].GetValue(child);
                    }
                    WriteText(writer, child.Text,GenerateID(name, child.Text));

                    WriteControlToXML(child, writer, designMode);
                }
            }
        }

        private static void WriteToolStripToXML(ToolStripItemCollection items, XmlWriter writer)
        {
            foreach (object item in items)
            {
                if (item.GetType() == typeof(ToolStripMenuItem))
                {
                    ToolStripMenuItem menuItem = (ToolStripMenuItem)item;
                    WriteText(writer, menuItem.Text, GenerateID(menuItem.Name, menuItem.Text));
                    WriteToolStripToXML(menuItem.DropDownItems, writer);
                }
            }
        }

        /// <summary>
        /// Blank or whitespace-only texts and keys already written this run produce no entry. Every
        /// written key is recorded in originalValues.
        /// </summary>
        private static void WriteText(XmlWriter writer, string text, string key)
        {
            if (text != null && text.Trim().Length > 0 && !originalValues.Contains(key))
            {
                writer.WriteStartElement("id");
                writer.WriteAttributeString("key", key);
                writer.WriteAttributeString("text", text);
                writer.WriteEndElement();
                writer.Flush();

                originalValues.Add(key);
            }
        }

        /// <summary>
        /// Falls back to the original text when the key is blank or absent, so untranslated entries
        /// show their source text.
        /// </summary>
        private string GetText(string key, string originalText)
        {
            if (key != null && key.Trim().Length > 0 && controlTextLocalization.ContainsKey(key))
            {
                return controlTextLocalization[key];
            }
            return originalText;
        }

        public static void MergeXMLs(List<string> filesToMerge, string mergeToXML)
        {
            MergeXMLs(filesToMerge, mergeToXML, false, false);
        }

        /// <summary>
        /// The target name is given without an extension. Files are merged in list order, and
        /// duplicate keys are all kept. Since ReadFromXML keeps the first entry for a key, earlier
        /// files win when the result is loaded. When not silent, a message box shows the path and
        /// Explorer opens with the file selected.
        /// </summary>
        public static void MergeXMLs(List<string> filesToMerge, string mergeToXML, bool silent, bool deleteOrig)
        {
            string mergetoXMLFullName = mergeToXML + ".xml";

            // Delete als these files if they existment
            if (File.Exists(mergetoXMLFullName))
            {
                File.Delete(mergetoXMLFullName);
            }

            foreach (string xmlToMergeFrom in filesToMerge)
            {
                MergeXML(xmlToMergeFrom, mergeToXML, deleteOrig);
            }

            if (!silent)
            {
                MessageBox.Show("Default language generated. Copy this file to installer lookup dir.\n\nLocation: " + new FileInfo(mergetoXMLFullName).FullName, "Language generator", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Process.Start("explorer.exe", "/select, " + new FileInfo(mergetoXMLFullName).FullName);
            }

        }
        /// <summary>
        /// Writes the current target's nodes and then the source's nodes into a _NEW file. It then
        /// deletes the target, optionally deletes the source, and renames _NEW to the target name.
        /// </summary>
        private static void MergeXML(string xmlFileFrom, string mergeToXML, bool deleteOrig)
        {
            string mergetoXMLFullName = mergeToXML + ".xml";
            string newXMLFileFullName = mergeToXML + "_NEW.xml";

            // Now create the new file
            if (File.Exists(newXMLFileFullName))
            {
                File.Delete(newXMLFileFullName);
            }

            XmlWriterSettings settings = GetXMLWriterSettings();
            XmlWriter writer = XmlWriter.Create(newXMLFileFullName, settings);
            writer.WriteStartElement("language");

            WriteNodesFrom(mergetoXMLFullName, writer);
            
            WriteNodesFrom(xmlFileFrom, writer);

            writer.Close();

            // Delete the file
            if (File.Exists(mergetoXMLFullName))
            {
                File.Delete(mergetoXMLFullName);
            }

            // Optionally Delete all merged files
            if (deleteOrig && File.Exists(xmlFileFrom))
            {
                File.Delete(xmlFileFrom);
            }

            // ...and move the new generated file
            File.Move(newXMLFileFullName, mergetoXMLFullName);
        }

        /// <summary>
        /// The same indentation and attribute-per-line layout used for generated language files.
        /// </summary>
        private static XmlWriterSettings GetXMLWriterSettings()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "\t";
            settings.NewLineOnAttributes = true;
            return settings;
        }

        /// <summary>
        /// Copies each /language/id node's key and text attributes into the writer. A missing file
        /// adds nothing, which is what happens for the target on the first merge.
        /// </summary>
        private static void WriteNodesFrom(string xmlFile, XmlWriter writer)
        {
            if (!File.Exists(xmlFile))
            {
                // Nothing todo, no such xml
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(xmlFile);

            XmlNodeList nodes = doc.SelectNodes("/language/id");
            foreach (XmlNode node in nodes)
            {
                writer.WriteStartElement("id");
                writer.WriteAttributeString("key", node.Attributes["key"].Value);
                writer.WriteAttributeString("text", node.Attributes["text"].Value);
                writer.WriteEndElement();
                writer.Flush();
            }
        }

    }
}
