// Stand-in for SAGAControlsLib1, the maker's control library: the popup palette that shows the
// images of an ImageList in a grid in a borderless top-most window and reports the one clicked.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SAGAControlsLib1
{
    /// <summary>
    /// Handler of ImageListPopup.ItemClick.
    /// </summary>
    public delegate void ImageListPopupEventHandler(object sender, ImageListPopupEventArgs e);

    /// <summary>
    /// Carries the index, in the ImageList, of the image the user clicked.
    /// </summary>
    public class ImageListPopupEventArgs : EventArgs
    {
        public ImageListPopupEventArgs(int selectedItem)
        {
            SelectedItem = selectedItem;
        }

        public int SelectedItem { get; private set; }
    }

    /// <summary>
    /// Popup palette of the images of an ImageList. A click on an image closes it and raises
    /// ItemClick; a click outside it or Escape closes it.
    /// </summary>
    public class ImageListPopup : IDisposable
    {
        private PopupWindow window;

        /// <summary>
        /// Raised with the index of the image the user clicked.
        /// </summary>
        public event ImageListPopupEventHandler ItemClick;

        /// <summary>
        /// Whether images may be dragged out of the palette (stored only).
        /// </summary>
        public bool EnableDragDrop { private get; set; }

        /// <summary>
        /// Build the palette window for the images, laid out in a grid.
        /// </summary>
        /// <param name="images"> Images to show, in index order. </param>
        /// <param name="horizontalSpacing"> Pixels between two columns and at the borders. </param>
        /// <param name="verticalSpacing"> Pixels between two rows and at the borders. </param>
        /// <param name="columns"> Number of columns. </param>
        /// <param name="rows"> Number of rows. </param>
        public void Init(ImageList images, int horizontalSpacing, int verticalSpacing, int columns, int rows)
        {
            window?.Dispose();
            window = new PopupWindow(images, horizontalSpacing, verticalSpacing, columns, rows);
            window.ItemSelected += index => ItemClick?.Invoke(this, new ImageListPopupEventArgs(index));
        }

        /// <summary>
        /// Show the palette with its top-left corner at a screen point.
        /// </summary>
        public void Show(int screenX, int screenY)
        {
            window.Location = new Point(screenX, screenY);
            window.Show();
            window.Activate();
        }

        public void Dispose()
        {
            window?.Dispose();
            window = null;
        }

        /// <summary>
        /// The borderless window that draws the grid and tracks the mouse. While it is shown, it
        /// watches the application's messages for a button pressed in another window.
        /// </summary>
        private class PopupWindow : Form, IMessageFilter
        {
            private const int WM_LBUTTONDOWN = 0x0201;
            private const int WM_RBUTTONDOWN = 0x0204;
            private const int WM_MBUTTONDOWN = 0x0207;
            private const int WM_NCLBUTTONDOWN = 0x00A1;
            private const int WM_NCRBUTTONDOWN = 0x00A4;

            private readonly ImageList images;
            private readonly int horizontalSpacing;
            private readonly int verticalSpacing;
            private readonly int columns;
            private readonly int cellCount;
            private int hotItem = -1;

            public PopupWindow(ImageList images, int horizontalSpacing, int verticalSpacing, int columns, int rows)
            {
                this.images = images;
                this.horizontalSpacing = horizontalSpacing;
                this.verticalSpacing = verticalSpacing;
                this.columns = columns;
                cellCount = Math.Min(images.Images.Count, columns * rows);
                FormBorderStyle = FormBorderStyle.None;
                ShowInTaskbar = false;
                TopMost = true;
                StartPosition = FormStartPosition.Manual;
                KeyPreview = true;
                BackColor = SystemColors.Window;
                DoubleBuffered = true;
                ClientSize = new Size(columns * (images.ImageSize.Width + horizontalSpacing) + horizontalSpacing,
                    rows * (images.ImageSize.Height + verticalSpacing) + verticalSpacing);
            }

            public event Action<int> ItemSelected;

            private Rectangle GetCellRect(int index)
            {
                Size size = images.ImageSize;
                return new Rectangle(horizontalSpacing + (index % columns) * (size.Width + horizontalSpacing),
                    verticalSpacing + (index / columns) * (size.Height + verticalSpacing), size.Width, size.Height);
            }

            private int HitTest(Point point)
            {
                for (int i = 0; i < cellCount; i++)
                {
                    Rectangle cell = GetCellRect(i);
                    cell.Inflate(horizontalSpacing / 2, verticalSpacing / 2);
                    if (cell.Contains(point))
                    {
                        return i;
                    }
                }
                return -1;
            }

            private void ClosePopup()
            {
                hotItem = -1;
                Hide();
            }

            public bool PreFilterMessage(ref Message m)
            {
                bool buttonDown = m.Msg == WM_LBUTTONDOWN || m.Msg == WM_RBUTTONDOWN || m.Msg == WM_MBUTTONDOWN ||
                                  m.Msg == WM_NCLBUTTONDOWN || m.Msg == WM_NCRBUTTONDOWN;
                if (buttonDown && m.HWnd != Handle)
                {
                    ClosePopup();
                }
                return false;
            }

            protected override void OnVisibleChanged(EventArgs e)
            {
                base.OnVisibleChanged(e);
                if (Visible)
                {
                    Application.AddMessageFilter(this);
                }
                else
                {
                    Application.RemoveMessageFilter(this);
                }
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                for (int i = 0; i < cellCount; i++)
                {
                    Rectangle cell = GetCellRect(i);
                    if (i == hotItem)
                    {
                        Rectangle hot = cell;
                        hot.Inflate(3, 3);
                        e.Graphics.FillRectangle(SystemBrushes.Highlight, hot);
                    }
                    e.Graphics.DrawImage(images.Images[i], cell);
                }
                e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);
                int item = HitTest(e.Location);
                if (item != hotItem)
                {
                    hotItem = item;
                    Invalidate();
                }
            }

            protected override void OnMouseUp(MouseEventArgs e)
            {
                base.OnMouseUp(e);
                int item = HitTest(e.Location);
                if (item >= 0)
                {
                    ClosePopup();
                    ItemSelected?.Invoke(item);
                }
            }

            protected override void OnDeactivate(EventArgs e)
            {
                base.OnDeactivate(e);
                ClosePopup();
            }

            protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
            {
                if (keyData == Keys.Escape)
                {
                    ClosePopup();
                    return true;
                }
                return base.ProcessCmdKey(ref msg, keyData);
            }
        }
    }
}
