/*
 * Draws a round, focusable icon button whose glyph (plus, power, or otherwise a gear) is picked by
 * the Symbol string and whose look depends on the fill color's alpha. Mouse enter and leave flip a
 * hover flag and repaint, focus changes repaint for the focus ring, and Return or Space raise
 * Click just as a mouse click does. All drawing is done in OnPaint from the current hover and
 * focus state.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace VelneNo;

internal class ActionCircle : Control
{
    public readonly string Symbol;
    private readonly Color fill;
    private bool hovered;
    public ActionCircle(string symbol, Color background)
    {
        // TabStop together with the Selectable style below lets the control take keyboard focus,
        // which the key handling depends on.
        Symbol = symbol; fill = background; Size = new Size(62, 62); Cursor = Cursors.Hand; TabStop = true;
        AccessibleRole = AccessibleRole.PushButton;
        // Picks one of three fixed accessible names; any symbol other than "plus" or "gear" gets
        // the third.
        AccessibleName = symbol == "plus" ? "Přidat dlaždici" : symbol == "gear" ? "Nastavení KlidKlik" : "Vypnutí a ukončení";
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        // This comes after SetStyle because WinForms rejects a transparent BackColor unless
        // SupportsTransparentBackColor is already on.
        BackColor = Color.Transparent;
    }
    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // The insets leave room for the shadow drawn 3 px lower; at the default 62×62 this gives a
        // 53×53 circle at (4,3).
        var rect = new Rectangle(4, 3, Width - 9, Height - 9);
        // Controls narrower than 17 px paint nothing.
        if (rect.Width < 8) return;
        // Any fill with alpha below 255 selects the translucent style: no drop shadow, a white
        // wash instead of the fill, and a thin outline when not hovered.
        bool light = fill.A < 255;
        if (!light)
        {
            using var shadow = new SolidBrush(Color.FromArgb(hovered ? 55 : 35, 15, 35, 80));
            g.FillEllipse(shadow, rect.X, rect.Y + 3, rect.Width, rect.Height);
        }
        // The checks run in order: a hovered power button is red in both styles; otherwise the
        // translucent style uses white at alpha 70 or 38; otherwise the gear lightens on hover and
        // other symbols switch to Theme.BlueHover.
        Color back = Symbol == "power" && hovered ? Color.FromArgb(220, 38, 38) : light ? Color.FromArgb(hovered ? 70 : 38, 255, 255, 255) : (Symbol == "gear" ? (hovered ? Color.FromArgb(214, 226, 247) : fill) : (hovered ? Theme.BlueHover : fill));
        using (var brush = new SolidBrush(back)) g.FillEllipse(brush, rect);
        if (light && !hovered)
        {
            using var pen = new Pen(Color.FromArgb(70, 255, 255, 255), 1.2f);
            g.DrawEllipse(pen, rect);
        }
        // Glyph sizes are written for a 56 px circle; for the 53 px default, scale is about 0.95,
        // so the pen width is max(2.6, 3.03), about 3 px.
        float cx = rect.Left + rect.Width / 2f, cy = rect.Top + rect.Height / 2f, scale = rect.Width / 56f;
        var iconColor = Symbol == "gear" ? Theme.Navy : Color.White;
        using (var pen = new Pen(iconColor, Math.Max(2.6f, 3.2f * scale)) { StartCap = LineCap.Round, EndCap = LineCap.Round })
        {
            // The power arc starts at -50° and sweeps 280°, leaving an 80° gap centered at the
            // top, and the vertical stroke is drawn through that gap.
            if (Symbol == "plus") { g.DrawLine(pen, cx - 12 * scale, cy, cx + 12 * scale, cy); g.DrawLine(pen, cx, cy - 12 * scale, cx, cy + 12 * scale); }
            else if (Symbol == "power") { g.DrawArc(pen, cx - 12 * scale, cy - 11 * scale, 24 * scale, 24 * scale, -50, 280); g.DrawLine(pen, cx, cy - 15 * scale, cx, cy + 1 * scale); }
            else
            {
                using var brush = new SolidBrush(iconColor);
                for (int i = 0; i < 8; i++)
                {
                    // Saving and restoring the graphics state around each tooth keeps the rotation
                    // absolute (i × 45°) instead of adding up, and leaves no transform behind for
                    // later drawing.
                    var old = g.Save(); g.TranslateTransform(cx, cy); g.RotateTransform(i * 45f);
                    // The minimum sizes keep the teeth visible when scale is small.
                    GraphicTools.FillRoundedRectangleCompat(g, brush, new Rectangle((int)(-3.2f * scale), (int)(-16 * scale), Math.Max(3, (int)(6.4f * scale)), Math.Max(4, (int)(8 * scale))), Math.Max(1, (int)(1.5f * scale)));
                    g.Restore(old);
                }
                g.FillEllipse(brush, cx - 11.5f * scale, cy - 11.5f * scale, 23 * scale, 23 * scale);
                // The hub hole is filled with the disc color instead of being cleared, so it
                // matches the current hover color.
                using var holeBrush = new SolidBrush(back); g.FillEllipse(holeBrush, cx - 4.8f * scale, cy - 4.8f * scale, 9.6f * scale, 9.6f * scale);
            }
        }
        // The focus ring sits 1 px outside the circle, white in the translucent style and blue
        // otherwise.
        if (Focused) using (var pen = new Pen(light ? Color.White : Theme.Blue, 2f)) g.DrawEllipse(pen, rect.X - 1, rect.Y - 1, rect.Width + 2, rect.Height + 2);
    }
    protected override void OnMouseEnter(EventArgs e) { hovered = true; Invalidate(); base.OnMouseEnter(e); }
    protected override void OnMouseLeave(EventArgs e) { hovered = false; Invalidate(); base.OnMouseLeave(e); }
    protected override void OnGotFocus(EventArgs e) { Invalidate(); base.OnGotFocus(e); }
    protected override void OnLostFocus(EventArgs e) { Invalidate(); base.OnLostFocus(e); }
    /// <summary>
    /// Calling OnClick raises the Click event, so keyboard activation reaches the same handlers as
    /// a mouse click.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e) { if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Space) { OnClick(EventArgs.Empty); e.Handled = true; } base.OnKeyDown(e); }
}
