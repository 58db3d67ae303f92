/*
 * Draws label text centered inside a rounded pill that hugs the text width, over a background
 * matching the parent so the corners blend in.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace VelneNo;

internal class PillLabel : Label
{
    public PillLabel()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
    }
    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        var parentBack = GraphicTools.BackgroundOf(this);
        g.Clear(parentBack);
        var textSize = TextRenderer.MeasureText(g, Text, Font, new Size(int.MaxValue, Height), TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
        // Pill width is the text width plus one height plus 8, capped at Width − 2; text 80 px
        // wide at height 30 gives 118.
        int width = Math.Min(Width - 2, textSize.Width + Height + 8);
        var rect = new Rectangle((Width - width) / 2, 1, width, Height - 3);
        // A BackColor equal to the parent background draws no pill and leaves plain centered text;
        // pills 10 px wide or less are also skipped.
        if (BackColor.ToArgb() != parentBack.ToArgb() && rect.Width > 10)
        {
            using var path = GraphicTools.Rounded(rect, rect.Height / 2);
            using (var brush = new SolidBrush(BackColor)) g.FillPath(brush, path);
            using (var pen = new Pen(Theme.Mix(BackColor, ForeColor, .12f))) g.DrawPath(pen, path);
        }
        var textRect = rect;
        // Shrinks the text area by half the height minus 2 on each side (13 px at height 30) so
        // text stays clear of the rounded ends; longer text ends in an ellipsis.
        textRect.Inflate(-Height / 2 + 2, 0);
        TextRenderer.DrawText(g, Text, Font, textRect, ForeColor, TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
    }
}
