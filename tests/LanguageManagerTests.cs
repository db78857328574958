using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using BelreTo.Controls;
using BelreTo.Forms;
using DalbeDor;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class LanguageManagerTests : IDisposable
    {
        static readonly string AssemblyDir = Path.GetDirectoryName(typeof(LanguageManagerTests).Assembly.Location);
        static readonly string LanguageDir = Path.Combine(AssemblyDir, "Languages");
        static readonly string ParentConfig = Path.Combine(Directory.GetParent(AssemblyDir).FullName, "config.xml");

        public LanguageManagerTests()
        {
            Dispose();
            Directory.CreateDirectory(LanguageDir);
        }

        public void Dispose()
        {
            if (Directory.Exists(LanguageDir))
            {
                Directory.Delete(LanguageDir, true);
            }
            File.Delete(ParentConfig);
            LanguageManager.GetSelectedLanguageCustom = null;
        }

        class NavigationForm : TwTabForm
        {
            public NavigationForm()
            {
                Name = "navigation";
                Title = "Settings";
                SubTitle = "Scanner";
                Controls.Add(new Button { Name = "okButton", Text = "OK" });
                Controls.Add(new Label { Name = "version", Text = "build 7", Tag = "LocalizationDisabled" });
                Controls.Add(new TwPageView { Name = "page", TitleText = "Scanning", LoadingText = "Waiting" });
                Controls.Add(new TwImagePageView { Name = "images", TitleText = "Images" });
                Controls.Add(new TwListBox { Name = "list", HeaderName = "Engines" });
                TwListView view = new TwListView { Name = "view" };
                view.Columns.Add("Scanner");
                Controls.Add(view);
                MenuStrip menu = new MenuStrip { Name = "menu" };
                menu.Items.Add(new ToolStripMenuItem("File") { Name = "fileItem" });
                Controls.Add(menu);
                Label withMenu = new Label { Name = "withMenu", Text = "Right click", ContextMenu = new ContextMenu() };
                withMenu.ContextMenu.MenuItems.Add(new MenuItem("Copy") { Name = "copyItem" });
                Controls.Add(withMenu);
            }

            public IEnumerable<string> Texts()
            {
                TwListView view = (TwListView)Controls["view"];
                MenuStrip menu = (MenuStrip)Controls["menu"];
                return new string[]
                {
                    Title, SubTitle, Controls["okButton"].Text, ((TwPageView)Controls["page"]).TitleText,
                    ((TwPageView)Controls["page"]).LoadingText, ((TwImagePageView)Controls["images"]).TitleText,
                    ((TwListBox)Controls["list"]).HeaderName, view.Columns[0].Text, menu.Items[0].Text,
                    Controls["withMenu"].Text, Controls["withMenu"].ContextMenu.MenuItems[0].Text
                };
            }
        }

        /// <summary>Writes the generated file as the language file, every text marked with a "!".</summary>
        static void WriteMarkedLanguage(string generated, string language)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(generated);
            foreach (XmlNode node in doc.SelectNodes("/language/id"))
            {
                node.Attributes["text"].Value += "!";
            }
            doc.Save(Path.Combine(LanguageDir, language + ".xml"));
            File.Delete(generated);
        }

        [Fact]
        public void GeneratedXmlTranslatesForms()
        {
            NavigationForm original = new NavigationForm();
            string generated = LanguageManager.GenerateLanguageXml(new List<Form> { original }, null);
            Assert.DoesNotContain("build 7", File.ReadAllText(generated));

            // without the language file nothing changes
            LanguageManager.TranslateControls(original);
            Assert.All(original.Texts(), text => Assert.DoesNotContain("!", text));

            WriteMarkedLanguage(generated, "en-EN");
            NavigationForm translated = new NavigationForm();
            LanguageManager.TranslateControls(translated);
            Assert.All(translated.Texts(), text => Assert.EndsWith("!", text));
            Assert.Equal("build 7", translated.Controls["version"].Text);
        }

        static class Messages
        {
            private static string Greeting = "Hello";
            private static readonly string Fixed = "Fixed";

            public static string[] Values()
            {
                return new string[] { Greeting, Fixed };
            }
        }

        [Fact]
        public void TranslatesTheStaticStringsOfAConstantClass()
        {
            WriteMarkedLanguage(LanguageManager.GenerateLanguageXml(null, new List<Type> { typeof(Messages) }), "en-EN");

            LanguageManager.TranslateConstantClass(typeof(Messages));
            Assert.Equal(new string[] { "Hello!", "Fixed" }, Messages.Values());
        }

        [Fact]
        public void MergesLanguageFilesAndDeletesTheMerged()
        {
            string dir = Helpers.TempDir();
            string first = Path.Combine(dir, "first.xml");
            string second = Path.Combine(dir, "second.xml");
            File.WriteAllText(first, "<language><id key=\"1.1\" text=\"One\" /></language>");
            File.WriteAllText(second, "<language><id key=\"2.2\" text=\"Two\" /><id key=\"3.3\" text=\"Three\" /></language>");

            LanguageManager.MergeXMLs(new List<string> { first, second }, Path.Combine(dir, "en-EN"), true, true);
            XmlDocument merged = new XmlDocument();
            merged.Load(Path.Combine(dir, "en-EN.xml"));
            Assert.Equal(new string[] { "One", "Two", "Three" }, merged.SelectNodes("/language/id").Cast<XmlNode>().Select(n => n.Attributes["text"].Value));
            Assert.False(File.Exists(first));
            Assert.False(File.Exists(second));
        }

        [Fact]
        public void KeepsTheSelectedLanguageInConfigXml()
        {
            Assert.Equal("en-EN", LanguageManager.GetSelectedLanguage());

            LanguageManager.SetSelectedLanguage("de-DE", RegistryLanguageProductId.NotConfigured);
            Assert.True(File.Exists(Path.Combine(LanguageDir, "config.xml")));
            Assert.Equal("de-DE", LanguageManager.GetSelectedLanguage());

            LanguageManager.GetSelectedLanguageCustom = () => "fr-FR";
            Assert.Equal("fr-FR", LanguageManager.GetSelectedLanguage());
            LanguageManager.GetSelectedLanguageCustom = null;

            // TSPrint Client keeps its config.xml in the parent of the assembly's folder, read when the language folder has none
            LanguageManager.SetSelectedLanguage("it-IT", RegistryLanguageProductId.TSPrintClient);
            File.Delete(Path.Combine(LanguageDir, "config.xml"));
            Assert.Equal("it-IT", LanguageManager.GetSelectedLanguage());
        }

        [Fact]
        public void SupportedLanguagesAreTheLanguageFiles()
        {
            File.WriteAllText(Path.Combine(LanguageDir, "de-DE.xml"), "<language />");
            File.WriteAllText(Path.Combine(LanguageDir, "en-EN.xml"), "<language />");
            File.WriteAllText(Path.Combine(LanguageDir, "config.xml"), "<language />");
            Assert.Equal(new string[] { "de-DE", "en-EN" }, LanguageManager.GetSupportedLanguages().OrderBy(l => l));

            Directory.Delete(LanguageDir, true);
            Assert.Empty(LanguageManager.GetSupportedLanguages());
        }

        [Fact]
        public void LanguageRootDirComesFromTheRegistryWhenItExists()
        {
            string dir = Helpers.TempDir();
            const string productKey = @"Software\QuaroRio\TSScan Client";
            using (RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                try
                {
                    using (RegistryKey key = machine.CreateSubKey(productKey))
                    {
                        key.SetValue("LanguageDir", " \"" + dir + "\" ");
                    }
                    Assert.Equal(dir, LanguageManager.GetLanguageRootDir(RegistryLanguageProductId.TSScanClient));

                    Directory.Delete(dir);
                    Assert.Equal(AssemblyDir + @"\Languages", LanguageManager.GetLanguageRootDir(RegistryLanguageProductId.TSScanClient));
                }
                finally
                {
                    machine.DeleteSubKeyTree(productKey, false);
                }
            }
        }
    }
}
