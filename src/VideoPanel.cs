/*
 * Shows either a recorded video (a BioDSLib.VideoPlayer) or a live camera (a
 * BioDSLib.VideoCaptureGraph) inside a WinForms panel, and builds a matching right-click menu for
 * whichever source was set last. Setting one source through its property clears the other, resets
 * the zoom rectangles and rebuilds the menu. For playback, DrawMeasures paints measures, projector
 * axes, calibration crosses and footscan force geometry onto an overlay DC that the player blends
 * over the frame. The host form supplies the measure list, the modes and the current time, and the
 * document supplies footscan data and projectors. Mouse handlers drive measures, zoom, panning,
 * dragging of mixer streams and projector calibration; for a camera, a background thread copies
 * frames onto the panel.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Threading;

using NR4B;

using BioDSLib;
using Ralralin.Document_Forms;
using Ralralin.Document_Forms.ViewForms;
using Ralralin.Document_Forms.Pressures;

using Ralralin.UserControls;
using Ralralin.Pref;
using Ralralin.EmbeddedRsrc;

using ValueEventArgs = Ralralin.UserControls.ValueEventArgs;

namespace Ralralin
{
    /// <summary>
    /// Panel that hosts one numbered video; videoNumber ties it to its measures, its projector and
    /// its offset in the host form.
    /// </summary>
    public class VideoPanel : Panel, IVideoPanel
    {
        /// <summary>
        /// Source of the measure list, the modes and the current time; the one-argument constructor
        /// leaves it null until VideoForm is set, and most handlers dereference it without a check.
        /// </summary>
        IVideoForm hostForm;
        /// <summary>
        /// Playback source; the VideoCaptureGraph setter nulls it, and the VideoPlayer setter nulls
        /// captureGraph, so at most one is set through the properties.
        /// </summary>
        BioDSLib.VideoPlayer player;
        /// <summary>
        /// Used only through Lock and Unlock; Dispose holds it while tearing down the panel.
        /// </summary>
        System.Threading.Mutex mutex;
        BioDSLib.VideoCaptureGraph captureGraph;
        /// <summary>
        /// Kept so Clean can unsubscribe exactly this delegate and UpdateDelegates can look for it
        /// in the invocation list.
        /// </summary>
        listChangeHandler measureListChangeHandler;
        int videoNumber;
        Point dragStartPoint;
        /// <summary>
        /// Last mouse position in panel pixels; panning and stream dragging use the difference from
        /// it, then overwrite it.
        /// </summary>
        Point lastMousePoint;
        bool isDraggingStream;
        /// <summary>
        /// True once the player has been handed an overlay to blend, so a later draw pass with
        /// nothing to draw can switch blending off once.
        /// </summary>
        bool blendActive;
        /// <summary>
        /// Set by DrawNoImage; while true OnPaint redraws the placeholder and a mouse press only
        /// plays a warning sound. DrawMeasures clears it.
        /// </summary>
        bool noImage;
        /// <summary>
        /// Distance units per video pixel at full zoom, set by the HorizRef calibration in
        /// OnMouseUp and passed to new distance measures.
        /// </summary>
        float distanceScale;
        /// <summary>
        /// Part of the native frame, in video pixels, that is mapped onto the panel; nativeRect is
        /// the whole frame.
        /// </summary>
        Rectangle zoomRect;
        Rectangle nativeRect;
        /// <summary>
        /// Share of the native size shown: 1 means the whole frame, and each zoom-in step halves it
        /// (0.5, 0.25, ...).
        /// </summary>
        float zoomFactor;
        bool isPreVista;
        CDocument document;
        docChangeDlg docChangeHandler;
        /// <summary>
        /// Context menu created by this panel; ownsContextMenu tells whether it was built here
        /// rather than filled into a mixer menu supplied by the caller.
        /// </summary>
        ContextMenuStrip ownContextMenu;

        ToolStripMenuItem exposureMenuItem;
        ToolStripMenuItem autoExposureMenuItem;
        SliderValueToolStrip exposureSlider;
        ToolStripMenuItem gainMenuItem;
        VideoCaptureGraphMenuItem gainBoostMenuItem;
        ToolStripMenuItem whiteBalanceMenuItem;
        VideoCaptureGraphMenuItem captureFlipHorizMenuItem;
        VideoCaptureGraphMenuItem captureFlipVertMenuItem;
        ToolStripSeparator deviceSeparator;
        ToolStripSeparator copySeparator;
        ToolStripMenuItem devicePropertiesMenuItem;
        ToolStripMenuItem pinPropertiesMenuItem;
        ToolStripMenuItem customMenuItem;
        ToolStripMenuItem captureImageMenuItem;
        ToolStripMenuItem copyImageMenuItem;
        /// <summary>
        /// Set true in the constructor; when true the capture menu gets an item that raises
        /// PhotoCapturedEvent.
        /// </summary>
        bool showCaptureImageItem;
        bool ownsContextMenu;
        SliderToolStrip zoomSlider;
        SliderToolStrip focusSlider;
        ToolStripMenuItem focusMenuItem;
        ToolStripMenuItem autoFocusMenuItem;
        ToolStripMenuItem zoomMenuItem;
        ToolStripMenuItem brightnessMenuItem;
        SliderToolStrip brightnessSlider;
        ToolStripMenuItem brightnessDefaultMenuItem;
        ToolStripMenuItem contrastMenuItem;
        SliderToolStrip contrastSlider;
        ToolStripMenuItem contrastDefaultMenuItem;
        ToolStripMenuItem sharpnessMenuItem;
        SliderToolStrip sharpnessSlider;
        ToolStripMenuItem sharpnessDefaultMenuItem;
        ToolStripMenuItem antiFlickerMenuItem;
        ToolStripMenuItem backlightMenuItem;
        ToolStripMenuItem wideDynamicRangeMenuItem;
        ToolStripMenuItem noiseReductionMenuItem;

        ToolStripMenuItem playerFlipHorizMenuItem;
        ToolStripMenuItem playerFlipVertMenuItem;
        ToolStripMenuItem volumeMenuItem;
        SliderValueToolStrip volumeSlider;
        /// <summary>
        /// Stream under the mouse, as last found by GetPointedStream; volume and flip actions in
        /// the player menu apply to this stream. The VideoPlayer setter resets it to 0.
        /// </summary>
        int pointedStream;
        /// <summary>
        /// True when the player items were appended to a mixer menu; the projector and pressure
        /// items are then absent, and the opening handler skips them.
        /// </summary>
        bool isMixerMenu;
        ToolStripMenuItem videoProjectorsMenuItem;
        ToolStripMenuItem pressurePathsMenuItem;
        ToolStripMenuItem pressureAreaMenuItem;
        ToolStripMenuItem resultForceMenuItem;
        ToolStripMenuItem allForcesMenuItem;
        ToolStripMenuItem endLinesMenuItem;
        ToolStripMenuItem currentForceMenuItem;
        ToolStripMenuItem enforceVerticalMenuItem;

        /// <summary>
        /// previewThread runs PreviewLoop; the UI thread sets stopPreview to end it, and the loop
        /// fills previewBitmap.
        /// </summary>
        Thread previewThread;
        bool stopPreview;
        Bitmap previewBitmap;
        /// <summary>
        /// Milliseconds PreviewLoop sleeps before each frame request; RefreshLatency keeps it at 20
        /// or more.
        /// </summary>
        int previewLatency;
        /// <summary>
        /// Non-zero while DrawMeasures runs; a nested call returns without drawing.
        /// </summary>
        int drawingCount;
        /// <summary>
        /// Overlay surface for one DrawMeasures pass: drawingGraphics creates it lazily, and
        /// DrawMeasures disposes the wrapper and nulls overlayGdi at the end of the pass.
        /// </summary>
        UGraphics overlayGraphics;
        Size overlaySize;
        IntPtr overlayDC;
        Graphics overlayGdi;

        /// <summary>
        /// Cached projected geometry for the whole footscan recording, one entry per step and split
        /// by foot. Null means rebuild on the next draw; a change of projector or of the vertical
        /// option resets the caches.
        /// </summary>
        List<List<Point>> leftPressureLines;
        List<List<Point>> rightPressureLines;
        List<GraphicsPath> leftEndPaths;
        List<GraphicsPath> rightEndPaths;
        List<GraphicsPath> leftCopPaths;
        List<GraphicsPath> rightCopPaths;
        GraphicsPath globalCopPath;

        /// <summary>
        /// Measure being drawn between mouse down and the mouse up that ends it; Escape discards
        /// it.
        /// </summary>
        Measure.StaticMeasure currentMeasure;
        bool zoomLimitReached;
        /// <summary>
        /// +1 for zoom in, -1 for zoom out, 0 when the current press does not zoom; set on mouse
        /// down and used on mouse up.
        /// </summary>
        int zoomDirection;
        bool isPanning;
        /// <summary>
        /// Projector calibration points in native video pixels, with the origin at the frame centre
        /// and Y pointing up.
        /// </summary>
        List<PointD> calibImagePoints;
        ProjectorCalibForm.ProjectorCalibEventHandler projectorCalibratedHandler;

        #region Construction/Destruction/Initialisation
        /// <summary>
        /// Sets defaults shared by every constructor; the overlay visibility flags start from the
        /// 3D view preferences, and both CoP flags come from the same ShowCoFLines setting.
        /// </summary>
        public VideoPanel
        ()
        {
            mutex = new System.Threading.Mutex();
            distanceScale = 1f;
            zoomRect = new Rectangle(0, 0, 0, 0);
            nativeRect = new Rectangle(0, 0, 0, 0);
            zoomFactor = 1f;
            isPreVista = (Environment.OSVersion.Version.Major < 6);
            deviceSeparator = new ToolStripSeparator();
            copySeparator = new ToolStripSeparator();
            showCaptureImageItem = true;
            ownsContextMenu = true;
            // Matches the minimum that RefreshLatency enforces.
            previewLatency = 20;
            overlaySize = Size.Empty;
            overlayDC = IntPtr.Zero;
            videoProjectorsVisible = true;
            pressurePlatesVisible = true;
            pressuresVisible = Preferences.B3DView.ShowForces;
            allPressuresVisible = Preferences.B3DView.ShowAllForces;
            copVisible = Preferences.B3DView.ShowCoFLines;
            globalCopVisible = Preferences.B3DView.ShowCoFLines;
            endPressuresLinesVisible = Preferences.B3DView.ShowEoFLines;
            currPressuresVisible = Preferences.B3DView.ShowCurrForces;

            calibImagePoints = new List<PointD>();
        }

        /// <summary>
        /// Does not call init or UpdateDoc, so there is no host form, measure subscription or
        /// document until VideoForm is assigned.
        /// </summary>
        public VideoPanel(int nuVideo)
        : this()
        {
            videoNumber = nuVideo;
            Name = typeof(VideoPanel).Name + nuVideo;
        }

        public VideoPanel(int nuVideo, IVideoForm videoForm)
        : this()
        {
            hostForm = videoForm;
            // init needs hostForm, so it must follow the assignment above; UpdateDoc likewise
            // reads hostForm.Document.
            init();

            videoNumber = nuVideo;
            Name = typeof(VideoPanel).Name + nuVideo;

            UpdateDoc();
        }

        /// <summary>
        /// Stores the player in the field and skips the VideoPlayer setter, so no context menu is
        /// built and the zoom rectangles stay empty until that setter or UpdateZoom runs.
        /// </summary>
        public VideoPanel(int nuVideo, IVideoForm videoForm, BioDSLib.VideoPlayer aVideoPlayer)
        : this()
        {
            hostForm = videoForm;
            init();

            player = aVideoPlayer;
            videoNumber = nuVideo;
            Name = typeof(VideoPanel).Name + nuVideo;

            UpdateDoc();
        }

        /// <summary>
        /// Subscribes measureListChanged to the host's measure list; each call adds another
        /// subscription, which UpdateDelegates avoids.
        /// </summary>
        private void init()
        {
            measureListChangeHandler = new listChangeHandler(measureListChanged);
            hostForm.Measures.listChange += measureListChangeHandler;
        }

        /// <summary>
        /// Subscribes to the host's current document only when it has changed, after leaving the
        /// previous document.
        /// </summary>
        public void UpdateDoc
        ()
        {
            CDocument doc = hostForm.Document;
            if (document != doc)
            {
                if (document != null)
                    document.docChangeDlg -= docChangeHandler;
                document = doc;
                // The handler is stored so the next document switch removes exactly the delegate
                // added here.
                docChangeHandler = new docChangeDlg(DocChanged);
                document.docChangeDlg += docChangeHandler;
            }
        }


        /// <summary>
        /// Re-attaches measureListChanged to the host's measure list unless it is already there. If
        /// the list has no subscribers, or Clean has nulled the handler, a new delegate is created
        /// and added.
        /// </summary>
        public void UpdateDelegates
        ()
        {
            bool alreadyDef = false;

            if (hostForm.Measures.listChange != null && measureListChangeHandler != null)
            {
                //Il faut s'assurer que l'on ne va pas ajouter deux fois la même fonction de rappel
                Delegate[] delegates = hostForm.Measures.listChange.GetInvocationList();
                foreach (Delegate d in delegates)
                {
                    // Delegate equality compares target and method, so any delegate to this
                    // panel's measureListChanged counts as already present, even if it is a
                    // different instance.
                    if (d.Equals(measureListChangeHandler))
                        alreadyDef = true;
                }
            }

            if (!alreadyDef)
            {
                measureListChangeHandler = new listChangeHandler(measureListChanged);
                hostForm.Measures.listChange += measureListChangeHandler;
            }

        }

        protected override void Dispose
        (bool disposing)
        {
            // The mutex is held for the whole teardown and released before base.Dispose.
            Lock();

            if (ownContextMenu != null)
            {
                ownContextMenu.Dispose();
                ownContextMenu = null;
            }
            // Waits for the preview thread to end, so it no longer draws on this control once it
            // is torn down.
            UpdateCameraPanelEnd(true);

            Clean();

            Unlock();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Detaches from the measure list, drops calibration points, disposes the cached force
        /// geometry and forgets the player; the player object itself is not disposed here.
        /// </summary>
        public void Clean
        ()
        {
            if (measureListChangeHandler != null)
            {
                hostForm.Measures.listChange -= measureListChangeHandler;
                measureListChangeHandler = null;
            }

            calibImagePoints.Clear();

            clearPressurePths(ref leftPressureLines);
            clearPressurePths(ref rightPressureLines);
            clearGPaths(ref leftEndPaths);
            clearGPaths(ref rightEndPaths);
            clearGPaths(ref leftCopPaths);
            clearGPaths(ref rightCopPaths);

            if (globalCopPath != null)
            {
                globalCopPath.Dispose();
                globalCopPath = null;
            }

            player = null;
        }
        #endregion

        #region Gestion multi-thread
        /// <summary>
        /// Blocks until this thread owns the mutex; a Mutex is reentrant, so each WaitOne on the
        /// same thread needs its own ReleaseMutex.
        /// </summary>
        public void Lock
        ()
        {
            mutex.WaitOne();
        }

        public void Unlock
        ()
        {
            // ReleaseMutex throws if the calling thread does not own the mutex, so Unlock must run
            // on the thread that called Lock.
            mutex.ReleaseMutex();
        }
        #endregion

        #region IVideoPanel Membres
        public IVideoForm VideoForm
        {
            get { return hostForm; }
            // Assigning a form also subscribes measureListChanged to its measure list and replaces
            // the stored handler, which Clean later detaches from whatever form is current then.
            set { hostForm = value;
            measureListChangeHandler = new listChangeHandler(measureListChanged);
            hostForm.Measures.listChange += measureListChangeHandler;
            }
        }

        public int VideoId
        {
            get { return videoNumber; }
            set { videoNumber = value; }
        }

        public CDocument Document
        {
            get { return document; }
        }

        public BioDSLib.VideoPlayer VideoPlayer
        {
            get { return player; }
            // The value must not be null, because its video size is read at once. Setting it
            // resets the zoom to the full frame, selects stream 0, drops the capture graph and
            // rebuilds the player menu.
            set
            {
                player = value;
                zoomRect = nativeRect = new Rectangle(new Point(0, 0), player.GetVideoSize());
                zoomFactor = 1;
                pointedStream = 0;

                captureGraph = null;

                // Flip, volume, projector and pressure items are created once and kept in fields;
                // clearing the old menu detaches them before they are added to the new one.
                if (ContextMenuStrip != null)
                    ContextMenuStrip.Items.Clear();
                ContextMenuStrip = null;
                if (ownContextMenu != null && ownsContextMenu)
                {
                    ownContextMenu.Dispose();
                    ownContextMenu = null;
                    // Nulled so fillVideoProjectorMenu takes its creation branch, which is the
                    // only path that adds the four force sub-items to the pressure-paths item.
                    pressurePathsMenuItem = null;
                }
                // Builds a menu this panel owns; initPlayerContextMenu returns null if any step
                // throws.
                ContextMenuStrip = ownContextMenu = initPlayerContextMenu(null, false);

                if (hostForm.ToolTip != null)
                    if (hostForm.NbVideo > 1)
                    {
                        // With several videos the tooltip text depends on whether the form has a
                        // video slot being filled (FillingVideoIdx >= 0); with a single video the
                        // tooltip is removed.
                        if (hostForm.FillingVideoIdx >= 0)
                            hostForm.ToolTip.SetToolTip(this, GetLocalizedText("VideoPanel_clickTwoVideo"));
                        else
                            hostForm.ToolTip.SetToolTip(this, GetLocalizedText("VideoPanel_clickVideo"));
                    }
                    else
                        hostForm.ToolTip.SetToolTip(this, null);
            }
        }

        public BioDSLib.VideoCaptureGraph VideoCaptureGraph
        {
            get { return captureGraph; }
            // If value is null, initCaptureContextMenu throws inside its own try and returns null,
            // so the panel is left without a context menu and the zoom rectangles are unchanged.
            set
            {
                captureGraph = value;

                player = null;

                if (ownContextMenu != null && ownsContextMenu)
                {
                    ownContextMenu.Dispose();
                    ownContextMenu = null;
                }
                ContextMenuStrip = ownContextMenu = initCaptureContextMenu();

                if (captureGraph != null)
                    zoomRect = nativeRect = new Rectangle(new Point(0, 0), captureGraph.GetVideoSize());

                if (hostForm.ToolTip != null)
                    hostForm.ToolTip.SetToolTip(this, null);
            }
        }

        public int RefreshLatency
        {
            get { return previewLatency; }
            // Clamped to a 20 ms minimum: 5 becomes 20, while 40 stays 40.
            set { previewLatency = (value < 20) ? 20 : value; }
        }

        public Size VideoSize
        {
            // Size of the zoomed source region, not of the panel: with a 640x480 frame at
            // zoomFactor 0.5 it is 320x240.
            get { return new Size(zoomRect.Width, zoomRect.Height); }
        }

        public Size NativeVideoSize
        {
            // Only the player is consulted; with a capture graph this returns Size.Empty.
            get
            {
                if (player == null)
                    return Size.Empty;
                return player.GetVideoSize();
            }
        }

        /// <summary>
        /// Largest size with the aspect ratio of VideoSize that fits in width x height. For
        /// VideoSize 640x480 and a box of 800x800, wRatio is 1.25 and hRatio 1.667, so the smaller
        /// 1.25 gives 800x600.
        /// </summary>
        public Size GetSizeWithNativeRatio(int width, int height)
        {
            Size nativeSize = VideoSize;
            double wRatio = (double)width / nativeSize.Width;
            double hRatio = (double)height / nativeSize.Height;
            double newScale = (wRatio > hRatio) ? hRatio : wRatio;

            return new Size((int)(newScale * nativeSize.Width), (int)(newScale*nativeSize.Height));
        }

        /// <summary>
        /// Resizes the panel to the source's native size times videoScale, then lets the source fit
        /// itself to the panel. A capture graph takes precedence over a player; 640x480 at 1.5
        /// gives 960x720. With no source nothing changes.
        /// </summary>
        public void SetSizeToScaledNativeSize(float videoScale)
        {
            if (captureGraph != null)
            {
                Size nativeSizeofVideo = captureGraph.GetVideoSize();
                Size = new Size((int)(nativeSizeofVideo.Width * videoScale), (int)(nativeSizeofVideo.Height * videoScale));

                captureGraph.FitToContainer(this);
            }
            else if (player != null)
            {
                Size nativeSizeofVideo = player.GetVideoSize();
                Size = new Size((int)(nativeSizeofVideo.Width * videoScale), (int)(nativeSizeofVideo.Height * videoScale));

                player.FitToContainer(this);
            }
        }

        public Bitmap CurrentImage
        {
            // Tries the player first, then the capture graph; any exception, or the lack of a
            // source, gives null.
            get
            {
                try
                {
                    if (player != null)
                        return player.GetCurrentImage();
                    else if (captureGraph != null)
                        return captureGraph.GetCurrentImage();
                    else
                        return null;
                }
                catch { return null; }
            }
        }

        public bool HasVideoProjector
        {
            // Looks up the document's projector for this video number, so a document must be set.
            get { return FindVideoProjector() != null; }
        }

        bool videoProjectorsVisible;

        /// <summary>
        /// Each visibility setter below stores its flag and calls Refresh, which redraws the
        /// overlay at once when a player is set.
        /// </summary>
        public bool VideoProjectorsVisible
        {
            get { return videoProjectorsVisible; }
            set 
            { 
                videoProjectorsVisible = value;
                Refresh();
            }
        }

        bool pressurePlatesVisible;

        public bool PressuresAndFPressurePlatesVisible
        {
            get { return pressurePlatesVisible; }
            set
            { 
                pressurePlatesVisible = value;
                Refresh();
            }
        }

        bool pressuresVisible;

        bool allPressuresVisible;

        public bool AllPressuresVisible
        {
            get { return allPressuresVisible; }
            set 
            { 
                allPressuresVisible = value;
                Refresh();
            }
        }

        bool copVisible;
        bool globalCopVisible;

        public bool CoPVisible
        {
            get { return copVisible; }
            set
            {
                // One switch drives both the per-step CoP lines and the global CoP point and line.
                copVisible = globalCopVisible = value;
                Refresh();
            }
        }

        bool endPressuresLinesVisible;

        public bool EndPressuresLinesVisible
        {
            get { return endPressuresLinesVisible; }
            set
            {
                endPressuresLinesVisible = value;
                Refresh();
            }
        }

        bool currPressuresVisible;

        public bool CurrPressuresVisible
        {
            get { return currPressuresVisible; }
            set
            {
                currPressuresVisible = value;
                Refresh();
            }
        }

        bool enforceVerticalPressures;

        /// <summary>
        /// Pressure lines and end paths depend on this option when they are projected, so those
        /// caches are dropped and rebuilt on the next draw. CoP paths are projected at ground level
        /// and do not depend on it.
        /// </summary>
        public bool EnforceVerticalPressures
        {
            get { return enforceVerticalPressures; }
            set
            {
                enforceVerticalPressures = value;

                leftPressureLines = rightPressureLines = null;
                clearGPaths(ref leftEndPaths);
                clearGPaths(ref rightEndPaths);
                Refresh();
            }
        }

        void DocChanged
        (kDocChgReasons reason, object data)
        {}

        #endregion

        #region Fonctions affichage
        public static string GetLocalizedText
        (string textCode)
        {
            return Utilities.GetString(textCode);
        }

        /// <summary>
        /// Formats an exposure given in milliseconds. 500 gives "500" with the millisecond unit;
        /// 1500 splits into 1 s and 500 ms and shows "1.5" seconds; 2000 shows "2" seconds. DivRem
        /// works on the truncated integer, so 1000.4 has no remainder and shows "1" second.
        /// </summary>
        public static string ExposureTostring
        (float exposure)
        {
            int milli;
            int sec = Math.DivRem((int)exposure, 1000, out milli);

            if (exposure < 1000)
                return exposure + " " + GetLocalizedText("VideoPanel_milliSecondUnit");
            else if (milli != 0)
                return (exposure / 1000).ToString("0.#") + " " + GetLocalizedText("VideoPanel_secondsUnit");
            else
                return sec + " " + GetLocalizedText("VideoPanel_secondsUnit");
        }
        #endregion

        #region Menu contextuel d'acquisition
        /// <summary>
        /// Builds the camera menu from what the device reports it supports, storing each item in a
        /// field for the opening handlers. If any step throws, the partial menu is disposed and
        /// null is returned.
        /// </summary>
        private ContextMenuStrip initCaptureContextMenu
        ()
        {
            ContextMenuStrip playerContextMenu = new ContextMenuStrip();
            try
            {
                //Nom de la webcam
                ToolStripMenuItem item;
                // Device name as a disabled header item.
                item = new ToolStripMenuItem(captureGraph.DeviceName, App.Images.ImageResources.GetBitmap86());
                item.Enabled = false;
                playerContextMenu.Items.Add(item);
                //
                playerContextMenu.Items.Add(deviceSeparator);

                //Exposition
                exposureMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_exposure"));
                if (captureGraph.SupportAutoExposure)
                {
                    autoExposureMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_cameraAutomat"));
                    autoExposureMenuItem.Click += new EventHandler(OnAutoExposureClick);
                    exposureMenuItem.DropDownItems.Add(autoExposureMenuItem);
                }
                float expMin, expMax, expDef;
                captureGraph.GetExposureRange(out expMin, out expMax, out expDef);
                float expVal = captureGraph.Exposure;
                // An exposure above the device maximum is clamped and written back to the device
                // before the slider is built, so the slider never starts out of range.
                if (expVal> expMax)
                    captureGraph.Exposure = expVal = expMax;
                // The slider works in seconds, so the millisecond range is divided by 1000;
                // OnExposureChanged multiplies by 1000 again. A 2000 ms maximum becomes 2.
                exposureSlider = new SliderValueToolStrip(Orientation.Vertical, expMin / 1000, expMax / 1000, expVal / 1000, expDef / 1000, 5);
                exposureSlider.ValueFormat = "0.#";
                exposureSlider.ValueChanged += new EventHandler<ValueEventArgs>(OnExposureChanged);
                exposureMenuItem.DropDownItems.Add(exposureSlider);

                // The drop-down gets a fixed width: the slider width plus 40, or more if the
                // auto-exposure item needs it; minimum and maximum sizes are set equal.
                int width = exposureSlider.Width + 40;
                if (autoExposureMenuItem != null && width < autoExposureMenuItem.Width-36)
                    width = autoExposureMenuItem.Width-36;
                exposureMenuItem.DropDown.MinimumSize = new Size(width, 0);
                exposureMenuItem.DropDown.MaximumSize = exposureMenuItem.DropDown.MinimumSize;
                exposureMenuItem.Image = App.Images.ImageResources.GetBitmap75();
                exposureMenuItem.DropDownOpening += new EventHandler(OnExposureMenuOpening);
                playerContextMenu.Items.Add(exposureMenuItem);
                //

                //Gain
                gainMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_gain"));

                // OnGainMenuOpening checks the item whose index equals (int)GainAutoMode, so this
                // order (Off, Continuous, OneShot) must follow that enum's numeric values.
                item = new GainModeMenuItem(GainAutoModes.Off, captureGraph);
                gainMenuItem.DropDownItems.Add(item);
                item = new GainModeMenuItem(GainAutoModes.Continuous, captureGraph);
                gainMenuItem.DropDownItems.Add(item);
                item = new GainModeMenuItem(GainAutoModes.OneShot, captureGraph);
                gainMenuItem.DropDownItems.Add(item);
                gainMenuItem.DropDownOpening += new EventHandler(OnGainMenuOpening);
                playerContextMenu.Items.Add(gainMenuItem);

                if (captureGraph.SupportGainBoost)
                {
                    gainBoostMenuItem = new VideoCaptureGraphMenuItem(captureGraph, GetLocalizedText("VideoPanel_gainBoost"));
                    gainBoostMenuItem.Click += new EventHandler(OnGainBoostClick);
                    playerContextMenu.Items.Add(gainBoostMenuItem);
                }
                //
                //Balance
                whiteBalanceMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_whiteBalance"));

                // OnWhiteBalanceMenuOpening also matches items by index against
                // (int)WhiteBalanceMode, so this order must follow that enum's values.
                item = new WhiteBalanceMenuItem(WhiteBalanceModes.Manual, captureGraph);
                whiteBalanceMenuItem.DropDownItems.Add(item);
                item = new WhiteBalanceMenuItem(WhiteBalanceModes.Auto_Instant, captureGraph);
                whiteBalanceMenuItem.DropDownItems.Add(item);
                item = new WhiteBalanceMenuItem(WhiteBalanceModes.Auto_Continuous, captureGraph);
                whiteBalanceMenuItem.DropDownItems.Add(item);
                whiteBalanceMenuItem.DropDownOpening += new EventHandler(OnWhiteBalanceMenuOpening);
                playerContextMenu.Items.Add(whiteBalanceMenuItem);

                bool flipHSupported = captureGraph.SupportFlipHorizontal;
                // One separator goes before the flip items, whether one or both flips are
                // supported.
                if (flipHSupported)
                {
                    playerContextMenu.Items.Add(new ToolStripSeparator());
                    captureFlipHorizMenuItem = new VideoCaptureGraphMenuItem(captureGraph, GetLocalizedText("VideoPanel_flipHoriz"), App.Images.ImageResources.GetBitmap24());
                    captureFlipHorizMenuItem.Click += new EventHandler(OnCaptureFlipHorizontalClick);
                    playerContextMenu.Items.Add(captureFlipHorizMenuItem);
                }
                if (captureGraph.SupportFlipVertical)
                {
                    if (! flipHSupported)
                        playerContextMenu.Items.Add(new ToolStripSeparator());
                    captureFlipVertMenuItem = new VideoCaptureGraphMenuItem(captureGraph, GetLocalizedText("VideoPanel_flipVerti"), App.Images.ImageResources.GetBitmap25());
                    captureFlipVertMenuItem.Click += new EventHandler(OnCaptureFlipVerticalClick);
                    playerContextMenu.Items.Add(captureFlipVertMenuItem);
                }

                if (showCaptureImageItem)
                {
                    playerContextMenu.Items.Add(copySeparator);

                    captureImageMenuItem = new ToolStripMenuItem(GetLocalizedText("PlayerForm_copyImage"), App.Images.ImageResources.GetBitmap13());
                    captureImageMenuItem.Click += new EventHandler(OnCaptureImageClick);
                    playerContextMenu.Items.Add(captureImageMenuItem);
                }

                // Copies the current frame to the clipboard, whereas the item above hands it to
                // PhotoCapturedEvent subscribers.
                copyImageMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_CameraImage"), App.Images.ImageResources.Copy);
                copyImageMenuItem.Click += new EventHandler(OnCopyImageClick);
                playerContextMenu.Items.Add(copyImageMenuItem);

                playerContextMenu.Items.Add(new ToolStripSeparator());

                customMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_outOfScreenAcq"));
                fillMenuCustom(customMenuItem);
                // The camera-controls submenu is only shown when the device supports at least one
                // of the controls in fillMenuCustom.
                if (customMenuItem.DropDownItems.Count > 0)
                    playerContextMenu.Items.Add(customMenuItem);

                devicePropertiesMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_DevProperties"), App.Images.ImageResources.GetBitmap61());
                devicePropertiesMenuItem.Click += new EventHandler(OnDevicePropertiesClick);
                playerContextMenu.Items.Add(devicePropertiesMenuItem);

                pinPropertiesMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_photoProperties"), App.Images.ImageResources.app_image());
                pinPropertiesMenuItem.Click += new EventHandler(OnPinPropertiesClick);
                playerContextMenu.Items.Add(pinPropertiesMenuItem);

                // The opening handler refreshes enabled and checked states from the device each
                // time the menu opens.
                playerContextMenu.Opening += new System.ComponentModel.CancelEventHandler(OnCaptureContextMenuOpening);
                return playerContextMenu;
            }
            catch
            {
                if (playerContextMenu != null)
                    playerContextMenu.Dispose();
            }
            return null;
        }

        /// <summary>
        /// Adds one item per camera control the device reports (focus, zoom, brightness, contrast,
        /// backlight, sharpness, wide dynamic range, noise reduction, anti-flicker). Each item is
        /// stored in a field so the opening handlers and click handlers can reach it.
        /// </summary>
        void fillMenuCustom
        (ToolStripDropDownItem menu)
        {
            double niMin, niMax, niStepSize;
            int niMinimum, niMaximum, niStepSizeA;

            bool hasAutoFocus = captureGraph.SupportAutoFocus;
            bool hasFocus = captureGraph.SupportManualFocus;

            if (hasAutoFocus || hasFocus)
            {
                focusMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_focus"));
                if (hasAutoFocus)
                {
                    autoFocusMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_autoFocus"));
                    autoFocusMenuItem.Image = App.Images.ImageResources.auto_focus();
                    autoFocusMenuItem.Click += new EventHandler(OnAutoFocusClick);
                    focusMenuItem.DropDownItems.Add(autoFocusMenuItem);
                }
                if (hasFocus)
                {
                    captureGraph.GetFocusRange(out niMinimum, out niMaximum, out niStepSizeA);
                    // The slider uses the device step as its small step and twice that as its
                    // large step.
                    focusSlider = new SliderToolStrip(Orientation.Horizontal, niMinimum, niMaximum, captureGraph.Focus, niStepSizeA, (niStepSizeA * 2));
                    focusSlider.ValueChanged += new EventHandler<ValueEventArgs>(OnFocusChanged);
                    focusMenuItem.DropDownItems.Add(focusSlider);

                    focusMenuItem.Image = App.Images.ImageResources.GetBitmap03();
                    focusMenuItem.DropDown.MinimumSize = new Size(focusSlider.Width + 36, 0);
                    focusMenuItem.DropDown.MaximumSize = focusMenuItem.DropDown.MinimumSize;
                    focusMenuItem.DropDownOpening += new EventHandler(OnFocusMenuOpening);
                }
                menu.DropDownItems.Add(focusMenuItem);
            }
            int r;
            // Discrete zoom levels are preferred: if GetZoomFactorCount succeeds (non-negative
            // result) the slider runs from 0 to count-1 and sets the integer Zoom, so 5 levels
            // give 0..4. Otherwise a continuous range drives ZoomFactor. If both calls fail the
            // zoom item is not added.
            if (captureGraph.SupportZoom)
            {
                zoomMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_zoom"));
                int zoomFactorCount;
                r = captureGraph.GetZoomFactorCount(out zoomFactorCount);
                if (r >= 0)
                {
                    zoomSlider = new SliderToolStrip(Orientation.Horizontal, 0, zoomFactorCount - 1, captureGraph.Zoom, 1, 2);
                    zoomSlider.ValueChanged += new EventHandler<ValueEventArgs>(OnZoomChanged);
                }
                else
                {
                    r = captureGraph.GetZoomRange(out niMin, out niMax, out niStepSize);
                    zoomSlider = new SliderToolStrip(Orientation.Horizontal, niMin, niMax, captureGraph.ZoomFactor, niStepSize, 2);
                    zoomSlider.ValueChanged += new EventHandler<ValueEventArgs>(OnZoomFactorChanged);
                }
                if (r >= 0)
                {
                    zoomMenuItem.DropDownItems.Add(zoomSlider);
                    zoomMenuItem.DropDown.MinimumSize = new Size(zoomSlider.Width + 36, 0);
                    zoomMenuItem.DropDown.MaximumSize = zoomMenuItem.DropDown.MinimumSize;
                    zoomMenuItem.Image = App.Images.ImageResources.GetBitmap89();
                    menu.DropDownItems.Add(zoomMenuItem);
                }
            }
            if (captureGraph.SupportBrightness)
            {
                brightnessMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_brightness"));
                captureGraph.GetBrightnessRange(out niMinimum, out niMaximum, out niStepSizeA);
                brightnessSlider = new SliderToolStrip(Orientation.Horizontal, niMinimum, niMaximum, captureGraph.Brightness, niStepSizeA, 1);
                brightnessSlider.ValueChanged += new EventHandler<ValueEventArgs>(OnBrightnessChanged);
                brightnessMenuItem.DropDownItems.Add(brightnessSlider);
                // The default item writes the device's default value into the slider, not into the
                // device directly.
                brightnessDefaultMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_defaultValue"));
                brightnessDefaultMenuItem.Click += new EventHandler(OnBrightnessDefaultClick);
                brightnessMenuItem.DropDownItems.Add(brightnessDefaultMenuItem);

                brightnessMenuItem.DropDown.MinimumSize = new Size(brightnessSlider.Width + 36, 0);
                brightnessMenuItem.DropDown.MaximumSize = brightnessMenuItem.DropDown.MinimumSize;
                menu.DropDownItems.Add(brightnessMenuItem);
            }
            if (captureGraph.SupportContrast)
            {
                contrastMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_contrast"));
                captureGraph.GetContrastRange(out niMin, out niMax, out niStepSize);
                // Contrast uses a double range, so both the slider and its default item go through
                // ScaledValue.
                contrastSlider = new SliderToolStrip(Orientation.Horizontal, niMin, niMax, captureGraph.Contrast, niStepSize, 1);
                contrastSlider.ValueChanged += new EventHandler<ValueEventArgs>(OnContrastChanged);
                contrastMenuItem.DropDownItems.Add(contrastSlider);
                contrastDefaultMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_defaultValue"));
                contrastMenuItem.DropDownItems.Add(contrastDefaultMenuItem);
                contrastDefaultMenuItem.Click += new EventHandler(OnContrastDefaultClick);

                contrastMenuItem.DropDown.MinimumSize = new Size(contrastSlider.Width + 36, 0);
                contrastMenuItem.DropDown.MaximumSize = contrastMenuItem.DropDown.MinimumSize;
                menu.DropDownItems.Add(contrastMenuItem);
            }
            if (captureGraph.SupportBacklightCompensation)
            {
                backlightMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_backCompens"));
                backlightMenuItem.Image = App.Images.ImageResources.GetBitmap16();
                backlightMenuItem.Click += new EventHandler(OnBacklightClick);
                menu.DropDownItems.Add(backlightMenuItem);
            }
            if (captureGraph.SupportSharpness)
            {
                sharpnessMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_colorCorrect"));
                captureGraph.GetSharpnessRange(out niMinimum, out niMaximum, out niStepSizeA);
                // Sharpness uses the device step for both its small and its large slider step.
                sharpnessSlider = new SliderToolStrip(Orientation.Horizontal, niMinimum, niMaximum, captureGraph.Sharpness, niStepSizeA, niStepSizeA);
                sharpnessSlider.ValueChanged += new EventHandler<ValueEventArgs>(OnSharpnessChanged);
                sharpnessMenuItem.DropDownItems.Add(sharpnessSlider);
                sharpnessDefaultMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_defaultValue"));
                sharpnessDefaultMenuItem.Click += new EventHandler(OnSharpnessDefaultClick);
                sharpnessMenuItem.DropDownItems.Add(sharpnessDefaultMenuItem);

                sharpnessMenuItem.DropDown.MinimumSize = new Size(sharpnessSlider.Width + 36, 0);
                sharpnessMenuItem.DropDown.MaximumSize = sharpnessMenuItem.DropDown.MinimumSize;
                menu.DropDownItems.Add(sharpnessMenuItem);
            }
            if (captureGraph.SupportWideDynamicRange)
            {
                wideDynamicRangeMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_wideDynamRange"));
                wideDynamicRangeMenuItem.Click += new EventHandler(OnWideDynamicRangeClick);
                menu.DropDownItems.Add(wideDynamicRangeMenuItem);
            }
            if (captureGraph.SupportNoiseReduction)
            {
                noiseReductionMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_noiseReduction"));
                noiseReductionMenuItem.Click += new EventHandler(OnNoiseReductionClick);
                menu.DropDownItems.Add(noiseReductionMenuItem);
            }
            if (captureGraph.SupportAntiFlicker)
            {
                antiFlickerMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_antFlicker"));
                antiFlickerMenuItem.Click += new EventHandler(OnAntiFlickerClick);
                menu.DropDownItems.Add(antiFlickerMenuItem);
            }

            menu.DropDownOpening += new EventHandler(OnCustomMenuOpening);
        }

        /// <summary>
        /// Each time the submenu opens, the check marks of the on/off items are read back from the
        /// device; items the device does not support are null and skipped.
        /// </summary>
        void OnCustomMenuOpening
        (object sender, EventArgs e)
        {
            if (antiFlickerMenuItem != null)
                antiFlickerMenuItem.Checked = captureGraph.AntiFlickerEnabled;
            if (backlightMenuItem != null)
                backlightMenuItem.Checked = captureGraph.BacklightCompensationEnabled;
            if (wideDynamicRangeMenuItem != null)
                wideDynamicRangeMenuItem.Checked = captureGraph.WideDynamicRangeEnabled;
            if (noiseReductionMenuItem != null)
                noiseReductionMenuItem.Checked = captureGraph.NoiseReductionEnabled;
        }

        void OnFocusMenuOpening
        (object sender, EventArgs e)
        {
            // A camera with manual focus alone has no auto-focus item.
            if (autoFocusMenuItem != null)
                autoFocusMenuItem.Checked = captureGraph.AutoFocus;
            // While auto-focus is on the slider is disabled and keeps its last value; the device
            // focus is read back only in manual mode.
            focusSlider.Enabled = !captureGraph.AutoFocus;
            if (!captureGraph.AutoFocus)
                focusSlider.Value = captureGraph.Focus;
        }

        void OnAutoFocusClick
        (object sender, EventArgs e)
        {
            // Toggles the device setting directly; the check mark is refreshed the next time the
            // focus submenu opens.
            captureGraph.AutoFocus = !captureGraph.AutoFocus;
        }

        void OnFocusChanged
        (object sender, ValueEventArgs e)
        {
            captureGraph.Focus = e.Value;
        }

        void OnZoomChanged
        (object sender, ValueEventArgs e)
        {
            captureGraph.Zoom = e.Value;
        }

        void OnZoomFactorChanged
        (object sender, ValueEventArgs e)
        {
            // The continuous zoom range is fractional, so this handler uses ScaledValue, whereas
            // discrete zoom uses the integer Value.
            captureGraph.ZoomFactor = e.ScaledValue;
        }

        void OnBacklightClick
        (object sender, EventArgs e)
        {
            // The new state is the opposite of the check mark, which OnCustomMenuOpening copied
            // from the device when the submenu opened; the same holds for the three toggles below.
            captureGraph.BacklightCompensationEnabled = !backlightMenuItem.Checked;
        }

        void OnWideDynamicRangeClick
        (object sender, EventArgs e)
        {
            captureGraph.WideDynamicRangeEnabled = !wideDynamicRangeMenuItem.Checked;
        }

        void OnNoiseReductionClick
        (object sender, EventArgs e)
        {
            captureGraph.NoiseReductionEnabled = !noiseReductionMenuItem.Checked;
        }

        void OnAntiFlickerClick
        (object sender, EventArgs e)
        {
            captureGraph.AntiFlickerEnabled = !antiFlickerMenuItem.Checked;
        }   

        void OnSharpnessChanged
        (object sender, ValueEventArgs e)
        {
            captureGraph.Sharpness = e.Value;
        }

        void OnSharpnessDefaultClick
        (object sender, EventArgs e)
        {
            sharpnessSlider.Value = captureGraph.DefaultSharpness;
        }

        void OnBrightnessChanged
        (object sender, ValueEventArgs e)
        {
            captureGraph.Brightness = e.Value;
        }

        void OnBrightnessDefaultClick
        (object sender, EventArgs e)
        {
            brightnessSlider.Value = captureGraph.DefaultBrightness;
        }

        void OnContrastChanged
        (object sender, ValueEventArgs e)
        {
            captureGraph.Contrast = e.ScaledValue;
        }

        void OnContrastDefaultClick
        (object sender, EventArgs e)
        {
            contrastSlider.ScaledValue = captureGraph.DefaultContrast;
        }

        /// <summary>
        /// Refreshes the camera menu each time it opens. The exposure item is enabled only when the
        /// device supports exposure, and its label then shows the mode or the value, such as
        /// "Exposure : 1.5 s...".
        /// </summary>
        void OnCaptureContextMenuOpening
        (object sender, System.ComponentModel.CancelEventArgs e)
        {
            bool hasVideoCaptureGraph = (captureGraph != null);

            if (showCaptureImageItem)
                captureImageMenuItem.Enabled = hasVideoCaptureGraph;

            // The assignment inside the condition both sets Enabled and picks which label to
            // build.
            if (exposureMenuItem.Enabled = (hasVideoCaptureGraph && captureGraph.SupportExposure))
                exposureMenuItem.Text = GetLocalizedText("VideoPanel_exposure") + " : " + (captureGraph.ExposureAuto != ExposureAutoModes.Off ? GetLocalizedText("VideoPanel_automatExposure") : ExposureTostring(captureGraph.Exposure)) + "...";
            else
                exposureMenuItem.Text = GetLocalizedText("VideoPanel_exposure");

            gainMenuItem.Enabled = (hasVideoCaptureGraph && captureGraph.SupportGainAuto);
            if (gainBoostMenuItem != null)
            {
                gainBoostMenuItem.Enabled = hasVideoCaptureGraph;
                gainBoostMenuItem.Checked = captureGraph.GainBoostEnabled;
            }
            whiteBalanceMenuItem.Enabled = (hasVideoCaptureGraph && captureGraph.SupportWhiteBalanceAuto);
            if (captureFlipVertMenuItem != null)
            {
                captureFlipVertMenuItem.Checked = captureGraph.FlipVertical;
            }
            if (captureFlipHorizMenuItem != null)
            {
                captureFlipHorizMenuItem.Checked = captureGraph.FlipHorizontal;
            }
        }

        /// <summary>
        /// With a device, the slider is disabled while auto exposure is on; a device without auto
        /// exposure has no auto item, so its slider is always enabled.
        /// </summary>
        void OnExposureMenuOpening
        (object sender, EventArgs e)
        {
            if (captureGraph != null)
            {
                if (autoExposureMenuItem != null)
                {
                    autoExposureMenuItem.Checked = (captureGraph.ExposureAuto != ExposureAutoModes.Off);
                    exposureSlider.Enabled = !autoExposureMenuItem.Checked;
                }
                else
                    exposureSlider.Enabled = true;
            }
            else
            {
                for (int i = 0; i < exposureMenuItem.DropDownItems.Count; ++i)
                    exposureMenuItem.DropDownItems[i].Enabled = false;
            }
        }

        /// <summary>
        /// Reads the check mark set at opening: a checked item turns auto exposure off, an
        /// unchecked one turns it on.
        /// </summary>
        void OnAutoExposureClick
        (object sender, EventArgs e)
        {
            if (captureGraph != null)
            {
                if (autoExposureMenuItem.Checked)
                    captureGraph.ExposureAuto = ExposureAutoModes.Off;
                else
                    captureGraph.ExposureAuto = ExposureAutoModes.On;
            }
        }

        void OnExposureChanged
        (object sender, ValueEventArgs e)
        {
            if (captureGraph != null)
            {
                // Slider seconds back to device milliseconds: 0.5 becomes 500.
                captureGraph.Exposure = (float)e.ScaledValue * 1000;
            }
        }

        void OnGainMenuOpening
        (object sender, EventArgs e)
        {
            if (captureGraph != null)
            {
                // Checks the item whose index equals the mode's numeric value, so a mode of 1
                // checks the second item (Continuous).
                int inGainMode = (int)captureGraph.GainAutoMode;
                for (int i = 0; i < gainMenuItem.DropDownItems.Count; ++i)
                {
                    ((GainModeMenuItem)gainMenuItem.DropDownItems[i]).Checked = (i == inGainMode);
                    gainMenuItem.DropDownItems[i].Enabled = true;
                }
            }
            else
            {
                for (int i = 0; i < whiteBalanceMenuItem.DropDownItems.Count; ++i)
                    gainMenuItem.DropDownItems[i].Enabled = false;
            }
        }

        void OnGainBoostClick
        (object sender, EventArgs e)
        {
            // Acts on the graph stored in the menu item rather than on the panel's field; the two
            // flip handlers below work the same way.
            VideoCaptureGraphMenuItem tmi = sender as VideoCaptureGraphMenuItem;
            if (tmi != null)
            {
                BioDSLib.VideoCaptureGraph videoCaptureGraph = tmi.VideoCaptureGraph;
                if (videoCaptureGraph != null)
                {
                    videoCaptureGraph.GainBoostEnabled = !videoCaptureGraph.GainBoostEnabled;
                }
            }
        }

        void OnWhiteBalanceMenuOpening
        (object sender, EventArgs e)
        {
            if (captureGraph != null)
            {
                int inWBMode = (int)captureGraph.WhiteBalanceMode;
                for (int i = 0; i < whiteBalanceMenuItem.DropDownItems.Count; ++i)
                {
                    ((WhiteBalanceMenuItem)whiteBalanceMenuItem.DropDownItems[i]).Checked = (i == inWBMode);
                    whiteBalanceMenuItem.DropDownItems[i].Enabled = true;
                }
            }
            else
            {
                for (int i = 0; i < whiteBalanceMenuItem.DropDownItems.Count; ++i)
                    whiteBalanceMenuItem.DropDownItems[i].Enabled = false;
            }
        }

        void OnCaptureFlipVerticalClick
        (object sender, EventArgs e)
        {
            VideoCaptureGraphMenuItem tmi = sender as VideoCaptureGraphMenuItem;
            if (tmi != null)
            {
                BioDSLib.VideoCaptureGraph videoCaptureGraph = tmi.VideoCaptureGraph;
                if (videoCaptureGraph != null)
                {
                    videoCaptureGraph.FlipVertical = !videoCaptureGraph.FlipVertical;
                }
            }
        }

        void OnCaptureFlipHorizontalClick
        (object sender, EventArgs e)
        {
            VideoCaptureGraphMenuItem tmi = sender as VideoCaptureGraphMenuItem;
            if (tmi != null)
            {
                BioDSLib.VideoCaptureGraph videoCaptureGraph = tmi.VideoCaptureGraph;
                if (videoCaptureGraph != null)
                {
                    videoCaptureGraph.FlipHorizontal = !videoCaptureGraph.FlipHorizontal;
                }
            }
        }

        void OnCaptureImageClick
        (object sender, EventArgs e)
        {
            // CurrentImage may be null; any exception from building the event or from subscribers
            // is swallowed.
            try
            {
                OnPhotoCaptured(new PhotoEventArgs(CurrentImage));
            }
            catch { }
        }

        void OnCopyImageClick
        (object sender, EventArgs e)
        {
            try
            {
                // Clipboard.SetImage throws on a null image, as when there is no source; the catch
                // absorbs that.
                Clipboard.SetImage(CurrentImage);
            }
            catch { }
        }

        #region Events
        public event EventHandler<PhotoEventArgs> PhotoCapturedEvent;

        protected virtual void OnPhotoCaptured
        (PhotoEventArgs photoEventArgs)
        {
            // Copying the event to a local first means an unsubscribe between the null check and
            // the call cannot leave a null delegate.
            EventHandler<PhotoEventArgs> handler = PhotoCapturedEvent;
            if (handler != null)
            {
                handler(this, photoEventArgs);
            }
        }
        #endregion

        void OnDevicePropertiesClick(object sender, EventArgs e)
        {
            if (captureGraph != null)
                captureGraph.EditProperties();
        }

        void OnPinPropertiesClick(object sender, EventArgs e)
        {
            if (captureGraph != null)
                captureGraph.EditPinCaptureProperties();
        }

        /// <summary>
        /// Rebuilds the player items inside a mixer menu supplied by the caller: everything after
        /// the first three items is removed, the two image items are disposed, and the player items
        /// are appended again. A 9-item menu loses the items at indices 8 down to 3.
        /// </summary>
        public void UpdatePlayerContextMenu
        (ContextMenuStrip playerContextMenu, bool mixerHasAlreadyBeOpened)
        {
            for (int i = playerContextMenu.Items.Count - 1; i > 2; --i)
                playerContextMenu.Items.RemoveAt(i);

            if (captureImageMenuItem != null)
            {
                captureImageMenuItem.Dispose();
                captureImageMenuItem = null;
            }

            if (copyImageMenuItem != null)
            {
                copyImageMenuItem.Dispose();
                copyImageMenuItem = null;
            }

            // mixerHasAlreadyBeOpened keeps the Opening handler from being subscribed a second
            // time to the same menu.
            initPlayerContextMenu(playerContextMenu, true, mixerHasAlreadyBeOpened);
        }

        /// <summary>
        /// With no menu given, creates one this panel owns; otherwise appends a separator and the
        /// player items to the given mixer menu. The flip, volume and projector items are created
        /// only once and re-added on later calls. Any exception disposes the menu, including a
        /// supplied one, and returns null.
        /// </summary>
        ContextMenuStrip initPlayerContextMenu
        (ContextMenuStrip playerContextMenu, bool forMixerMenu, bool mixerHasAlreadyBeOpened = false)
        {
            isMixerMenu = forMixerMenu;
            // The assignment inside the condition records ownership, which the VideoPlayer setter
            // reads before it disposes the menu.
            if (ownsContextMenu = (playerContextMenu == null))
            {
                playerContextMenu = new ContextMenuStrip();
                playerContextMenu.Opening += new System.ComponentModel.CancelEventHandler(OnPlayerContextMenuOpening);
            }
            else
            {
                playerContextMenu.Items.Add(new ToolStripSeparator());

                if (!mixerHasAlreadyBeOpened)
                    playerContextMenu.Opening += new System.ComponentModel.CancelEventHandler(OnPlayerContextMenuOpening);
            }

            try
            {
                captureImageMenuItem = new ToolStripMenuItem(GetLocalizedText("PlayerForm_copyImage"), App.Images.ImageResources.GetBitmap13());
                captureImageMenuItem.Click += new EventHandler(OnCaptureImageClick);
                playerContextMenu.Items.Add(captureImageMenuItem);

                copyImageMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_CameraImage"), App.Images.ImageResources.Copy);
                copyImageMenuItem.Click += new EventHandler(OnCopyImageClick);
                playerContextMenu.Items.Add(copyImageMenuItem);

                if (playerFlipHorizMenuItem == null)
                {
                    playerFlipHorizMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_flipHoriz"), App.Images.ImageResources.GetBitmap24());
                    playerFlipHorizMenuItem.Click += new EventHandler(OnPlayerFlipHorizontalClick);
                }
                playerContextMenu.Items.Add(playerFlipHorizMenuItem);

                if (playerFlipVertMenuItem == null)
                {
                    playerFlipVertMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_flipVerti"), (Image)App.Images.ImageResources.GetBitmap25().Clone());
                    playerFlipVertMenuItem.Click += new EventHandler(OnPlayerFlipVerticalClick);
                }
                playerContextMenu.Items.Add(playerFlipVertMenuItem);

                playerContextMenu.Items.Add(new ToolStripSeparator());

                if (volumeMenuItem == null)
                {
                    volumeMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_Volume"), App.Images.ImageResources.GetBitmap78());
                    // The player's volume is divided by 100 for the slider, whose range is -50..0.
                    // For example -2500 shows -25, while -10000 would give -100 and is shown as 0.
                    int v = player.GetVolume(pointedStream) / 100;
                    volumeSlider = new SliderValueToolStrip(Orientation.Vertical, -50, 0, (v < -50) ? 0 : v, 1, 1, 10);
                    volumeSlider.ValueFormat = "0.#";
                    volumeSlider.ValueChanged += new EventHandler<ValueEventArgs>(OnVolumeChanged);
                    volumeMenuItem.DropDownItems.Add(volumeSlider);
                }
                playerContextMenu.Items.Add(volumeMenuItem);

                // Projector and pressure items appear only in a menu this panel owns, not in a
                // mixer menu.
                if (!forMixerMenu)
                {
                    playerContextMenu.Items.Add(new ToolStripSeparator());
                    if (videoProjectorsMenuItem == null)
                    {
                        videoProjectorsMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_videoProjectors"), App.Images.ImageResources.GetBitmap07());
                        videoProjectorsMenuItem.Click += new EventHandler(OnVideoProjectorsClick);
                    }
                    playerContextMenu.Items.Add(videoProjectorsMenuItem);

                    fillVideoProjectorMenu(playerContextMenu);
                }

                return playerContextMenu;
            }
            catch
            {
                if (playerContextMenu != null)
                    playerContextMenu.Dispose();
            }
            return null;
        }

        void OnVolumeChanged
        (object sender, ValueEventArgs e)
        {
            // Slider value back to player units: -25 becomes -2500. It applies to the stream last
            // pointed at.
            player.SetVolume(pointedStream, volumeSlider.Value * 100);
        }

        void OnPlayerFlipVerticalClick
        (object sender, EventArgs e)
        {
            player.FlipVertically(pointedStream);
            Refresh();
        }

        void OnPlayerFlipHorizontalClick
        (object sender, EventArgs e)
        {
            player.FlipHorizontally(pointedStream);
            Refresh();
        }


        /// <summary>
        /// Refreshes the player menu each time it opens. The projector and pressure items exist
        /// only outside mixer menus; the flip states and the volume are read for the pointed
        /// stream.
        /// </summary>
        void OnPlayerContextMenuOpening
        (object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!isMixerMenu)
            {
                videoProjectorsMenuItem.Enabled = HasVideoProjector;
                videoProjectorsMenuItem.Checked = VideoProjectorsVisible;

                DoOnContextMenuOpening_Pressures();
            }

            playerFlipHorizMenuItem.Enabled = player.SupportFlipHorizontal;
            playerFlipHorizMenuItem.Checked = player.IsFlipHorizontally(pointedStream);

            playerFlipVertMenuItem.Enabled = player.SupportFlipVertical;
            playerFlipVertMenuItem.Checked = player.IsFlipVertically(pointedStream);

            // Volume is enabled only when the pointed stream has audio and the form is not muted;
            // the slider is read back only while the player itself is not muted.
            volumeMenuItem.Enabled = player.IsAudioPresent(pointedStream) && ! VideoForm.Mute;
            if (! player.Mute)
            {
                volumeSlider.Value = player.GetVolume(pointedStream) / 100;
            }
        }

        void OnVideoProjectorsClick
        (object sender, EventArgs e)
        {
            try
            {
                VideoProjectorsVisible = !VideoProjectorsVisible;
            }
            catch { }
        }
        #endregion

        #region Menu contextuel player
        /// <summary>
        /// Appends the projector and pressure items. The pressure-paths submenu and its four
        /// sub-items are built only when pressurePathsMenuItem is null; on later calls the existing
        /// submenu is re-added as it stands.
        /// </summary>
        void fillVideoProjectorMenu
        (ContextMenuStrip contextMenu)
        {
            contextMenu.Items.Add(new ToolStripSeparator());
            if (pressureAreaMenuItem == null)
            {
                pressureAreaMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_pressArea"));
                pressureAreaMenuItem.Click += new EventHandler(OnPressureAreaClick);
            }
            contextMenu.Items.Add(pressureAreaMenuItem);

            if (pressurePathsMenuItem == null)
            {
                pressurePathsMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_pressPaths"));
                pressurePathsMenuItem.Image = App.Images.ImageResources.GetBitmap32();
                contextMenu.Items.Add(pressurePathsMenuItem);

                if (resultForceMenuItem == null)
                {
                    resultForceMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_ResultForce"));
                    resultForceMenuItem.Click += new EventHandler(OnResultForceClick);
                }
                pressurePathsMenuItem.DropDownItems.Add(resultForceMenuItem);

                if (allForcesMenuItem == null)
                {
                    allForcesMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_AllForces"));
                    allForcesMenuItem.Click += new EventHandler(OnAllForcesClick);
                }
                pressurePathsMenuItem.DropDownItems.Add(allForcesMenuItem);

                if (endLinesMenuItem == null)
                {
                    endLinesMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_Pin"));
                    endLinesMenuItem.Click += new EventHandler(OnEndLinesClick);
                }
                pressurePathsMenuItem.DropDownItems.Add(endLinesMenuItem);

                if (currentForceMenuItem == null)
                {
                    currentForceMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_CurrentForce"));
                    currentForceMenuItem.Click += new EventHandler(OnCurrentForceClick);
                }
                pressurePathsMenuItem.DropDownItems.Add(currentForceMenuItem);
            }
            else
                contextMenu.Items.Add(pressurePathsMenuItem);

            if (enforceVerticalMenuItem == null)
            {
                enforceVerticalMenuItem = new ToolStripMenuItem(GetLocalizedText("VideoPanel_EnforceVerticalPress"));
                enforceVerticalMenuItem.Click += new EventHandler(OnEnforceVerticalClick);
            }
            contextMenu.Items.Add(enforceVerticalMenuItem);

            check_and_enable_actions();
        }

        /// <summary>
        /// Pressure items are enabled only when the document has footscan data and a projector for
        /// this video. The four force sub-items are not disabled one by one; their parent being
        /// disabled keeps them out of reach.
        /// </summary>
        bool check_and_enable_actions
        ()
        {
            bool isReady = ((document.footscan != null) && HasVideoProjector);

            pressureAreaMenuItem.Enabled =
            pressurePathsMenuItem.Enabled =
            enforceVerticalMenuItem.Enabled = isReady;

            return isReady;
        }

        /// <summary>
        /// Copies the current visibility flags into the check marks so the menu matches what is
        /// drawn.
        /// </summary>
        protected void DoOnContextMenuOpening_Pressures
        ()
        {
            check_and_enable_actions();

            pressureAreaMenuItem.Checked = PressuresAndFPressurePlatesVisible;

            resultForceMenuItem.Checked = CoPVisible;
            allForcesMenuItem.Checked = AllPressuresVisible;
            endLinesMenuItem.Checked = EndPressuresLinesVisible;
            currentForceMenuItem.Checked = CurrPressuresVisible;

            enforceVerticalMenuItem.Checked = EnforceVerticalPressures;
        }

        void OnEnforceVerticalClick
        (object sender, EventArgs e)
        {
            try
            {
                // The property setters refresh the display; any exception from toggling or
                // redrawing is swallowed, as in the other toggles below.
                EnforceVerticalPressures = !EnforceVerticalPressures;
            }
            catch { }

        }

        void OnCurrentForceClick
        (object sender, EventArgs e)
        {
            try
            {
                CurrPressuresVisible = ! CurrPressuresVisible;
            }
            catch { }
        }

        void OnEndLinesClick
        (object sender, EventArgs e)
        {
            try
            {
                EndPressuresLinesVisible = ! EndPressuresLinesVisible;
            }
            catch { }
        }

        void OnAllForcesClick
        (object sender, EventArgs e)
        {
            try
            {
                AllPressuresVisible = ! AllPressuresVisible;
            }
            catch { }
        }

        void OnResultForceClick
        (object sender, EventArgs e)
        {
            try
            {
                CoPVisible = ! CoPVisible;
            }
            catch { }
        }

        void OnPressureAreaClick
        (object sender, EventArgs e)
        {
            try
            {
                PressuresAndFPressurePlatesVisible = ! PressuresAndFPressurePlatesVisible;
            }
            catch { }
        }
        #endregion

        #region Preview
        /// <summary>
        /// Needs a capture graph: allocates a 24-bit frame buffer at the camera's size and starts
        /// PreviewLoop. stopPreview is cleared before Start so the loop does not exit at once.
        /// </summary>
        public void UpdateCameraPanelBegin
        ()
        {
            Size videoSize = captureGraph.GetVideoSize();
            previewBitmap = new Bitmap(videoSize.Width, videoSize.Height, PixelFormat.Format24bppRgb);
            previewThread = new Thread(new ThreadStart(PreviewLoop));
            stopPreview = false;
            previewThread.Start();
        }

        public void UpdateCameraPanelBegin
        (int refreshLatency)
        {
            RefreshLatency = refreshLatency;
            UpdateCameraPanelBegin();
        }

        /// <summary>
        /// Switches the device callback off and tells the loop to stop. With waitEnd it waits for
        /// the thread and frees the frame buffer; without it the buffer is kept, because the loop
        /// may still be using it. Nothing happens when no preview thread is running.
        /// </summary>
        public void UpdateCameraPanelEnd
        (bool waitEnd)
        {
            if (previewThread != null && previewThread.IsAlive)
            {
                if (captureGraph != null)
                    captureGraph.SetCallback(CallbackModes.None);

                stopPreview = true;
                if (waitEnd)
                {
                    previewThread.Join();
                    previewBitmap.Dispose();
                    previewBitmap = null;
                }
                previewThread = null;
            }
        }

        /// <summary>
        /// Runs on the preview thread: sleeps for the latency, asks the device for a frame, and
        /// yields until the frame arrives or a stop is requested. It then draws the frame stretched
        /// to the panel through its own Graphics, outside the paint cycle.
        /// </summary>
        private void PreviewLoop()
        {
            while (!stopPreview)
            {
                if (previewBitmap != null && captureGraph != null)
                {
                    Thread.Sleep(previewLatency);

                    captureGraph.RequestLastImage(previewBitmap);
                    while (!stopPreview && captureGraph != null && !captureGraph.GetLastImage(previewBitmap))
                        Thread.Sleep(0);

                    if (!stopPreview)
                    {
                        Graphics g = CreateGraphics();
                        g.DrawImage(previewBitmap, 0, 0, Width, Height);
                        g.Dispose();
                    }
                }
            }
        }
        #endregion

        #region Overrided Paint
        /// <summary>
        /// Left empty so WinForms does not fill the panel with its background colour; the video and
        /// overlays are drawn by the player and by the code below.
        /// </summary>
        protected override void OnPaintBackground
        (PaintEventArgs e)
        {
        }

        /// <summary>
        /// With the placeholder shown it is redrawn. A capture graph repaints itself only with the
        /// VMR9 renderer; for a player, UpdateZoom resets the source and target rectangles and
        /// repaints.
        /// </summary>
        protected override void OnPaint
        (PaintEventArgs e)
        {
            base.OnPaint(e);

            if (noImage)
                DrawNoImage();
            else if (captureGraph != null)
            {
                if (Preferences.Capture.CaptureRendererType == RendererTypes.VMR9)
                    captureGraph.RepaintVideo();
            }

            else
                UpdateZoom();
        }

        public void RepaintVideo()
        {
            if (!noImage && player != null)
                player.RepaintVideo();
        }

        /// <summary>
        /// Draws the "no image" picture and warning text centred on the panel, in light coral at
        /// alpha 180 over the form's back colour. It paints outside the paint cycle, so setting
        /// noImage makes OnPaint draw it again.
        /// </summary>
        public void DrawNoImage()
        {
            Graphics g = CreateGraphics();

            g.Clear(FindForm().BackColor);

            Image img = App.Images.ImageResources.GetBitmap22();
            g.DrawImageUnscaled(img, (this.Width - img.Width) / 2, (this.Height - img.Height) / 2);
            img.Dispose();
            Font myFont = new Font(FontFamily.GenericSansSerif, 36, FontStyle.Bold);

            string strVideoProperty = Utilities.GetString(CategoryMess.Warning, "CameraProperties_NoImage");
            SizeF sizeText = g.MeasureString(strVideoProperty, myFont);
            int x = (int)(this.Width - sizeText.Width) / 2;
            int y = (int)(this.Height - sizeText.Height) / 2;
            SolidBrush b = new SolidBrush(Color.FromArgb(180, Color.LightCoral));
            g.DrawString(strVideoProperty, myFont, b, x, y);
            b.Dispose();
            myFont.Dispose();

            g.Dispose();

            noImage = true;
        }

        #region Camera measures draw
        #region Events
        /// <summary>
        /// Handles changes to the shared measure list, told with the codes of kReasons. Only in
        /// playing mode does it redraw, seek the player to the measure time minus this video's
        /// offset, and broadcast a follow-up reason.
        /// </summary>
        void measureListChanged
        (int reason, object data)
        {
            if (hostForm.PlayingMode)
            {
                // For allItemsRemoved, measure is whatever data holds, possibly null, and is
                // passed on unchanged in the broadcast.
                Measure.StaticMeasure measure = data as Measure.StaticMeasure;
                switch (reason)
                {
                    // Emptying the list concerns every panel, so each one redraws at the form's
                    // current time and answers with kReasons.itemChanged.
                    case kReasons.allItemsRemoved:
                        DrawMeasures(hostForm.CurrentTime);
                        player.SetPosition(hostForm.CurrentTime - hostForm.GetVideoOffset(videoNumber));
                        Refresh();
                        hostForm.Measures.BroadcastChange(measure, kReasons.itemChanged);
                        break;
                    case kReasons.newItem:
                    case kReasons.itemRemoved:
                    case kReasons.itemsAdded:
                    case kReasons.ItemPushed:
                        // These reasons concern only the panel that owns the measure. It redraws
                        // at the measure's own time and answers with kReasons.videoImageChanged.
                        // That reason is not handled here, so the exchange cannot loop.
                        if (measure.NuVideo == videoNumber)
                        {
                            DrawMeasures(measure.Time);
                            player.SetPosition(measure.Time - hostForm.GetVideoOffset(videoNumber));
                            Refresh();
                            hostForm.Measures.BroadcastChange(measure, kReasons.videoImageChanged);
                        }
                        break;
                    default:
                        return;
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds the overlay for one video time. In order: measures, pressure plates, projector
        /// axes, calibration crosses, then forces. Each step gets the overlay through
        /// drawingGraphics, so no overlay DC is created when nothing is drawn. At the end the
        /// overlay is handed to the player for blending, or blending is switched off if a previous
        /// pass left it on.
        /// </summary>
        public void DrawMeasures
        (float timeValue)
        {
            // A draw already in progress makes the call return without drawing; the counter stays
            // raised for the rest of the pass.
            if (drawingCount != 0)
            {
                return;
            }
            else
                Interlocked.Increment(ref drawingCount);

            // Repaints the video first so the placeholder is replaced before overlays are blended
            // over it.
            if (noImage) player.RepaintVideo();
            noImage = false;

            //Afficher les mesures de l'installation
            DrawInstallationMeasures(timeValue);

            //Afficher les platines de pression
            if (pressurePlatesVisible)
                DrawPressurePlates();

            //Afficher le projecteur vidéo
            if (videoProjectorsVisible)
                DrawVideoProjector(FindVideoProjector(), Point.Empty);

            //Afficher les points de calibration du projecteur
            if (calibImagePoints.Count > 0)
                this.drawProjCalibImagePoints();

            //Afficher les forces
            if (pressurePlatesVisible)
                DrawForces(timeValue);

            //Libérer le DC utilisé pour dessiner sur la vidéo
            if (overlayDC != IntPtr.Zero)
                player.PrepareToBlend(overlayDC, true, Preferences.Play.OverlayTransparency, overlaySize.Width, overlaySize.Height);
            // Disposing the wrapper and nulling overlayGdi makes the next pass ask the player for
            // a fresh overlay DC.
            if (overlayGraphics != null)
            {
                overlayGraphics.Dispose();
                overlayGraphics = null;
                overlayGdi = null;
                blendActive = true;
            }
            else if (blendActive)
            {
                // No overlay was drawn in this pass, so blending is switched off and nothing stale
                // stays on screen.
                player.PrepareToBlend(IntPtr.Zero, false, 0, 0, 0);
                blendActive = false;
            }


            Interlocked.Decrement(ref drawingCount);
        }

        /// <summary>
        /// Returns the pass's overlay if it already exists. Otherwise it asks the player for an
        /// overlay DC the size of the video, so overlay coordinates are native video pixels, and
        /// wraps it for the measure drawing code. It returns null when the form has no window
        /// handle, and callers then skip drawing.
        /// </summary>
        Graphics drawingGraphics()
        {
            if (overlayGdi != null) return overlayGdi;

            overlaySize = player.GetVideoSize();
            IntPtr hwnd = FindForm().Handle;
            if (hwnd == IntPtr.Zero)
            {
                overlayDC = IntPtr.Zero;
                return null;
            }

            overlayDC = player.GetOverlayDC(hwnd, overlaySize.Width, overlaySize.Height);

            overlayGdi = Graphics.FromHdc(overlayDC);
            overlayGraphics = new GDIplusGraphics(overlayGdi);
            overlayGraphics.AntiAlias = Preferences.Measures.AntiAlias;
            blendActive = true;

            return overlayGdi;
        }

        void DrawInstallationMeasures
        (float time)
        {
            // Draws only when this video has measures at that time, the mixer keeps a single video
            // and measures are not hidden.
            if ((hostForm.Measures.CountMeasures(videoNumber, time) > 0) && (hostForm.MixingMode == MIXER_MODE.KeepVideo)
                && !hostForm.HideMeasures)
            {
                if (drawingGraphics() == null)
                    return;

                // Permanent measures are drawn at every time; others only when their time equals
                // the requested time exactly.
                foreach (Measure.StaticMeasure measure in hostForm.Measures)
                    if (measure.NuVideo == videoNumber)
                        if (measure.Permanent || time == measure.Time)
                            measure.DrawMeasure(overlayGraphics);
            }
        }

        IVideoProjector FindVideoProjector
        ()
        {
            return document.FindProjector(videoNumber);
        }

        /// <summary>
        /// Draws the projector's axes from its origin to 100 units along X (red), Y (lime) and Z
        /// (blue) in 5-pixel lines, after offsetting every projected point by shift.
        /// </summary>
        void DrawVideoProjector
        (IVideoProjector pj, Point shift)
        {
            if (pj == null)
                return;

            if (drawingGraphics() == null) return;

            Point[] pts = new Point[] { 
                pj.Project(new float[] { 0, 0, 0 }), 
                pj.Project(new float[] { 100, 0, 0 }), 
                pj.Project(new float[] { 0, 100, 0 }), 
                pj.Project(new float[] { 0, 0, 100 }) };
            for (int p = 0; p < pts.Length; p++)
                pts[p].Offset(shift);

            using (Pen redPen = new Pen(Color.Red, 5))
                overlayGdi.DrawLine(redPen, pts[0].X, pts[0].Y, pts[1].X, pts[1].Y);

            using (Pen limePen = new Pen(Color.Lime, 5))
                overlayGdi.DrawLine(limePen, pts[0].X, pts[0].Y, pts[2].X, pts[2].Y);

            using (Pen bluePen = new Pen(Color.Blue, 5))
                overlayGdi.DrawLine(bluePen, pts[0].X, pts[0].Y, pts[3].X, pts[3].Y);
        }

        /// <summary>
        /// Converts centred, Y-up points back to frame pixels and draws a small diagonal cross at
        /// each. With a 640x480 frame, (10, 20) maps to (330, 220).
        /// </summary>
        void drawProjCalibImagePoints
        ()
        {
            Graphics graph = drawingGraphics();
            if (graph == null) return;

            Size imgSz = nativeRect.Size;
            using (Pen crossPen = new Pen(Color.Aquamarine, 3))
                foreach (PointD ipt0 in calibImagePoints)
                {
                    Point ipt = new Point((int)ipt0.X + imgSz.Width / 2, imgSz.Height / 2 - (int)ipt0.Y);
                    graph.DrawLine(crossPen, ipt.X - 4, ipt.Y - 4, ipt.X + 4, ipt.Y + 4);
                    graph.DrawLine(crossPen, ipt.X - 4, ipt.Y + 4, ipt.X + 4, ipt.Y - 4);
                }
        }

        /// <summary>
        /// Time-dependent items use the document's current time, not the time argument.
        /// </summary>
        void DrawForces
        (float time)
        {
            if (document.footscan == null)
                return;

            IVideoProjector pj = FindVideoProjector();
            if (pj == null)
                return;

            // Both items need footscan data and a projector; a null overlay skips them.
            if (CurrPressuresVisible) if (drawingGraphics() != null) DrawCurrentPressures(document.GetCurrentTime(), overlayGdi, pj);
            if (globalCopVisible) if (drawingGraphics() != null) DrawGlobalCoP(document.GetCurrentTime(), overlayGdi, pj);
        }

        /// <summary>
        /// Draws each current force as a line from its ground point to a point at height
        /// pressure/10, so a pressure of 500 reaches 50 units up. With the vertical option the tip
        /// takes the base's X. Left and right feet use their own colours.
        /// </summary>
        void DrawCurrentPressures(double time, Graphics graph, IVideoProjector pj)
        {
            List<PressureVect> lst = document.footscan.GetPressuresAt(time);
            foreach (PressureVect vect in lst)
            {
                Point bgln = pj.Project(new float[] { vect.Pos.X, vect.Pos.Y, 0 });
                Point endt = pj.Project(new float[] { vect.Pos.X, vect.Pos.Y, vect.Pressure / 10.0F });
                Pen forcePen = (vect.StepKind == StepKind.Left) ? 
                                 new Pen(Preferences.B3DView.CurrLeftPressuresColor, Preferences.B3DView.ForceVectorWidth) : 
                                 new Pen(Preferences.B3DView.CurrRightPressuresColor, Preferences.B3DView.ForceVectorWidth);
                graph.DrawLine(forcePen, bgln, enforceVerticalPressures ? new Point(bgln.X, endt.Y) : endt);
                forcePen.Dispose();
            }
        }

        /// <summary>
        /// Marks the global centre of pressure with a radius-4 near-black circle around a radius-2
        /// white circle; nothing is drawn when no global pressure exists at that time.
        /// </summary>
        void DrawGlobalCoP
        (double time, Graphics graph, IVideoProjector pj)
        {
            PressureVect globalPressure = document.footscan.GetGlobalPressureAt(time);
            if (globalPressure != null)
            {
                Point center = pj.Project(new float[] { globalPressure.Pos.X, globalPressure.Pos.Y, 0 });
                Pen outerPen = new Pen(Color.FromArgb(0, 0, 1));
                Pen innerPen = new Pen(Color.White);
                int radius = 4;
                graph.DrawEllipse(outerPen, center.X - radius, center.Y - radius, radius * 2, radius * 2);
                radius = 2;
                graph.DrawEllipse(innerPen, center.X - radius, center.Y - radius, radius * 2, radius * 2);
                outerPen.Dispose();
                innerPen.Dispose();
            }
        }

        /// <summary>
        /// Draws geometry that covers the whole recording rather than one time: all force vectors,
        /// end-of-force lines, the global CoP path and the per-step CoP paths. Each is built lazily
        /// and cached.
        /// </summary>
        void DrawPressurePlates()
        {
            if (document.footscan == null)
                return;

            IVideoProjector pj = FindVideoProjector();
            if (pj == null)
                return;

            if (AllPressuresVisible) if (drawingGraphics() != null) DrawAllPressures(overlayGdi, pj);
            if (EndPressuresLinesVisible) if (drawingGraphics() != null) DrawEndPressureLines(overlayGdi, pj);
            if (globalCopVisible) if (drawingGraphics() != null) DrawGlobalCoPLine(overlayGdi, pj);
            if (copVisible) if (drawingGraphics() != null) DrawCoPLines(overlayGdi, pj);
        }

        void DrawAllPressures
        (Graphics graph, IVideoProjector pj)
        {
            // A null cache means a rebuild: the first draw, a projector change or a toggle of the
            // vertical option.
            if (leftPressureLines == null || rightPressureLines == null)
                BuildPressureLines(pj);

            Pen pen = new Pen(Preferences.B3DView.AllLeftPressuresColor);
            // Each list holds pairs (base, tip), so it is walked two points at a time.
            foreach (List<Point> lines in leftPressureLines)
                for (int idx = 0; idx < lines.Count; idx += 2)
                    graph.DrawLine(pen, lines[idx], lines[idx + 1]);
            pen.Dispose();

            pen = new Pen(Preferences.B3DView.AllRightPressuresColor);
            foreach (List<Point> lines in rightPressureLines)
                for (int idx = 0; idx < lines.Count; idx += 2)
                    graph.DrawLine(pen, lines[idx], lines[idx + 1]);
            pen.Dispose();
        }

        /// <summary>
        /// Projects every force of every step into a base and tip pair, one list per step. The side
        /// comes from the step's first vector; steps with no vectors are skipped.
        /// </summary>
        void BuildPressureLines
        (IVideoProjector pj)
        {
            leftPressureLines = new List<List<Point>>();
            rightPressureLines = new List<List<Point>>();
            for (int step = 0; step < document.footscan.StepsCount; step++)
            {
                List<PressureVect> pressures = document.footscan.GetPressuresForStep(step);
                List<Point> points = new List<Point>();
                if (pressures != null)
                {
                    foreach (PressureVect vect in pressures)
                    {
                        Point bottom = pj.Project(new float[] { vect.Pos.X, vect.Pos.Y, 0 });
                        Point top = pj.Project(new float[] { vect.Pos.X, vect.Pos.Y, vect.Pressure / 10.0F });
                        points.Add(bottom);
                        points.Add(enforceVerticalPressures ? new Point(bottom.X, top.Y) : top);
                    }
                }
                if (points.Count > 0)
                    if (pressures[0].StepKind == StepKind.Left)
                        leftPressureLines.Add(points); 
                    else
                        rightPressureLines.Add(points);
            }
        }

        /// <summary>
        /// Uses the cached end paths, building them when either side's list is null.
        /// </summary>
        void DrawEndPressureLines(Graphics graph, IVideoProjector pj)
        {
            if (leftEndPaths == null || rightEndPaths == null)
                this.BuildEndPressurePaths(pj);

            Pen pen = new Pen(Preferences.B3DView.EoLeftPLinesColor);
            foreach (GraphicsPath path in leftEndPaths)
                graph.DrawPath(pen, path);
            pen.Dispose();

            pen = new Pen(Preferences.B3DView.EoRightPLinesColor);
            foreach (GraphicsPath path in rightEndPaths)
                graph.DrawPath(pen, path);
            pen.Dispose();
        }

        /// <summary>
        /// For each step, draws a polyline through the tips of its force vectors; with the vertical
        /// option each tip takes its ground point's X and keeps its own Y. A step with a single
        /// vector gives no segment and is not stored.
        /// </summary>
        void BuildEndPressurePaths
        (IVideoProjector pj)
        {
            leftEndPaths = new List<GraphicsPath>();
            rightEndPaths = new List<GraphicsPath>();
            for (int s = 0; s < document.footscan.StepsCount; s++)
            {
                List<PressureVect> pressures = document.footscan.GetPressuresForStep(s);
                if (pressures != null && pressures.Count > 0)
                {
                    GraphicsPath path = new GraphicsPath();
                    Point previous = pj.Project(new float[] { pressures[0].Pos.X, pressures[0].Pos.Y, pressures[0].Pressure / 10.0F } );
                    if (enforceVerticalPressures)
                    {
                        Point p = pj.Project(new float[] { pressures[0].Pos.X, pressures[0].Pos.Y, 0 });
                        previous.X = p.X;
                    }
                    path.StartFigure();
                    for (int a = 1; a < pressures.Count; a++)
                    {
                        Point current = pj.Project(new float[] { pressures[a].Pos.X, pressures[a].Pos.Y, pressures[a].Pressure / 10.0F } );
                        if (enforceVerticalPressures)
                        {
                            Point ground = pj.Project(new float[] { pressures[a].Pos.X, pressures[a].Pos.Y, 0 });
                            current.X = ground.X;
                        }
                        path.AddLine(previous, current);
                        previous = current;
                    }
                    if (path.PointCount > 0)
                        if (pressures[0].StepKind == StepKind.Left)
                            leftEndPaths.Add(path); 
                        else
                            rightEndPaths.Add(path);
                }
            }
        }

        /// <summary>
        /// Uses the cached per-step CoP paths, building them when either side's list is null.
        /// </summary>
        void DrawCoPLines(Graphics graph, IVideoProjector pj)
        {
            if (leftCopPaths == null || rightCopPaths == null)
                BuildCoPPaths(pj);

            Pen pen = new Pen(Preferences.B3DView.CoLeftPLinesColor);
            foreach (GraphicsPath path in leftCopPaths)
                graph.DrawPath(pen, path);
            pen.Dispose();

            pen = new Pen(Preferences.B3DView.CoRightPLinesColor);
            foreach (GraphicsPath path in rightCopPaths)
                graph.DrawPath(pen, path);
            pen.Dispose();
        }

        /// <summary>
        /// Builds one ground-level path per step; BuildPath returns null for an empty step, so the
        /// side check on the first vector only runs on a non-empty list.
        /// </summary>
        void BuildCoPPaths
        (IVideoProjector pj)
        {
            leftCopPaths = new List<GraphicsPath>();
            rightCopPaths = new List<GraphicsPath>();
            for (int a = 0; a < document.footscan.StepsCount; a++)
            {
                List<PressureVect> lst = document.footscan.GetPressuresForStep(a);
                GraphicsPath path = BuildPath(lst, pj);
                if (path != null && path.PointCount > 0)
                    if (lst[0].StepKind == StepKind.Left)
                        leftCopPaths.Add(path); 
                    else
                        rightCopPaths.Add(path);
            }
        }

        /// <summary>
        /// Built once from the global pressures and cached; while there are none, BuildPath returns
        /// null and the build is tried again on the next draw.
        /// </summary>
        void DrawGlobalCoPLine(Graphics graph, IVideoProjector pj)
        {
            if (globalCopPath == null)
                globalCopPath = BuildPath(document.footscan.GetGlobalPressures(), pj);

            if (globalCopPath != null)
            {
                Pen pen = new Pen(Preferences.B3DView.GlobalCoPLinesColor);
                graph.DrawPath(pen, globalCopPath);
                pen.Dispose();
            }
        }

        /// <summary>
        /// Joins the ground projections (height 0) of the vectors in order, so n points give n-1
        /// segments. A null or empty list gives null; a single point gives a path with no points.
        /// </summary>
        GraphicsPath BuildPath
        (List<PressureVect> lst, IVideoProjector pj)
        {
            if (lst == null || lst.Count == 0)
                return null;

            GraphicsPath gPath = new GraphicsPath();
            Point bgln = pj.Project(new float[] { lst[0].Pos.X, lst[0].Pos.Y, 0 });
            gPath.StartFigure();
            for (int a = 1; a < lst.Count; a++)
            {
                Point endt = pj.Project(new float[] { lst[a].Pos.X, lst[a].Pos.Y, 0 });
                gPath.AddLine(bgln, endt);
                bgln = endt;
            }

            return gPath;
        }

        /// <summary>
        /// With a player, redraws the overlay at the form's time and seeks the player to that time
        /// minus this video's offset, so frame and overlay agree: a time of 12.0 with an offset of
        /// 2.0 seeks to 10.0. base.Refresh then repaints the control.
        /// </summary>
        public override void Refresh
        ()
        {
            if (player != null)
            {
                DrawMeasures(hostForm.CurrentTime);
                player.SetPosition(hostForm.CurrentTime - hostForm.GetVideoOffset(videoNumber));
            }
            
            base.Refresh();
        }
        #endregion
        #endregion

        #region KeyEvent
        protected override void OnKeyDown
        (KeyEventArgs e)
        {
            // Escape cancels an unfinished measure only in playing mode with a single video kept.
            if (hostForm.PlayingMode && hostForm.MixingMode == MIXER_MODE.KeepVideo && e.KeyData == Keys.Escape)
                CancelCurrentMeasure(e);

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Lets the measure react to the escape, disposes it, and marks the key handled only if a
        /// measure was in progress.
        /// </summary>
        void CancelCurrentMeasure
        (KeyEventArgs e)
        {
            if (currentMeasure != null)
            {
                currentMeasure.OnEscape();
                currentMeasure.Dispose();
                currentMeasure = null;
                e.Handled = true;
            }
        }
        #endregion

        #region MouseEvents
        protected override void OnMouseDown
        (MouseEventArgs e)
        {
            // Takes the focus so that Escape later reaches OnKeyDown.
            Focus();
            lastMousePoint = new Point(e.X, e.Y);

            // In a mixed view a press starts dragging a stream. Otherwise the measure mode selects
            // zoom in, zoom out, a new measure at the press point, or panning as the default.
            if (hostForm.PlayingMode)
                if (hostForm.MixingMode != MIXER_MODE.KeepVideo)
                {
                    isDraggingStream = true;
                    dragStartPoint = lastMousePoint;
                }
                else
                {
                    // Reset on each press, so only a press in a zoom mode makes the matching
                    // release zoom.
                    zoomDirection = 0;

                    if (noImage)
                        Utilities.PlaySound(kSound.Warning);
                    else if (currentMeasure == null)
                    {
                        Size videoSize = player.GetVideoSize();
                        switch (hostForm.MeasureMode) {
                            case Measure.StaticMeasure.MeasureModes.ZoomIn:
                                zoomDirection = 1;
                                break;
                            case Measure.StaticMeasure.MeasureModes.ZoomOut:
                                zoomDirection = -1;
                                break;
                            case Measure.StaticMeasure.MeasureModes.HorizRef:
                                currentMeasure = new Measure.StaticMeasureDistance(this, videoSize, lastMousePoint);
                                ((Measure.StaticMeasureDistance)currentMeasure).CalirationMode = true;
                                break;
                            case Measure.StaticMeasure.MeasureModes.Distance:
                                currentMeasure = new Measure.StaticMeasureDistance(this, videoSize, lastMousePoint);
                                ((Measure.StaticMeasureDistance)currentMeasure).Scale = distanceScale * zoomFactor;
                                break;
                            case Measure.StaticMeasure.MeasureModes.Angle3P:
                                currentMeasure = new Measure.StaticMeasureAngle3P(this, videoSize, lastMousePoint);
                                break;
                            case Measure.StaticMeasure.MeasureModes.Angle2V:
                                currentMeasure = new Measure.StaticMeasureAngle2V(this, videoSize, lastMousePoint);
                                break;
                            case Measure.StaticMeasure.MeasureModes.AngleH:
                                currentMeasure = new Measure.StaticMeasureAngleH(this, videoSize, lastMousePoint);
                                break;
                            case Measure.StaticMeasure.MeasureModes.AngleV:
                                currentMeasure = new Measure.StaticMeasureAngleV(this, videoSize, lastMousePoint);
                                break;
                            case Measure.StaticMeasure.MeasureModes.VertiRef:
                                currentMeasure = new Measure.StaticMeasureVertiRef(this, videoSize, lastMousePoint);
                                break;
                            default:
                                isPanning = true;
                                break;
                        }
                    }

                    // A measure already in progress also receives the press, for measures built
                    // from several clicks.
                    if (currentMeasure != null)
                        currentMeasure.OnMouseDown(new Point(e.X, e.Y));
                }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove
        (MouseEventArgs e)
        {
            if (hostForm.PlayingMode)
            {
                Point a = new Point(e.X, e.Y);

                // In a mixed view the stream under the mouse is found by sub-mode: any stream in
                // Divide, a non-main stream in PIP (stream 0 cannot be dragged), and none (-1) in
                // other modes.
                if (hostForm.MixingMode != MIXER_MODE.KeepVideo)
                {
                    NormRect rt = new NormRect();

                    if (hostForm.CurrMainMode == MIXER_MODE.Divide)
                        PointStreamDivide(a);
                    else if (hostForm.CurrMainMode == MIXER_MODE.PIP)
                    {
                        PointStreamPIP(a);
                        if (hostForm.CurrPointedStream == 0)
                            isDraggingStream = false;
                    }
                    else
                        hostForm.CurrPointedStream = -1;

                    if (isDraggingStream && hostForm.CurrPointedStream >= 0 && !lastMousePoint.Equals(a))
                    {
                        player.GetOuputRect(hostForm.CurrPointedStream, rt);

                        // The mouse movement is made relative to the panel size: 64 pixels in a
                        // 640-pixel-wide panel moves the stream by 0.1.
                        float scalarX = (float)(a.X - lastMousePoint.X) / Width;
                        float scalarY = (float)(a.Y - lastMousePoint.Y) / Height;

                        rt.left += scalarX;
                        rt.right += scalarX;
                        rt.top += scalarY;
                        rt.bottom += scalarY;

                        player.MoveOuputRect(hostForm.CurrPointedStream, scalarX, scalarY);

                        // The rectangle is read back from the player after the move and stored in
                        // the form's StreamRect for that stream.
                        player.GetOuputRect(hostForm.CurrPointedStream, rt);
                        hostForm.StreamRect[hostForm.CurrPointedStream] = rt;
                        lastMousePoint = a;

                        // When paused, the player runs for about 20 ms and pauses again, so the
                        // moved layout is rendered.
                        if (!hostForm.Playing)
                        {
                            player.DoAction(dsConst.MC_Run, 0);
                            Thread.Sleep(20);
                            player.DoAction(dsConst.MC_Pause, 0);
                        }
                    }
                }
                else if (!lastMousePoint.Equals(a))
                {
                    if (currentMeasure != null)
                        currentMeasure.OnMouseMove(a);
                    else if (isPanning)
                        PanZoom(a);

                    lastMousePoint = a;
                }
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseUp
        (MouseEventArgs e)
        {
            if (hostForm.PlayingMode)
            {
                if (hostForm.MixingMode != MIXER_MODE.KeepVideo)
                {
                    isDraggingStream = false;
                    Cursor = Cursors.Default;
                }

                else if (currentMeasure != null)
                {
                    //Fin de la mesure, l'enregistrer
                    currentMeasure.OnMouseUp(new Point(e.X, e.Y));
                    // The measure decides when it is complete, so a multi-click measure can stay
                    // open over several releases.
                    if (currentMeasure.MeasureEnded)
                    {
                        Measure.StaticMeasureDistance lngth = currentMeasure as Measure.StaticMeasureDistance;
                        if (lngth != null && lngth.CalirationMode)
                        {
                            Measure.DistRefForm form = new Measure.DistRefForm();
                            if (form.ShowDialog() == DialogResult.OK)
                            {
                                // Calibration: reference distance divided by the measured length
                                // at full zoom. A reference of 100 over a measure of 200 taken at
                                // zoom 0.5 gives 100 / (0.5 x 200) = 1 unit per pixel. The chosen
                                // unit becomes the default distance unit.
                                distanceScale = (float)(form.DistanceRef / (zoomFactor * lngth.Measure));
                                Preferences.Measures.Distance_DefUnit = form.UnitRef;
                            }
                            form.Dispose();
                        }
                        else
                        {
                            // Named from its type and the list size, stamped with the form's time
                            // and this video, and added with the zoom and native rectangles.
                            currentMeasure.Name = currentMeasure.TypeMeasure + hostForm.Measures.Count;
                            currentMeasure.Time = hostForm.CurrentTime;
                            currentMeasure.NuVideo = videoNumber;
                            // The measure is added when the about form is visible or fewer than
                            // three measures exist; otherwise a message is shown and the view is
                            // refreshed without adding it.
                            if (Registering.AboutForm.IsVisible())
                                hostForm.Measures.Add(currentMeasure, zoomRect, nativeRect);
                            else if (hostForm.Measures.Count < 3)
                                hostForm.Measures.Add(currentMeasure, zoomRect, nativeRect);
                            else
                            {
                                Utilities.ShowMessage(string.Empty, "Since Version #2388#You no more need to buy a licence", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                Refresh();
                            }
                        }

                        currentMeasure = null;
                    }
                }
                else
                {
                    // Zooms around the release point when the press was in a zoom mode.
                    if (zoomDirection != 0)
                        ApplyZoom(new Point(e.X, e.Y));

                    isPanning = false;
                }
            }

            base.OnMouseUp(e);
        }

        /// <summary>
        /// Pans only when zoomed in. The view moves against the drag, so the picture follows the
        /// pointer, and it stays inside the frame. With a 640x480 frame and view (160,120,320,240),
        /// dragging 20 pixels right moves the left edge to 140; dragging far enough stops it at 0.
        /// </summary>
        void PanZoom
        (Point a)
        {
            if (zoomFactor < 1)
            {
                Size videoSize = player.GetVideoSize();

                int w = zoomRect.Width;
                int h = zoomRect.Height;

                int sx = zoomRect.Left - (a.X - lastMousePoint.X);
                int sy = zoomRect.Top - (a.Y - lastMousePoint.Y);

                int x;
                if (sx + w > videoSize.Width)
                    x = videoSize.Width - w;
                else if ((x = sx) < 0)
                    x = 0;

                int y;
                if (sy + h > videoSize.Height)
                    y = videoSize.Height - h;
                else if ((y = sy) < 0)
                    y = 0;

                zoomRect = new Rectangle(x, y, w, h);

                UpdateZoom();
            }
        }

        /// <summary>
        /// Zooms in by halving or out by doubling the share of the frame shown, centred on the
        /// clicked point. Zoom out stops at 1, and zoom in stops once the view reaches 2 pixels or
        /// fewer in width or height.
        /// </summary>
        void ApplyZoom
        (Point a)
        {
            if (zoomLimitReached && zoomDirection > 0)
                return;

            if (player == null)
                return;

            Size videoSize = player.GetVideoSize();
            float ratioX = (float)videoSize.Width / Width;
            float ratioY = (float)videoSize.Height / Height;

            // Panel point to frame point: a panel pixel covers ratio x zoomFactor frame pixels,
            // offset by the view's corner.
            int centerX = (int)(a.X * (ratioX * zoomFactor) + zoomRect.Left);
            int centerY = (int)(a.Y * (ratioY * zoomFactor) + zoomRect.Top);

            // Example with a 640x480 frame in a 640x480 panel at zoom 1, clicking (100,100): the
            // centre is (100,100), the new factor is 0.5 and the view is 320x240. Both left and
            // top come out negative, so the view is clamped to (0,0).
            zoomFactor = (zoomDirection > 0) ? zoomFactor / 2 : (zoomFactor >= 1) ? 1 : zoomFactor * 2;

            int newWidth = (int)(videoSize.Width * zoomFactor);
            int newHeight = (int)(videoSize.Height * zoomFactor);

            int x;
            if (centerX + newWidth / 2 > videoSize.Width)
                x = videoSize.Width - newWidth;
            else if ((x = centerX - newWidth / 2) < 0)
                x = 0;

            int y;
            if (centerY + newHeight / 2 > videoSize.Height)
                y = videoSize.Height - newHeight;
            else if ((y = centerY - newHeight / 2) < 0)
                y = 0;

            zoomRect = new Rectangle(x, y, newWidth, newHeight);

            UpdateZoom();

            // A view of 2 pixels or fewer in either dimension blocks further zoom-in; the default
            // cursor then replaces the zoom cursor, as it does back at full zoom.
            zoomLimitReached = (newWidth > 2) && (newHeight > 2) ? false : true;
            if (zoomLimitReached || zoomFactor >= 1)
                Cursor = Cursors.Default;
        }

        /// <summary>
        /// At full zoom both rectangles are reset to the whole frame. The view is then mapped onto
        /// the whole client area and repainted.
        /// </summary>
        public void UpdateZoom
        ()
        {
            if (player != null)
            {
                if (zoomFactor == 1)
                    nativeRect = zoomRect = new Rectangle(new Point(0, 0), player.GetVideoSize());

                Rectangle roDST = ClientRectangle;

                player.SetVideoPosition(ref zoomRect, ref roDST);
                player.RepaintVideo();
            }
        }

        int PointStreamDivide
        (Point a)
        {
            // In Divide mode every stream can be dragged, so the hand cursor is always shown.
            hostForm.CurrPointedStream = GetPointedStream(a);

            Cursor = Cursors.Hand;

            return hostForm.CurrPointedStream;
        }

        int PointStreamPIP
        (Point a)
        {
            // In PIP mode only streams other than the main stream 0 get the hand cursor.
            if ((hostForm.CurrPointedStream = GetPointedStream(a)) != 0)
                Cursor = Cursors.Hand;
            else
                Cursor = Cursors.Default;

            return hostForm.CurrPointedStream;
        }

        /// <summary>
        /// Asks the player which stream covers the point, in coordinates relative to the panel:
        /// (320,120) in a 640x480 panel becomes (0.5, 0.25). The result is stored in pointedStream
        /// for the menu actions.
        /// </summary>
        int GetPointedStream
        (Point a)
        {
            float x = (float)a.X / Width;
            float y = (float)a.Y / Height;

            pointedStream = player.GetStreamPointedBy(x, y);

            return pointedStream;
        }

        protected override void OnMouseEnter
        (EventArgs e)
        {
            // Picks the cursor from the mixer sub-mode, or in single-video mode from the measure
            // or zoom mode; the zoom cursors are shown only while zooming is still possible.
            if (hostForm.PlayingMode)
            {
                if (hostForm.MixingMode != MIXER_MODE.KeepVideo)
                {
                    hostForm.GetMixingSubMode();
                    if (hostForm.CurrMainMode == MIXER_MODE.Divide)
                        Cursor = Cursors.Hand;
                    else if (hostForm.CurrMainMode == MIXER_MODE.PIP)
                        Cursor = Cursors.Default;
                    else if (hostForm.CurrMainMode == MIXER_MODE.Mix)
                        Cursor = Cursors.HSplit;
                    else
                        Cursor = Cursors.Default;
                }
                else if (hostForm.MeasureMode == Measure.StaticMeasure.MeasureModes.ZoomIn)
                {
                    if (!zoomLimitReached)
                        Cursor = EmbedUtils.GetCursor(CursorsEmbedded.zoomIn);
                    else
                        Cursor = Cursors.Default;
                }
                else if (hostForm.MeasureMode == Measure.StaticMeasure.MeasureModes.ZoomOut)
                {
                    if (zoomFactor < 1)
                        Cursor = EmbedUtils.GetCursor(CursorsEmbedded.zoomOut);
                    else
                        Cursor = Cursors.Default;
                }
                else if (hostForm.MeasureMode != Measure.StaticMeasure.MeasureModes.None)
                    Cursor = Cursors.Cross;
                else if (hostForm.EnterCalibPtsMode)
                    Cursor = Cursors.Cross;
                else if (zoomFactor < 1)
                    Cursor = Cursors.Hand;
                else
                    Cursor = Cursors.Default;
            }

            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave
        (EventArgs e)
        {
            // Restores the default cursor only in a mixed view, where cursors follow the pointed
            // stream.
            if (hostForm.MixingMode != MIXER_MODE.KeepVideo)
                Cursor = Cursors.Default;

            base.OnMouseLeave(e);
        }

        protected override void OnMouseClick
        (MouseEventArgs e)
        {
            // In calibration-point mode with no measure mode, a click adds a point in centred,
            // Y-up frame coordinates, the inverse of drawProjCalibImagePoints: (330,220) in a
            // 640x480 frame becomes (10,20). The calibration form is then shown, and its
            // ProjectorCalibrated event is subscribed only once.
            if (hostForm.MeasureMode == Measure.StaticMeasure.MeasureModes.None && hostForm.EnterCalibPtsMode)
            {
                Size videoSize = nativeRect.Size;
                Point pt = PointToNativeVideoPoint(e.X, e.Y);
                calibImagePoints.Add(new PointD(pt.X - videoSize.Width / 2, videoSize.Height / 2 - pt.Y));
                Refresh();

                ProjectorCalibForm.ShowProjectorCalibForm(videoNumber, this);

                if (projectorCalibratedHandler == null)
                {
                    projectorCalibratedHandler = new ProjectorCalibForm.ProjectorCalibEventHandler(OnProjectorCalibrated);
                    hostForm.ProjectorCalibrationForm.ProjectorCalibrated += projectorCalibratedHandler;
                }
            }
            else
                base.OnMouseClick(e);
        }

        /// <summary>
        /// Panel pixel to frame pixel through the current view, in integer arithmetic with the
        /// product taken before the division. Panel 640x480, view (160,120,320,240), click
        /// (320,240) gives (160+160, 120+120) = (320,240).
        /// </summary>
        protected Point PointToNativeVideoPoint
        (int X, int Y)
        {
            return new Point(zoomRect.Left + X * zoomRect.Width / this.Size.Width, zoomRect.Top + Y * zoomRect.Height / this.Size.Height);
        }

        public List<PointD> CalibImagePoints
        {
            get { return calibImagePoints; }
        }

        /// <summary>
        /// Clears the points and refreshes the view so their crosses disappear.
        /// </summary>
        public void ClearCalibImagePoints
        ()
        {
            if (calibImagePoints != null)
            {
                calibImagePoints.Clear();
                Refresh();
            }
        }

        public ProjectorCalibForm ProjectorCalibrationForm
        {
            get { return hostForm.ProjectorCalibrationForm; }
            // Subscribes to ProjectorCalibrated the first time a non-null form is assigned; later
            // assignments do not subscribe again.
            set 
            { 
                hostForm.ProjectorCalibrationForm = value;
                if (projectorCalibratedHandler == null && value != null)
                {
                    projectorCalibratedHandler = new ProjectorCalibForm.ProjectorCalibEventHandler(OnProjectorCalibrated);
                    hostForm.ProjectorCalibrationForm.ProjectorCalibrated += projectorCalibratedHandler;
                }
            }
        }

        /// <summary>
        /// Handles only results for this video: drops geometry projected with the old projector,
        /// stores the new one in the document and redraws.
        /// </summary>
        void OnProjectorCalibrated(object sender, ProjectorCalibEventArgs args)
        {
            if (args.NuVideo == videoNumber)
            {
                resetCamaraProperties();
                document.SetVideoProjector(videoNumber, args.Projector);
                Refresh();
            }
        }

        /// <summary>
        /// Disposes and nulls every cached force path, and nulls the pressure lines, so the next
        /// draw projects everything again with the current projector.
        /// </summary>
        void resetCamaraProperties
        ()
        {
            leftPressureLines = rightPressureLines = null;
            releaseGPaths(ref leftEndPaths);
            leftEndPaths = null;
            releaseGPaths(ref rightEndPaths);
            rightEndPaths = null;
            releaseGPaths(ref leftCopPaths);
            leftCopPaths = null;
            releaseGPaths(ref rightCopPaths);
            rightCopPaths = null;
            if (globalCopPath != null)
                globalCopPath.Dispose();
            globalCopPath = null;
        }

        /// <summary>
        /// Disposes the paths but leaves the list itself to the caller, which nulls it.
        /// </summary>
        void releaseGPaths(ref List<System.Drawing.Drawing2D.GraphicsPath> l)
        {
            if (l == null)
                return;

            foreach (System.Drawing.Drawing2D.GraphicsPath p in l)
                p.Dispose();
        }

        /// <summary>
        /// Passed by reference so the caller's field becomes null, which tells the draw code to
        /// rebuild.
        /// </summary>
        void clearPressurePths(ref List<List<Point>> l)
        {
            if (l == null) return;
            l.Clear();
            l = null;
        }

        /// <summary>
        /// Disposes every path, then empties and nulls the caller's field so it is rebuilt on the
        /// next draw.
        /// </summary>
        void clearGPaths(ref List<GraphicsPath> l)
        {
            if (l == null) return;
            foreach (GraphicsPath p in l)
                p.Dispose();
            l.Clear();
            l = null;
        }
        #endregion

        /// <summary>
        /// With several videos, a double-click on a playing panel goes to the host form with this
        /// video's number; otherwise normal handling applies.
        /// </summary>
        protected override void OnDoubleClick
        (EventArgs e)
        {
            if (player != null && hostForm.NbVideo > 1)
                hostForm.OnVideoPlayerDoubleClic(videoNumber);
            else
                base.OnDoubleClick(e);
        }

        #region IVideoPanel Membres

        /// <summary>
        /// The IVideoPanel members below only forward to the matching Control members, so code
        /// holding the interface reaches the panel's real geometry.
        /// </summary>
        System.Drawing.Size IVideoPanel.Size
        {
            get
            {
                return Size;
            }
            set
            {
                Size = value;
            }
        }

        Point IVideoPanel.Location
        {
            get
            {
                return Location;
            }
            set
            {
                Location = value;
            }
        }

        int IVideoPanel.Left
        {
            get
            {
                return Left;
            }
            set
            {
                Left = value;
            }
        }

        int IVideoPanel.Top
        {
            get
            {
                return Top;
            }
            set
            {
                Top = value;
            }
        }

        /// <summary>
        /// Read-only, as Control.Right and Control.Bottom are.
        /// </summary>
        int IVideoPanel.Right
        {
            get { return Right; }
        }

        int IVideoPanel.Bottom
        {
            get { return Bottom; }
        }

        int IVideoPanel.Width
        {
            get
            {
                return Width;
            }
            set
            {
                Width = value;
            }
        }

        int IVideoPanel.Height
        {
            get
            {
                return Height;
            }
            set
            {
                Height = value;
            }
        }

        Form IVideoPanel.FindForm()
        {
            return this.FindForm();
        }
        #endregion
    }
}
