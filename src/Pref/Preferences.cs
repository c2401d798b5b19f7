using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml;
using BioDSLib;

namespace Ralralin.Pref
{
    /// <summary>
    /// The program's preferences, one nested class per category of PrefCategories. Each value starts at its default and
    /// GetPreferences replaces it with the one found in Preferences.xml of the user folder, when there is such a file.
    /// </summary>
    public static class Preferences
    {
        /// <summary>
        /// Where the tool strips sit in the main window; LeftRight splits them between both sides.
        /// </summary>
        public enum ToolStripPosition
        {
            Top, Left, Bottom, Right, LeftRight
        }

        /// <summary>
        /// How a time is written: milliseconds, seconds, or minutes and seconds.
        /// </summary>
        public enum TimeFormats
        {
            Milliseconds, Seconds, MinutesSeconds
        }

        private static string preferencesFileName = "Preferences.xml";

        public static string UserFolderPath { get; set; }

        public static event EventHandler<PreferencesChangedEventArgs> PreferencesChanged;

        /// <summary>
        /// Lower-case extensions of the image files taken as a photo.
        /// </summary>
        public static string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" };

        public static class Generalities
        {
            public static ToolStripPosition ToolStripsPosition = ToolStripPosition.Top;
            public static bool PlaceAlongVerticalAxisFirst = false;
            public static SizeRatios SizeMode = SizeRatios.r1over2;
            public static bool PreserveVideoSizeRatio = true;

            /// <summary>
            /// Scale of the video panels against the native video size, as the name of each size ratio says.
            /// </summary>
            public static float GetSizeFactor(SizeRatios sizeMode)
            {
                switch (sizeMode)
                {
                    case SizeRatios.r3over4: return 0.75f;
                    case SizeRatios.r1over2: return 0.5f;
                    case SizeRatios.r3over8: return 0.375f;
                    case SizeRatios.r1over4: return 0.25f;
                    default: return 1f;
                }
            }

            /// <summary>
            /// A new picture each time, since the photo box disposes the image it replaces.
            /// </summary>
            public static Image GetDefaultPhoto()
            {
                Bitmap photo = new Bitmap(160, 120);
                using (Graphics g = Graphics.FromImage(photo))
                    g.Clear(Color.Gainsboro);
                return photo;
            }
        }

        public static class Capture
        {
            public static int NumOfCam = 4;
            public static int DefaultDuration = 10;
            public static bool OnlyDV = false;
            public static bool UseDefaultTempFolderForTempAvi = true;
            public static StringCollection TempAviStorageFolders = new StringCollection();
            public static bool DirectShowPreviewInCapture = true;
            public static double FrameRate = 25;
            public static int BinningFactor = 1;
            public static bool UsePixelClockMax = false;
            public static string Compressor = "MJPEG";
            public static int CompressorQuality = 90;
            public static string B264params = "";
            public static bool MjpegCompatible = true;
            public static bool AOI_used = false;
            public static int AOI_width = 640;
            public static int AOI_height = 480;
            public static bool ImageFormatUsed = false;
            public static string ImageFormatName = "640x480";
            public static RendererTypes CaptureRendererType = RendererTypes.VMR9;
            public static int CaptureMode = 0;
            public static int RefreshPeriod = 40;

            /// <summary>
            /// Every camera uses the same compressor and quality.
            /// </summary>
            public static string GetCompressor(int num, out int quality)
            {
                quality = CompressorQuality;
                return Compressor;
            }
        }

        public static class Play
        {
            public static TimeFormats TimeFormat = TimeFormats.Seconds;
            public static bool VideosPlayThemselves = false;
            public static int MaxSimulAutoPlayVideo = 4;
            public static bool AspectRatioAdjust = true;
            public static bool YuvRendering = false;
            public static RendererTypes PlayRendererType = RendererTypes.VMR9;
            public static int DeinterlaceMode = 0;
            public static bool UseBicxDecoderForMjpeg = false;
            public static bool UpperFieldFirst = true;
            public static int DelayAfterTimeEventPositionning = 40;
            public static int OverlayTransparency = 0;
        }

        public static class Measures
        {
            public static bool AntiAlias = true;
            public static string Distance_DefUnit = "px";
        }

        public static class Pressures
        {
            public static string defaultPressuresFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        public static class B3DView
        {
            public static bool ShowForces = true;
            public static bool ShowAllForces = true;
            public static bool ShowCoFLines = true;
            public static bool ShowEoFLines = false;
            public static bool ShowCurrForces = true;
            public static float ForceVectorWidth = 2f;
            public static Color CurrLeftPressuresColor = Color.Red;
            public static Color CurrRightPressuresColor = Color.Lime;
            public static Color AllLeftPressuresColor = Color.LightCoral;
            public static Color AllRightPressuresColor = Color.LightGreen;
            public static Color EoLeftPLinesColor = Color.Orange;
            public static Color EoRightPLinesColor = Color.Cyan;
            public static Color CoLeftPLinesColor = Color.Magenta;
            public static Color CoRightPLinesColor = Color.Yellow;
            public static Color GlobalCoPLinesColor = Color.White;
        }

        /// <summary>
        /// Reads Preferences.xml of the user folder when there is one: each child of the root names a category, each
        /// attribute a value of it, e.g. &lt;Capture NumOfCam="2" FrameRate="30" /&gt;. Unknown names are skipped.
        /// </summary>
        public static void GetPreferences()
        {
            string fileName = Path.Combine(UserFolderPath ?? "", preferencesFileName);
            if (!File.Exists(fileName))
                return;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fileName);
                foreach (XmlNode category in doc.DocumentElement.ChildNodes)
                {
                    Type categoryType = typeof(Preferences).GetNestedType(category.Name);
                    if (categoryType == null || category.Attributes == null)
                        continue;
                    foreach (XmlAttribute value in category.Attributes)
                    {
                        FieldInfo field = categoryType.GetField(value.Name, BindingFlags.Public | BindingFlags.Static);
                        if (field != null)
                            field.SetValue(null, TypeDescriptor.GetConverter(field.FieldType).ConvertFromInvariantString(value.Value));
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Tells every listener which categories changed.
        /// </summary>
        public static void NotifyChange(PreferencesChangedEventArgs e)
        {
            if (PreferencesChanged != null)
                PreferencesChanged(null, e);
        }
    }
}
