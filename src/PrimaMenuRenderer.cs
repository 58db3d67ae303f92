/*
 * Restyles menus and tool strips: a flat surface fill with a one-pixel border, a rounded soft-blue
 * highlight with a small blue bar at the left for the selected enabled item, state-based text
 * colors and short inset separators.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace VelneNo;

internal class PrimaMenuRenderer : ToolStripProfessionalRenderer
{
    public PrimaMenuRenderer()
    {
        RoundedEdges = false;
    }
    protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
    {
        using var brush = new SolidBrush(Theme.Surface);
        e.Graphics.FillRectangle(brush, e.AffectedBounds);
    }
    protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
    {
        // The size is one less because DrawRectangle covers width + 1 pixels.
        var rect = new Rectangle(0, 0, e.ToolStrip.Width - 1, e.ToolStrip.Height - 1);
        using var pen = new Pen(Theme.Border);
        e.Graphics.DrawRectangle(pen, rect);
    }
    protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
    {
        // Unselected or disabled items keep the plain strip background.
        if (!e.Item.Selected || !e.Item.Enabled) return;
        var g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        var rect = new Rectangle(2, 1, e.Item.Width - 4, e.Item.Height - 2);
        using (var path = GraphicTools.Rounded(rect, 8))
        using (var brush = new SolidBrush(Theme.BlueSoft))
            g.FillPath(brush, path);
        // The bar starts 12 px down and is height − 24 tall, never less than 6; for a 36 px item
        // it is 10 px tall.
        using (var path = GraphicTools.Rounded(new Rectangle(rect.X + 4, rect.Y + 12, 4, Math.Max(6, rect.Height - 24)), 2))
        using (var brush = new SolidBrush(Theme.Blue))
            g.FillPath(brush, path);
    }
    protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
    {
        // Only the color is chosen here; the base renderer still draws the text.
        e.TextColor = e.Item.Enabled ? (e.Item.Selected ? Theme.BluePressed : Theme.Text) : Color.FromArgb(148, 160, 178);
        base.OnRenderItemText(e);
    }
    protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
    {
        int y = e.Item.Height / 2;
        using var pen = new Pen(Theme.Border);
        // Separators stop 10 px short of each side.
        e.Graphics.DrawLine(pen, 10, y, e.Item.Width - 10, y);
    }
}
