using System;
using System.Drawing;
using System.Windows.Forms;
using BioDSLib;
using Ralralin.Pref;

namespace Ralralin
{
    /// <summary>
    /// The layout of the video panels: a grid in the video area (the second panel of the split container, under the
    /// mixing-mode strip), filled row by row, or column by column when the vertical axis comes first.
    /// </summary>
    public partial class CameraMixForm
    {
        private Size reducedClientSize;

        private Rectangle VideoArea
        {
            get
            {
                int top = mixModesStrip.Height;
                return new Rectangle(0, top, splitContainer.Panel2.ClientSize.Width, Math.Max(1, splitContainer.Panel2.ClientSize.Height - top));
            }
        }

        /// <summary>
        /// The columns and rows of the grid of the panels.
        /// </summary>
        private Size GridOf(int count)
        {
            int along = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(count)));
            int across = Math.Max(1, (count + along - 1) / along);
            return verticalAxisFirst ? new Size(across, along) : new Size(along, across);
        }

        private Point CellOf(int index, Size grid)
        {
            return verticalAxisFirst ? new Point(index / grid.Height, index % grid.Height) : new Point(index % grid.Width, index / grid.Width);
        }

        private Size CellSize()
        {
            Size cell = Size.Empty;
            foreach (IVideoPanel panel in videoPanels)
                cell = new Size(Math.Max(cell.Width, panel.Width), Math.Max(cell.Height, panel.Height));
            return cell;
        }

        /// <summary>
        /// Places the panels in the grid; with resizePanels each takes its video's size times the scale first.
        /// </summary>
        private void ArrangeVideoPanels(bool resizePanels = false)
        {
            if (resizePanels)
                foreach (IVideoPanel panel in videoPanels)
                    ((VideoPanel)panel).SetSizeToScaledNativeSize(scaleRatio);
            Size grid = GridOf(videoPanels.Count);
            Size cell = CellSize();
            Rectangle area = VideoArea;
            for (int i = 0; i < videoPanels.Count; i++)
            {
                Point position = CellOf(i, grid);
                videoPanels[i].Location = new Point(area.Left + position.X * cell.Width, area.Top + position.Y * cell.Height);
            }
        }

        /// <summary>
        /// Each panel as large as its cell of the video area allows, keeping its video's ratio.
        /// </summary>
        private void FitVideoPanels()
        {
            if (videoPanels.Count == 0)
                return;
            Size grid = GridOf(videoPanels.Count);
            Rectangle area = VideoArea;
            Size cell = new Size(area.Width / grid.Width, area.Height / grid.Height);
            for (int i = 0; i < videoPanels.Count; i++)
            {
                videoPanels[i].Size = videoPanels[i].GetSizeWithNativeRatio(cell.Width, cell.Height);
                Point position = CellOf(i, grid);
                videoPanels[i].Location = new Point(area.Left + position.X * cell.Width, area.Top + position.Y * cell.Height);
                if (videoPanels[i].VideoCaptureGraph != null)
                    videoPanels[i].VideoCaptureGraph.FitToContainer((Control)videoPanels[i]);
            }
            RefreshVideoLayout();
        }

        /// <summary>
        /// Arranges the panels and computes the window size whose video area holds them exactly; true when it is not
        /// the present one.
        /// </summary>
        private bool ComputeReducedForm()
        {
            ArrangeVideoPanels();
            Size grid = GridOf(videoPanels.Count);
            Size cell = CellSize();
            Rectangle area = VideoArea;
            reducedClientSize = ClientSize + new Size(grid.Width * cell.Width - area.Width, grid.Height * cell.Height - area.Height);
            return reducedClientSize != ClientSize;
        }

        /// <summary>
        /// Gives the window the size computed by ComputeReducedForm, within the screen.
        /// </summary>
        private void ExtendCameraMixForm()
        {
            if (WindowState != FormWindowState.Normal || reducedClientSize.IsEmpty)
                return;
            Rectangle screen = Screen.FromControl(this).WorkingArea;
            Size border = Size - ClientSize;
            // Never so low that the capture controls beside the videos are hidden.
            int minHeight = ClientSize.Height - splitContainer.Panel1.ClientSize.Height + capturePanel.Bottom;
            bool saved = isRebuilding;
            isRebuilding = true;
            // Never so narrow that the secondary tool strip, placed after the main one, wraps.
            int minWidth = secondaryToolStrip.Left + secondaryToolStrip.PreferredSize.Width + 20;
            ClientSize = new Size(Math.Max(minWidth, Math.Min(screen.Width - border.Width, reducedClientSize.Width)),
                Math.Max(minHeight, Math.Min(screen.Height - border.Height, reducedClientSize.Height)));
            isRebuilding = saved;
            lastClientSize = ClientSize;
            // Mono lays the joined tool strips out again when the window resizes.
            PositionToolStrips(Preferences.Generalities.ToolStripsPosition);
        }

        /// <summary>
        /// Sizes the window to the panels, then fits the panels to what the screen allowed.
        /// </summary>
        private void ExtendCameraMixFormWithConstraints()
        {
            ArrangeVideoPanels();
            ComputeReducedForm();
            ExtendCameraMixForm();
            FitVideoPanels();
        }

        /// <summary>
        /// The window's Resize: the panels fill the new video area, unless the window itself is being laid out.
        /// </summary>
        private void OnFormResize(object sender, EventArgs e)
        {
            if (isRebuilding || WindowState == FormWindowState.Minimized || videoPanels == null)
                return;
            FitVideoPanels();
            lastClientSize = ClientSize;
        }

        /// <summary>
        /// The single video shown takes the whole video area.
        /// </summary>
        private void AdjustFormToVideo()
        {
            FitVideoPanels();
        }

        private bool IsMaxSizeBySizeRatios()
        {
            return sizeMode == SizeRatios.maximum;
        }

        /// <summary>
        /// Lays the panels out for a size mode: the video size times its factor, or the whole screen.
        /// </summary>
        private void MakeSizeByNum(SizeRatios mode)
        {
            scaleRatio = Preferences.Generalities.GetSizeFactor(mode);
            if (mode == SizeRatios.maximum)
            {
                WindowState = FormWindowState.Maximized;
                FitVideoPanels();
            }
            else
            {
                ArrangeVideoPanels(true);
                ExtendCameraMixFormWithConstraints();
            }
        }

        private void UpdatePanelLayout(bool refresh)
        {
            if (refresh)
                RefreshVideoLayout();
        }

        private void RefreshVideoLayout()
        {
            foreach (IVideoPanel panel in videoPanels)
                ((Control)panel).Refresh();
        }

        private void SetSizeModeCheck(SizeRatios mode, CheckState state)
        {
            for (int i = 0; i < sizeDropDown.DropDownItems.Count; i++)
                ((ToolStripMenuItem)sizeDropDown.DropDownItems[i]).CheckState = (i == (int)mode) ? state : CheckState.Unchecked;
        }

        private void OnSizeModeClick(SizeRatios mode)
        {
            sizeMode = mode;
            SetSizeModeCheck(mode, CheckState.Checked);
            if (mode != SizeRatios.maximum && WindowState == FormWindowState.Maximized)
                WindowState = FormWindowState.Normal;
            MakeSizeByNum(mode);
        }
    }
}
