using System.Drawing;

namespace BelreTo.Styles
{
    public interface ITwStyle
    {
        Color GetControlForeColor();

        Color GetControlHighlightColor();

        Color GetControlHighlightDarkColor();

        Color GetControlBorderColor();

        Color GetControlBorderDarkColor();

        FontFamily GetFontFamily();

        Color GetButtonTextNormalColor();

        Color GetButtonTextHighlightlColor();

        Color GetSideBarMouseOver();

        Color GetFlatTabPageColor();

        Color GetListItemSelectionColor();
    }
}
