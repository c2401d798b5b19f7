// Stand-in for BioDSLib, the DirectShow capture/playback library: turns a font handle back into a Font.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace BioDSLib
{
    /// <summary>
    /// Font.FromHfont for the handles of Font.ToHfont. Under Mono, ToHfont gives the native GDI+ font
    /// and FromHfont fails, so the family, size, style and unit are read from that font instead.
    /// </summary>
    internal static class NativeFont
    {
        public static Font FromHandle(IntPtr hfont)
        {
            if (Type.GetType("Mono.Runtime") == null)
            {
                return Font.FromHfont(hfont);
            }
            IntPtr family;
            float size;
            int style;
            int unit;
            StringBuilder name = new StringBuilder(64);
            GdipGetFamily(hfont, out family);
            GdipGetFamilyName(family, name, 0);
            GdipDeleteFontFamily(family);
            GdipGetFontSize(hfont, out size);
            GdipGetFontStyle(hfont, out style);
            GdipGetFontUnit(hfont, out unit);
            return new Font(name.ToString(), size, (FontStyle)style, (GraphicsUnit)unit);
        }

        [DllImport("gdiplus.dll")]
        private static extern int GdipGetFamily(IntPtr font, out IntPtr family);

        [DllImport("gdiplus.dll", CharSet = CharSet.Unicode)]
        private static extern int GdipGetFamilyName(IntPtr family, StringBuilder name, int language);

        [DllImport("gdiplus.dll")]
        private static extern int GdipDeleteFontFamily(IntPtr family);

        [DllImport("gdiplus.dll")]
        private static extern int GdipGetFontSize(IntPtr font, out float size);

        [DllImport("gdiplus.dll")]
        private static extern int GdipGetFontStyle(IntPtr font, out int style);

        [DllImport("gdiplus.dll")]
        private static extern int GdipGetFontUnit(IntPtr font, out int unit);
    }
}
