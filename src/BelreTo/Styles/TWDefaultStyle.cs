/*
 * Supplies the default palette and font for the themed controls through ITwStyle. Colors are
 * parsed from hex strings by TwUtil, and some getters are virtual so a subclass can replace them.
 * The font family is resolved once per instance and then cached.
 */
using System.Drawing;
using BelreTo.Utils;

namespace BelreTo.Styles
{
    public class TwDefaultStyle : ITwStyle
    {
        private string fontFamily = "Segoe UI";
        private FontFamily font;
        public Color GetControlForeColor()
        {
            return TwUtil.GetColorFromHex("#E6E6E6");
        }

        public virtual Color GetControlHighlightColor()
        {
            return TwUtil.GetColorFromHex("#0078D7");
        }

        public Color GetControlBorderColor()
        {
            return TwUtil.GetColorFromHex("#C2C2C2");
        }

        /// <summary>
        /// The first call maps the name for the running OS and asks FontManager for it. Because
        /// FontManager may return null, a failed lookup is retried on later calls.
        /// </summary>
        public FontFamily GetFontFamily()
        {
            if (font == null)
            {
                var compatibleFontFamily = GetCompatibleFont(fontFamily);
                font = FontManager.GetFont(compatibleFontFamily);
            }
            return font;
        }

        private string GetCompatibleFont(string fontFamily)
        {
            // Major version 5 or lower covers Windows XP and earlier, where Segoe UI is swapped
            // for Microsoft Sans Serif; any other name passes through unchanged.
            if (System.Environment.OSVersion.Version.Major > 5)
            {
                return fontFamily;
            }
            else if (fontFamily == "Segoe UI")
            {
                return "Microsoft Sans Serif";
            }
            else
            {
                return fontFamily;
            }
        }

        public virtual Color GetControlHighlightDarkColor()
        {
            return TwUtil.GetColorFromHex("#0064B4");
        }

        public virtual Color GetButtonNormalColor()
        {
            return TwUtil.GetColorFromHex("#7D7D7D");
        }


        public virtual Color GetButtonTextNormalColor()
        {
            return Color.Black;
        }

        public virtual Color GetSideBarMouseOver()
        {
            return Color.LightGray;
        }

        public virtual Color GetButtonTextHighlightlColor()
        {
            return Color.White;
        }

        public virtual Color GetFlatTabPageColor()
        {
            return Color.White;
        }

        public Color GetListItemSelectionColor()
        {
            // Alpha 128 of 255 makes the selection about half transparent over the item.
            return Color.FromArgb(128, 72, 145, 220);
        }

        public Color GetControlBorderDarkColor()
        {
            return TwUtil.GetColorFromHex("#aaaaaa");
        }


        public Color GetControlDisabledColor()
        {
            return TwUtil.GetColorFromHex("#d5d5d5");
        }
    }
}
