/*
 * Lets the user drag a rectangle over a frozen image of all monitors and returns that region as a
 * bitmap. The constructor grabs the whole virtual screen once, before the borderless topmost form
 * is shown, and OnPaint redraws that snapshot dimmed, with the selection undimmed. A left-button
 * release over a large enough area sets CapturedBitmap and closes with OK. Escape, a right click
 * or a too-small area closes with Cancel.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace FenleLia.App.UI;

public sealed class ScreenSnipOverlayForm : Form
{
    private readonly Bitmap _screenSnapshot;
    private readonly Rectangle _virtualBounds;
    private Point _startPoint;
    private Rectangle _selectionRect;
    private bool _isDragging;

    public Bitmap? CapturedBitmap { get; private set; }

    public ScreenSnipOverlayForm()
    {
        // The form covers the virtual screen exactly, so client point (0,0) maps straight onto
        // snapshot pixel (0,0), even when that corner has negative screen coordinates.
        _virtualBounds = SystemInformation.VirtualScreen;
        _screenSnapshot = new Bitmap(_virtualBounds.Width, _virtualBounds.Height, PixelFormat.Format32bppArgb);
        using (var g = Graphics.FromImage(_screenSnapshot))
        {
            g.CopyFromScreen(_virtualBounds.Location, Point.Empty, _virtualBounds.Size);
        }

        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.Manual;
        Bounds = _virtualBounds;
        TopMost = true;
        ShowInTaskbar = false;
        DoubleBuffered = true;
        Cursor = Cursors.Cross;
        KeyPreview = true;

        KeyDown += (_, e) =>
        {
            if (e.KeyCode == Keys.Escape)
            {
                DialogResult = DialogResult.Cancel;
                Close();
            }
        };

        MouseDown += (_, e) =>
        {
            if (e.Button == MouseButtons.Left)
            {
                _isDragging = true;
                _startPoint = e.Location;
                _selectionRect = new Rectangle(e.Location, Size.Empty);
                Invalidate();
            }
            else if (e.Button == MouseButtons.Right)
            {
                DialogResult = DialogResult.Cancel;
                Close();
            }
        };

        MouseMove += (_, e) =>
        {
            if (_isDragging)
            {
                // Normalises the rectangle for any drag direction: start (300,200) and current
                // (100,250) give x=100, y=200, w=200, h=50.
                int x = Math.Min(_startPoint.X, e.X);
                int y = Math.Min(_startPoint.Y, e.Y);
                int w = Math.Abs(e.X - _startPoint.X);
                int h = Math.Abs(e.Y - _startPoint.Y);
                _selectionRect = new Rectangle(x, y, w, h);
                Invalidate();
            }
        };

        MouseUp += (_, e) =>
        {
            if (_isDragging && e.Button == MouseButtons.Left)
            {
                _isDragging = false;
                // Both sides must reach 8 pixels before and after clipping to the snapshot, so
                // clicks and tiny drags cancel. The intersection also keeps Clone inside the
                // bitmap.
                if (_selectionRect.Width >= 8 && _selectionRect.Height >= 8)
                {
                    var cropRect = Rectangle.Intersect(_selectionRect, new Rectangle(0, 0, _screenSnapshot.Width, _screenSnapshot.Height));
                    if (cropRect.Width >= 8 && cropRect.Height >= 8)
                    {
                        // Clone makes a separate bitmap, so the result outlives the snapshot,
                        // which is disposed with the form; this class never disposes
                        // CapturedBitmap.
                        CapturedBitmap = _screenSnapshot.Clone(cropRect, PixelFormat.Format32bppArgb);
                        DialogResult = DialogResult.OK;
                        Close();
                    }
                    else
                    {
                        DialogResult = DialogResult.Cancel;
                        Close();
                    }
                }
                else
                {
                    DialogResult = DialogResult.Cancel;
                    Close();
                }
            }
        };
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.DrawImageUnscaled(_screenSnapshot, 0, 0);

        using var overlayBrush = new SolidBrush(Color.FromArgb(115, 0, 0, 0));
        // Dims the whole snapshot; the selected area is then redrawn from the snapshot so it shows
        // undimmed.
        g.FillRectangle(overlayBrush, ClientRectangle);

        if (_selectionRect.Width > 0 && _selectionRect.Height > 0)
        {
            g.DrawImage(_screenSnapshot, _selectionRect, _selectionRect, GraphicsUnit.Pixel);
            using var pen = new Pen(ThemeManager.Dark.AccentBlue, 2F);
            g.DrawRectangle(pen, _selectionRect);
        }

        var primaryBounds = Screen.PrimaryScreen?.Bounds ?? _virtualBounds;
        // Centres the 460-pixel hint on the primary screen in client coordinates. With a monitor
        // starting at -1920 and a 1920-wide primary at 0: 1920 + 730 = 2650.
        int hintX = (primaryBounds.Left - _virtualBounds.Left) + (primaryBounds.Width - 460) / 2;
        int hintY = (primaryBounds.Top - _virtualBounds.Top) + 20;
        var hintRect = new Rectangle(hintX, hintY, 460, 34);
        using var hintBrush = new SolidBrush(Color.FromArgb(220, 15, 23, 42));
        g.FillRectangle(hintBrush, hintRect);
        using var font = new Font("Segoe UI", 10F, FontStyle.Bold);
        using var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        g.DrawString("Kéo chuột chọn vùng cần nhận dạng chữ (OCR)  •  ESC để hủy", font, Brushes.White, hintRect, sf);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) _screenSnapshot.Dispose();
        base.Dispose(disposing);
    }
}
