using System.Drawing;
using System.Windows.Forms;
using SAGAControlsLib1;

namespace Ralralin
{
    public partial class CameraMixForm
    {
        private System.ComponentModel.IContainer components = null;

        private ToolStripContainer toolStripContainer;
        private ToolStrip mainToolStrip;
        private ToolStripButton openButton;
        private ToolStripButton saveButton;
        private ToolStripButton saveAsButton;
        private ToolStripButton playModeButton;
        private ToolStripButton addTimeEventButton;
        private ToolStripButton importTimeEventsButton;
        private ToolStripDropDownButton measureDropDown;
        private ToolStripMenuItem measureNoneMenuItem;
        private ToolStripMenuItem zoomInMenuItem;
        private ToolStripMenuItem zoomOutMenuItem;
        private ToolStripMenuItem horizRefMenuItem;
        private ToolStripMenuItem distanceMenuItem;
        private ToolStripMenuItem angle3PMenuItem;
        private ToolStripMenuItem angle2VMenuItem;
        private ToolStripMenuItem angleHMenuItem;
        private ToolStripMenuItem angleVMenuItem;
        private ToolStripMenuItem vertiRefMenuItem;
        private ToolStripButton showMeasuresButton;
        private ToolStripButton undoButton;
        private ToolStripButton redoButton;
        private ToolStripButton pageSetupButton;
        private ToolStripButton printPreviewButton;
        private ToolStripButton printButton;
        private ToolStripButton serverButton;
        private ToolStrip secondaryToolStrip;
        private ToolStripButton verticalAxisFirstButton;
        private ToolStripDropDownButton sizeDropDown;
        private Panel headerPanel;
        private ToolStrip headerToolStrip;
        private Label dateLabel;
        private Label timeLabel;
        private Label durationLabel;
        private Label frameRateLabel;
        private Label videoCountLabel;
        private TextBox nameTextBox;
        private TextBox testNumberTextBox;
        private TextBox commentTextBox;
        private SplitContainer splitContainer;
        private PictureBox photoBox;
        private ContextMenuStrip photoContextMenu;
        private ToolStripMenuItem openPhotoMenuItem;
        private ToolStripMenuItem fromCamera1MenuItem;
        private ToolStripMenuItem fromCamera2MenuItem;
        private ToolStripMenuItem fromCamera3MenuItem;
        private ToolStripMenuItem fromCamera4MenuItem;
        private ToolStripMenuItem clearPhotoMenuItem;
        private OpenFileDialog openPhotoDialog;
        private Label folderDropTarget;
        private Panel capturePanel;
        private ThemedButton btnPlay;
        private ThemedButton btnPause;
        private ThemedButton btnRec;
        private ThemedButton btnStop;
        private ThemedButton btnCam;
        private ThemedButton btnAudio;
        private ThemedButton btnCleanUpVideos;
        private NumericUpDown cameraCountUpDown;
        private NumericUpDown durationUpDown;
        private Label txtInformation;
        private PictureBox previewPictureBox;
        private Panel referencePanel;
        private Panel hiddenPanel;
        private ToolStrip toolStrip1;
        private ToolStripDropDownButton mixingDropDown;
        private ToolStripMenuItem PIPToolStripMenuItem;
        private Panel mixModesStrip;
        private ThemedButton bsMixModes;
        private ImageList mimageList16;
        private Panel footerPanel;
        private Panel playbackPanel;
        private TimeTrackBar videoTrackBar;
        private Label txtTimeDisplay;
        private ToolStrip playbackToolStrip;
        private ToolStripButton playButton;
        private ToolStripButton backwardButton;
        private ToolStripButton forwardButton;
        private ToolStripButton slowerButton;
        private ToolStripButton normalSpeedButton;
        private ToolStripButton fasterButton;
        private ToolStripButton muteButton;
        private StatusStrip fileStatusStrip;
        private ToolStripStatusLabel fileNameLabel;
        private ToolStripStatusLabel statusLabel;
        private ToolTip toolTip;
        private Timer sequenceTimer;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                OtherDispose();
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        private static ToolStripButton NewButton(string textKey, System.EventHandler onClick)
        {
            ToolStripButton button = new ToolStripButton(Utilities.GetString(textKey));
            button.Click += onClick;
            return button;
        }

        private static ToolStripMenuItem NewMenuItem(string textKey, System.EventHandler onClick)
        {
            return new ToolStripMenuItem(Utilities.GetString(textKey), null, onClick);
        }

        private static ThemedButton NewThemedButton(string textKey, int x, int y, System.EventHandler onClick)
        {
            ThemedButton button = new ThemedButton();
            button.Text = Utilities.GetString(textKey);
            button.SetBounds(x, y, 84, 28);
            button.Click += onClick;
            return button;
        }

        private static Label NewLabel(string textKey, int x, int y, int width)
        {
            Label label = new Label();
            label.Text = Utilities.GetString(textKey);
            label.SetBounds(x, y, width, 20);
            return label;
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            toolTip = new ToolTip(components);
            sequenceTimer = new Timer(components);
            sequenceTimer.Interval = 20;
            sequenceTimer.Tick += OnSequenceTimerTick;
            mimageList16 = new ImageList(components);
            openPhotoDialog = new OpenFileDialog();
            openPhotoDialog.Filter = "Images|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tif;*.tiff";

            measureNoneMenuItem = NewMenuItem("Measure_None", OnMeasureNoneClick);
            zoomInMenuItem = NewMenuItem("Measure_ZoomIn", OnZoomInClick);
            zoomOutMenuItem = NewMenuItem("Measure_ZoomOut", OnZoomOutClick);
            horizRefMenuItem = NewMenuItem("Measure_HorizRef", OnHorizRefClick);
            distanceMenuItem = NewMenuItem("Measure_Distance", OnDistanceClick);
            angle3PMenuItem = NewMenuItem("Measure_Angle3P", OnAngle3PClick);
            angle2VMenuItem = NewMenuItem("Measure_Angle2V", OnAngle2VClick);
            angleHMenuItem = NewMenuItem("Measure_AngleH", OnAngleHClick);
            angleVMenuItem = NewMenuItem("Measure_AngleV", OnAngleVClick);
            // The vertical reference item sets its measure mode directly, without a named handler.
            vertiRefMenuItem = NewMenuItem("Measure_VertiRef", delegate { MeasureMode = Measure.StaticMeasure.MeasureModes.VertiRef; });
            measureDropDown = new ToolStripDropDownButton(Utilities.GetString("Measures"));
            measureDropDown.DropDownItems.AddRange(new ToolStripItem[] { measureNoneMenuItem, zoomInMenuItem, zoomOutMenuItem, horizRefMenuItem,
                distanceMenuItem, angle3PMenuItem, angle2VMenuItem, angleHMenuItem, angleVMenuItem, vertiRefMenuItem });
            measureDropDown.DropDownOpening += OnDropDownOpening;

            openButton = NewButton("Open", OnOpenClick);
            saveButton = NewButton("Save", OnSaveClick);
            saveAsButton = NewButton("SaveAs", OnSaveAsClick);
            playModeButton = NewButton("PlayMode", OnPlayModeClick);
            addTimeEventButton = NewButton("AddTimeEvent", OnAddTimeEventClick);
            importTimeEventsButton = NewButton("ImportTimeEvents", OnImportTimeEventsClick);
            showMeasuresButton = NewButton("ShowMeasures", OnShowMeasuresClick);
            undoButton = NewButton("Undo", OnUndoClick);
            redoButton = NewButton("Redo", OnRedoClick);
            pageSetupButton = NewButton("PageSetup", OnPageSetupClick);
            printPreviewButton = NewButton("PrintPreview", OnPrintPreviewClick);
            printButton = NewButton("Print", OnPrintClick);
            serverButton = NewButton("RemoteControl", OnServerClick);
            mainToolStrip = new ToolStrip();
            mainToolStrip.Items.AddRange(new ToolStripItem[] { playModeButton, measureDropDown });

            verticalAxisFirstButton = NewButton("VerticalAxisFirst", OnVerticalAxisFirstClick);
            verticalAxisFirstButton.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            sizeDropDown = new ToolStripDropDownButton(Utilities.GetString("SizeMode"));
            secondaryToolStrip = new ToolStrip();
            secondaryToolStrip.Items.AddRange(new ToolStripItem[] { verticalAxisFirstButton, sizeDropDown, addTimeEventButton, showMeasuresButton, importTimeEventsButton });

            dateLabel = NewLabel("", 60, 60, 90);
            timeLabel = NewLabel("", 200, 60, 80);
            durationLabel = NewLabel("", 360, 60, 80);
            frameRateLabel = NewLabel("", 520, 60, 60);
            videoCountLabel = NewLabel("", 650, 60, 40);
            headerToolStrip = new ToolStrip();
            headerToolStrip.Dock = DockStyle.Top;
            headerToolStrip.Items.AddRange(new ToolStripItem[] { openButton, saveButton, saveAsButton, new ToolStripSeparator(), undoButton, redoButton,
                new ToolStripSeparator(), pageSetupButton, printPreviewButton, printButton, new ToolStripSeparator(), serverButton });
            nameTextBox = new TextBox();
            nameTextBox.SetBounds(60, 32, 180, 22);
            testNumberTextBox = new TextBox();
            testNumberTextBox.SetBounds(310, 32, 60, 22);
            commentTextBox = new TextBox();
            commentTextBox.SetBounds(450, 32, 400, 22);
            commentTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            nameTextBox.TextChanged += OnFieldChanged;
            testNumberTextBox.TextChanged += OnFieldChanged;
            commentTextBox.TextChanged += OnFieldChanged;
            headerPanel = new Panel();
            headerPanel.Dock = DockStyle.Bottom;
            headerPanel.Height = 84;
            headerPanel.Controls.AddRange(new Control[] { nameTextBox, testNumberTextBox, commentTextBox, NewLabel("TestName", 4, 34, 56),
                NewLabel("TestNumber", 248, 34, 60), NewLabel("Comment", 378, 34, 70), NewLabel("Date", 4, 60, 56), dateLabel, NewLabel("Time", 154, 60, 46),
                timeLabel, NewLabel("Duration", 284, 60, 76), durationLabel, NewLabel("FrameRate", 444, 60, 76), frameRateLabel,
                NewLabel("VideoCount", 584, 60, 66), videoCountLabel, headerToolStrip });

            openPhotoMenuItem = NewMenuItem("OpenPhoto", OnOpenPhotoClick);
            fromCamera1MenuItem = NewMenuItem("FromCamera1", OnFromCamera1Click);
            fromCamera2MenuItem = NewMenuItem("FromCamera2", OnFromCamera2Click);
            fromCamera3MenuItem = NewMenuItem("FromCamera3", OnFromCamera3Click);
            fromCamera4MenuItem = NewMenuItem("FromCamera4", OnFromCamera4Click);
            clearPhotoMenuItem = NewMenuItem("ClearPhoto", OnClearPhotoClick);
            photoContextMenu = new ContextMenuStrip(components);
            photoContextMenu.Items.AddRange(new ToolStripItem[] { openPhotoMenuItem, fromCamera1MenuItem, fromCamera2MenuItem, fromCamera3MenuItem,
                fromCamera4MenuItem, clearPhotoMenuItem });
            photoContextMenu.Opening += OnPhotoMenuOpening;
            photoBox = new PictureBox();
            photoBox.SetBounds(4, 4, 180, 135);
            photoBox.SizeMode = PictureBoxSizeMode.Zoom;
            photoBox.BorderStyle = BorderStyle.FixedSingle;
            photoBox.ContextMenuStrip = photoContextMenu;
            folderDropTarget = NewLabel("DropFolderHere", 4, 144, 180);
            folderDropTarget.Height = 36;
            folderDropTarget.BorderStyle = BorderStyle.FixedSingle;

            btnPlay = NewThemedButton("Preview", 4, 4, OnPreviewClick);
            btnPause = NewThemedButton("Pause", 92, 4, OnPauseClick);
            btnRec = NewThemedButton("Record", 4, 36, OnRecordClick);
            btnStop = NewThemedButton("Stop", 92, 36, OnStopClick);
            btnAudio = NewThemedButton("Audio", 4, 68, OnAudioToggleClicked);
            btnCam = NewThemedButton("CaptureOptions", 92, 68, OnShowCaptOptionsClick);
            btnCam.ImageAlign = ContentAlignment.MiddleLeft;
            btnCleanUpVideos = NewThemedButton("CleanUpVideos", 4, 100, OnCleanUpVideosClick);
            btnCleanUpVideos.Width = 172;
            cameraCountUpDown = new NumericUpDown();
            cameraCountUpDown.SetBounds(110, 134, 66, 22);
            cameraCountUpDown.ValueChanged += OnCameraCountChanged;
            durationUpDown = new NumericUpDown();
            durationUpDown.SetBounds(110, 162, 66, 22);
            durationUpDown.Maximum = 3600;
            txtInformation = NewLabel("", 4, 190, 172);
            txtInformation.Height = 36;
            capturePanel = new Panel();
            capturePanel.SetBounds(4, 186, 180, 230);
            capturePanel.Controls.AddRange(new Control[] { btnPlay, btnPause, btnRec, btnStop, btnCam, btnAudio, btnCleanUpVideos,
                NewLabel("CameraCount", 4, 136, 100), cameraCountUpDown, NewLabel("CaptureDuration", 4, 164, 100), durationUpDown, txtInformation });
            previewPictureBox = new PictureBox();
            previewPictureBox.SetBounds(4, 420, 180, 40);
            referencePanel = new Panel();
            referencePanel.SetBounds(4, 464, 180, 8);
            hiddenPanel = new Panel();
            hiddenPanel.SetBounds(4, 476, 180, 8);

            PIPToolStripMenuItem = NewMenuItem("PictureInPicture", OnPIPClick);
            mixingDropDown = new ToolStripDropDownButton(Utilities.GetString("Mixing"));
            mixingDropDown.DropDownItems.Add(PIPToolStripMenuItem);
            toolStrip1 = new ToolStrip();
            toolStrip1.Dock = DockStyle.Top;
            toolStrip1.Items.Add(mixingDropDown);
            bsMixModes = new ThemedButton();
            bsMixModes.SetBounds(2, 2, 30, 30);
            toolTip.SetToolTip(bsMixModes, Utilities.GetString("MixingModesTip"));
            mixModesStrip = new Panel();
            mixModesStrip.Dock = DockStyle.Top;
            mixModesStrip.Height = 34;
            mixModesStrip.Controls.Add(bsMixModes);

            splitContainer = new SplitContainer();
            splitContainer.Dock = DockStyle.Fill;
            splitContainer.FixedPanel = FixedPanel.Panel1;
            splitContainer.Size = new Size(1000, 520);
            splitContainer.SplitterDistance = 190;
            splitContainer.Panel1MinSize = 190;
            splitContainer.Panel1.Controls.AddRange(new Control[] { photoBox, folderDropTarget, capturePanel, previewPictureBox, referencePanel, hiddenPanel });
            splitContainer.Panel2.Controls.Add(mixModesStrip);
            splitContainer.Panel2.BackColor = SystemColors.ControlDark;

            videoTrackBar = new TimeTrackBar();
            videoTrackBar.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            txtTimeDisplay = new Label();
            txtTimeDisplay.TextAlign = ContentAlignment.MiddleRight;
            playButton = NewButton("Play", OnPlayClick);
            backwardButton = NewButton("Backward", OnBackwardClick);
            forwardButton = NewButton("Forward", OnForwardClick);
            slowerButton = NewButton("Slower", OnSlowerClick);
            normalSpeedButton = NewButton("NormalSpeed", OnNormalSpeedClick);
            fasterButton = NewButton("Faster", OnFasterClick);
            muteButton = NewButton("Mute", OnMuteClick);
            playbackToolStrip = new ToolStrip();
            playbackToolStrip.Dock = DockStyle.Bottom;
            playbackToolStrip.Items.AddRange(new ToolStripItem[] { playButton, backwardButton, forwardButton, new ToolStripSeparator(),
                slowerButton, normalSpeedButton, fasterButton, new ToolStripSeparator(), muteButton });
            playbackPanel = new Panel();
            playbackPanel.Dock = DockStyle.Fill;
            playbackPanel.Controls.AddRange(new Control[] { videoTrackBar, txtTimeDisplay, playbackToolStrip });
            playbackPanel.Resize += delegate
            {
                videoTrackBar.Width = playbackPanel.Width - 110;
                txtTimeDisplay.SetBounds(playbackPanel.Width - 106, 4, 100, 26);
            };
            footerPanel = new Panel();
            footerPanel.Dock = DockStyle.Bottom;
            footerPanel.Height = 64;
            footerPanel.Controls.Add(playbackPanel);

            toolStripContainer = new ToolStripContainer();
            toolStripContainer.Dock = DockStyle.Fill;
            toolStripContainer.ContentPanel.Controls.Add(splitContainer);
            toolStripContainer.ContentPanel.Controls.Add(headerPanel);
            toolStripContainer.ContentPanel.Controls.Add(footerPanel);
            toolStripContainer.ContentPanel.Controls.Add(toolStrip1);

            fileNameLabel = new ToolStripStatusLabel();
            statusLabel = new ToolStripStatusLabel();
            statusLabel.Visible = false;
            fileStatusStrip = new StatusStrip();
            fileStatusStrip.Items.AddRange(new ToolStripItem[] { fileNameLabel, statusLabel });

            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1000, 700);
            Text = Utilities.GetProductName();
            Controls.Add(toolStripContainer);
            Controls.Add(fileStatusStrip);
            Resize += OnFormResize;
        }
    }
}
