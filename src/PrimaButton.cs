/*
 * Replaces Button painting with a rounded, flat button in a primary (filled blue) or secondary
 * (surface with border) style. Mouse events keep hovered and pressed flags, and OnPaint picks
 * colors from Enabled first, then pressed, then hovered. A soft shadow shows only while the button
 * is enabled and not pressed, so a press looks like the button sinking. Enabled and focus changes
 * trigger repaints so the disabled colors and the focus ring stay current.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace VelneNo;

internal class PrimaButton : Button
{
    private readonly bool primary;
    private bool hovered;
    private bool pressed;
    public PrimaButton(bool primary)
    {
        this.primary = primary;
        FlatStyle = FlatStyle.Flat;
        // Flat style with no border keeps the base class from drawing anything around the custom
        // rounded shape.
        FlatAppearance.BorderSize = 0;
        UseVisualStyleBackColor = false;
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
    }
    /// <summary>
    /// Hides Control.DeviceDpi inside this class, so the scaling below uses GraphicTools.ScreenDpi
    /// instead.
    /// </summary>
    private new int DeviceDpi => GraphicTools.ScreenDpi;
    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.Clear(GraphicTools.BackgroundOf(this));
        // Scale never drops below 1; at 144 DPI it is 1.5, giving radius 15 and a 2 px shadow
        // offset, while at 96 DPI the radius is 10 and the offset 1 px.
        float scale = Math.Max(1f, DeviceDpi / 96f);
        int radius = Math.Max(8, (int)(10f * scale));
        // Height − 4 leaves room under the face for the shadow offset.
        var rect = new Rectangle(1, 1, Width - 3, Height - 4);
        // Below 10 px in either direction only the parent background is painted.
        if (rect.Width < 10 || rect.Height < 10) return;
        Color back, border, textColor;
        // Disabled colors take precedence over hover and press.
        if (!Enabled)
        {
            back = primary ? Color.FromArgb(165, 186, 228) : Color.FromArgb(246, 248, 251);
            border = primary ? back : Theme.Border;
            textColor = primary ? Color.FromArgb(240, 244, 252) : Color.FromArgb(148, 160, 178);
        }
        else if (primary)
        {
            back = pressed ? Theme.BluePressed : hovered ? Theme.BlueHover : Theme.Blue;
            border = back;
            textColor = Color.White;
        }
        else
        {
            back = pressed ? Color.FromArgb(222, 232, 248) : hovered ? Color.FromArgb(241, 246, 254) : Theme.Surface;
            // Secondary buttons also change border color on hover or press; primary ones keep the
            // border equal to the fill.
            border = hovered || pressed ? Color.FromArgb(147, 180, 245) : Theme.Border;
            textColor = ForeColor;
        }
        if (Enabled && !pressed)
        {
            var shadowRect = rect;
            shadowRect.Offset(0, Math.Max(1, (int)(1.5f * scale)));
            using var shadowPath = GraphicTools.Rounded(shadowRect, radius);
            using var shadowBrush = new SolidBrush(primary ? Color.FromArgb(55, 30, 64, 175) : Color.FromArgb(22, 15, 35, 80));
            g.FillPath(shadowBrush, shadowPath);
        }
        using (var path = GraphicTools.Rounded(rect, radius))
        {
            using (var brush = new SolidBrush(back)) g.FillPath(brush, path);
            using (var pen = new Pen(border, 1f)) g.DrawPath(pen, path);
        }
        // The focus ring needs ShowFocusCues, so it can stay hidden after mouse-only use; it is
        // inset 3 px with a radius of at least 4.
        if (Focused && ShowFocusCues && Enabled)
        {
            var focusRect = rect;
            focusRect.Inflate(-3, -3);
            using var focusPath = GraphicTools.Rounded(focusRect, Math.Max(4, radius - 3));
            using var focusPen = new Pen(primary ? Color.FromArgb(200, 255, 255, 255) : Theme.Blue, 2f);
            g.DrawPath(focusPen, focusPath);
        }
        var textRect = rect;
        textRect.Inflate(-8, 0);
        TextRenderer.DrawText(g, Text, Font, textRect, textColor, TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
    }
    protected override void OnMouseEnter(EventArgs e) { hovered = true; Invalidate(); base.OnMouseEnter(e); }
    /// <summary>
    /// Leaving also clears pressed, so dragging off a held button drops the sunken look.
    /// </summary>
    protected override void OnMouseLeave(EventArgs e) { hovered = false; pressed = false; Invalidate(); base.OnMouseLeave(e); }
    /// <summary>
    /// Only the left button sets pressed, but any mouse-up clears it.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e) { if (e.Button == MouseButtons.Left) { pressed = true; Invalidate(); } base.OnMouseDown(e); }
    protected override void OnMouseUp(MouseEventArgs e) { pressed = false; Invalidate(); base.OnMouseUp(e); }
    protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }
    protected override void OnGotFocus(EventArgs e) { Invalidate(); base.OnGotFocus(e); }
    protected override void OnLostFocus(EventArgs e) { Invalidate(); base.OnLostFocus(e); }
}
