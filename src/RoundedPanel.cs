/*
 * Paints a card: parent-colored corners, a soft shadow, an 18 px rounded body in BackColor with a
 * border, and an optional colored strip down the left edge.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace VelneNo;

internal class RoundedPanel : Panel
{
    /// <summary>
    /// Color.Empty means no accent strip; the field is read on every paint.
    /// </summary>
    public Color Accent = Color.Empty;
    public RoundedPanel()
    {
        DoubleBuffered = true; ResizeRedraw = true; BackColor = Theme.Surface; Padding = new Padding(6);
    }
    protected override void OnPaintBackground(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(GraphicTools.BackgroundOf(this));
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // Thirteen pixels are taken from the width and height so the shadow fits inside the
        // control.
        var bounds = new Rectangle(6, 4, Width - 13, Height - 13);
        // Small panels show only the parent background.
        if (bounds.Width < 20 || bounds.Height < 20) return;
        GraphicTools.SoftShadow(g, bounds, 18, 6, 60);
        using (var path = GraphicTools.Rounded(bounds, 18))
        {
            using (var brush = new SolidBrush(BackColor)) g.FillPath(brush, path);
            using (var pen = new Pen(Theme.Border)) g.DrawPath(pen, path);
        }
        if (Accent != Color.Empty)
        {
            using var oldClip = g.Clip;
            using (var path = GraphicTools.Rounded(bounds, 18))
            {
                // Clipping to the rounded path makes the 7 px strip follow the left corners; the
                // previous clip is restored afterwards so later painting is not confined.
                g.SetClip(path);
                using var brush = new SolidBrush(Accent);
                g.FillRectangle(brush, bounds.X, bounds.Y, 7, bounds.Height);
            }
            g.Clip = oldClip;
        }
    }
}
