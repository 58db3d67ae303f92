/*
 * Paints a header background: a 12° linear gradient between two theme colors, two faint white
 * circles hanging off the top-right corner, and a faint line along the bottom edge.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace VelneNo;

internal class GradientPanel : Panel
{
    public GradientPanel()
    {
        DoubleBuffered = true; ResizeRedraw = true; BackColor = Theme.HeaderTop;
    }
    protected override void OnPaintBackground(PaintEventArgs e)
    {
        var rect = ClientRectangle;
        // A gradient brush needs a non-empty rectangle, so tiny panels fall back to the base
        // background.
        if (rect.Width < 2 || rect.Height < 2)
        {
            base.OnPaintBackground(e);
            return;
        }
        var g = e.Graphics;
        using (var brush = new LinearGradientBrush(rect, Theme.HeaderTop, Theme.HeaderBottom, 12f))
            g.FillRectangle(brush, rect);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // Circle size follows the height with a 240 px floor; at height 103 it is 309, so the
        // large circle is drawn at x = Width − 206, y = −154 and is mostly clipped.
        int size = Math.Max(rect.Height * 3, 240);
        using (var brush = new SolidBrush(Color.FromArgb(14, 255, 255, 255)))
        {
            g.FillEllipse(brush, rect.Width - size * 2 / 3, -size / 2, size, size);
            g.FillEllipse(brush, rect.Width - size / 3, -size / 5, size * 2 / 3, size * 2 / 3);
        }
        using (var pen = new Pen(Color.FromArgb(40, 255, 255, 255)))
            g.DrawLine(pen, 0, rect.Height - 1, rect.Width, rect.Height - 1);
    }
}
