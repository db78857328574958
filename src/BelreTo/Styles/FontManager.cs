/*
 * Resolves a font family name to a FontFamily, preferring an installed font and otherwise loading
 * one embedded in resources into a process-wide PrivateFontCollection. GetFont first asks
 * IsInstalled, which caches confirmed names in initializedFonts. On a miss it searches the private
 * collection, loads the Segoe UI resource, and searches again, returning null if the name is still
 * absent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using BelreTo.Properties;

namespace BelreTo.Styles
{
    class FontManager
    {
        private static List<string> initializedFonts = new List<string>();
        private static PrivateFontCollection privateFontCollection = new PrivateFontCollection();
        static bool IsInstalled(string fontFamily)
        {
            if (initializedFonts.Contains(fontFamily))
            {
                return true;
            }

            // GDI+ substitutes another family when the requested one is not installed, so a Name
            // that differs from the request means the font is not available.
            using (var font = new Font(fontFamily, 9, FontStyle.Regular, GraphicsUnit.Pixel))
            {
                if (font.Name == fontFamily)
                {
                    initializedFonts.Add(fontFamily);
                    return true;
                }
            }
            return false;

        }

        internal static FontFamily GetFont(string fontFamily)
        {
            if (IsInstalled(fontFamily))
            {
                return new FontFamily(fontFamily);
            }

            var font = GetPrivateFont(fontFamily);
            if (font == null)
            {
                InitializeFonts();
                font = GetPrivateFont(fontFamily);
            }
            return font;
        }

        private static FontFamily GetPrivateFont(string fontFamily)
        {
            foreach (var family in privateFontCollection.Families)
            {
                if (fontFamily.Equals(family.Name))
                {
                    return family;
                }
            }
            return null;
        }

        static void InitializeFonts()
        {
            InitializeSegoeUI();
        }
        static void InitializeSegoeUI()
        {
            int length = TWUIResources.Segoe_UI.Length;
            byte[] data = TWUIResources.Segoe_UI;
            // The resource bytes are copied to unmanaged memory because AddMemoryFont takes a
            // pointer and a length.
            IntPtr buffer = Marshal.AllocCoTaskMem(length);
            Marshal.Copy(data, 0, buffer, length);
            privateFontCollection.AddMemoryFont(buffer, length);
        }
    }
}
