/*
 * Paints one large clickable card for a TileItem, and pairs such tiles with a category for
 * presets. The card has a soft shadow and a rounded outline, an icon square, a title with an
 * optional detail line, and a round arrow button. The icon square shows the tile's custom image if
 * it has one. Otherwise it shows the file icon of an existing "app" target, or else a vector
 * glyph. StyleKey picks that glyph from the item's kind or from fragments of its Czech name, Ink
 * picks its accent colour, and DrawLargeIcon draws it on an 80×80 grid. Mouse hover and keyboard
 * focus only trigger repaints, while a click, Enter or Space raises TileInvoked.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Windows.Forms;

namespace VelneNo
{
    internal class TileButton : Control
    {
        /// <summary>
        /// Supplies the name, detail, kind, target and image file. It is set once in the
        /// constructor and read on every paint.
        /// </summary>
        private readonly TileItem item;
        /// <summary>
        /// Set by mouse enter and leave. It lifts the card, strengthens the shadow, tints the fill
        /// and border, and turns the arrow button from BlueSoft to Blue.
        /// </summary>
        private bool hovered;
        /// <summary>
        /// Loaded only when there is no custom image, the kind is "app" and the target file exists.
        /// It is released in Dispose.
        /// </summary>
        private Icon associatedIcon;
        /// <summary>
        /// When not null, this image takes precedence over both the associated icon and the drawn
        /// glyph in OnPaint.
        /// </summary>
        private Image customImage;
        /// <summary>
        /// Raised for both mouse clicks and Enter or Space keys, because OnKeyDown routes through
        /// OnClick.
        /// </summary>
        public event EventHandler TileInvoked;
        public TileButton(TileItem item)
        {
            this.item = item;
            customImage = TileImageStore.Load(item.ImageFile);
            // If icon extraction throws, the error is swallowed and associatedIcon stays null, so
            // OnPaint falls back to the vector glyph.
            if (customImage == null && item.Kind == "app" && File.Exists(item.Target))
                try { associatedIcon = Icon.ExtractAssociatedIcon(item.Target); }
                catch { }
            Cursor = Cursors.Hand;
            TabStop = true;
            AccessibleRole = AccessibleRole.PushButton;
            AccessibleName = item.Name;
            AccessibleDescription = item.Detail;
            // Design size. OnPaint shows the "Otevřít" label only when the card is wider than
            // 570×dpiScale. At 96 DPI this size gives a card 557 px wide, so the label stays
            // hidden until the control is made wider.
            Size = new Size(570, 170);
            BackColor = Theme.Background;
            Margin = new Padding(9, 7, 9, 7);
            // Selectable lets the tile take focus for keyboard activation, and ResizeRedraw
            // repaints the whole card whenever its size changes.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable |
                ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }
        /// <summary>
        /// When set to non-blank text, this replaces item.Detail as the second line on the card.
        /// Changing it does not invalidate the control by itself.
        /// </summary>
        public string RuntimeDetail { get; set; }
        public string TileName { get { return item.Name; } }
        /// <summary>
        /// Hides Control.DeviceDpi, so all scaling in OnPaint follows GraphicTools.ScreenDpi.
        /// </summary>
        private new int DeviceDpi { get { return GraphicTools.ScreenDpi; } }
        /// <summary>
        /// The kind checks come first, so a tile of kind "app" named "WhatsApp" still gets "app".
        /// Otherwise the lower-cased name is tested in a fixed order and the first match wins.
        /// "Zásilkovna" hits "zásilkov" → "delivery" before the broader "zásilk" → "parcel" test is
        /// reached. "tv " needs a trailing space, and a null name falls through to "web".
        /// </summary>
        internal static string StyleKey(TileItem t)
        {
            string n = (t.Name ?? "").ToLowerInvariant();
            if (t.Kind == "help") return "help";
            if (t.Kind == "familycall") return "video";
            if (t.Kind == "photos") return "photos";
            if (t.Kind == "documents") return "documents";
            if (t.Kind == "folder") return "folder";
            if (t.Kind == "app") return "app";
            if (n.Contains("ivysíl") || n.Contains("vysílání čt")) return "broadcast";
            if (n.Contains("rádio") || n.Contains("rozhlas")) return "radio";
            if (n.Contains("křížov") || n.Contains("sudoku") || n.Contains("hry")) return "games";
            if (n.Contains("whatsapp")) return "whatsapp";
            if (n.Contains("facebook")) return "facebook";
            if (n.Contains("vzp") || n.Contains("pojišťov")) return "health";
            if (n.Contains("zásilkov")) return "delivery";
            if (n.Contains("balík") || n.Contains("zásilk")) return "parcel";
            if (n.Contains("počas")) return "weather";
            if (n.Contains("zpráv") || n.Contains("novink")) return "news";
            if (n.Contains("map")) return "map";
            if (n.Contains("jízdní") || n.Contains("vlak") || n.Contains("autobus")) return "transport";
            if (n.Contains("recept")) return "recipe";
            if (n.Contains("televiz") || n.Contains("tv ") || n.Contains("youtube")) return "video";
            if (n.Contains("e-mail") || n.Contains("email") || n.Contains("pošt")) return "mail";
            if (n.Contains("volán") || n.Contains("hovor") || n.Contains("video")) return "video";
            return "web";
        }
        /// <summary>
        /// Unknown keys, including "web", get the default colour. Some keys share a colour on
        /// purpose, e.g. photos and games, map and whatsapp, documents and delivery.
        /// </summary>
        internal static Color Ink(string key)
        {
            switch (key)
            {
                case "help": return Color.FromArgb(225, 29, 72);
                case "photos": return Color.FromArgb(13, 148, 136);
                case "documents": return Color.FromArgb(124, 58, 237);
                case "folder": return Color.FromArgb(202, 138, 4);
                case "weather": return Color.FromArgb(234, 138, 0);
                case "news": return Color.FromArgb(30, 64, 175);
                case "map": return Color.FromArgb(22, 163, 74);
                case "transport": return Color.FromArgb(79, 70, 229);
                case "recipe": return Color.FromArgb(234, 88, 12);
                case "mail": return Color.FromArgb(37, 99, 235);
                case "video": return Color.FromArgb(219, 39, 119);
                case "broadcast": return Color.FromArgb(24, 94, 166);
                case "radio": return Color.FromArgb(147, 51, 234);
                case "games": return Color.FromArgb(13, 148, 136);
                case "whatsapp": return Color.FromArgb(22, 163, 74);
                case "facebook": return Color.FromArgb(29, 78, 216);
                case "health": return Color.FromArgb(9, 113, 124);
                case "parcel": return Color.FromArgb(180, 83, 9);
                case "delivery": return Color.FromArgb(124, 58, 237);
                case "app": return Color.FromArgb(71, 85, 105);
                default: return Color.FromArgb(2, 132, 199);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The clear repaints the strip uncovered when the card shifts between its hovered and
            // resting positions.
            Graphics g = e.Graphics; g.SmoothingMode = SmoothingMode.AntiAlias; g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit; g.Clear(Theme.Background);
            // dpiScale never drops below 1. For example, 144 DPI gives 1.5, and 72 DPI gives 1.
            float dpiScale = Math.Max(1f, DeviceDpi / 96f);
            string styleKey = StyleKey(item); Color ink = Ink(styleKey);
            // At scale 1, hovering gives growth 2, which moves the card top from 6 to 4. The card
            // rises by the same amount the hovered shadow grows.
            int growth = hovered ? Math.Max(1, (int)(2 * dpiScale)) : 0;
            // Width−13 and Height−14 leave room for the shadow. A 570×170 control at scale 1
            // yields a 557×156 card.
            Rectangle card = new Rectangle(6, 4 - growth + Math.Max(1, (int)(2 * dpiScale)), Width - 13, Height - 14);
            // Controls smaller than about 218×108 show only the cleared background.
            if (card.Width < 205 || card.Height < 94) return;
            int cardRadius = Math.Max(14, (int)(18 * dpiScale));
            // Hovering raises the shadow spread from 6×scale to 9×scale (at least 4) and its alpha
            // from 38 to 70.
            GraphicTools.SoftShadow(g, card, cardRadius, Math.Max(4, (int)((hovered ? 9 : 6) * dpiScale)), hovered ? 70 : 38);
            using (GraphicsPath path = GraphicTools.Rounded(card, cardRadius))
            {
                using (SolidBrush b = new SolidBrush(hovered ? Theme.Mix(Color.White, ink, .035f) : Color.White)) g.FillPath(b, path);
                // Focus wins over hover for the border colour. The focus pen is 2.6×scale wide,
                // while other states use 1 px.
                Color borderColor = Focused ? Theme.Blue : hovered ? Theme.Mix(Theme.Border, ink, .45f) : Theme.Border;
                using (Pen p = new Pen(borderColor, Focused ? 2.6f * dpiScale : 1)) g.DrawPath(p, path);
            }

            int pad = Math.Max(16, (int)(24 * dpiScale));
            // The icon side is card height × 0.68, clamped to the range 64×scale to 110×scale. A
            // 156 px card at scale 1 gives 106 px, centred vertically.
            int iconSize = Math.Min((int)(110 * dpiScale), Math.Max((int)(64 * dpiScale), (int)(card.Height * .68f)));
            Rectangle ir = new Rectangle(card.Left + pad, card.Top + (card.Height - iconSize) / 2, iconSize, iconSize);
            int iconRadius = Math.Max(10, iconSize / 4);
            // The icon area has three cases in order: custom image, associated file icon, drawn
            // glyph.
            if (customImage != null)
            {
                using (GraphicsPath imagePath = GraphicTools.Rounded(ir, iconRadius))
                {
                    // The state is saved before clipping, so Restore undoes both the clip and the
                    // interpolation mode. The border is drawn after the restore so it is not
                    // clipped.
                    GraphicsState state = g.Save(); g.SetClip(imagePath);
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic; g.DrawImage(customImage, ir);
                    g.Restore(state);
                    using (Pen border = new Pen(Theme.Border, Math.Max(1, dpiScale))) g.DrawPath(border, imagePath);
                }
            }
            else if (associatedIcon != null)
            {
                using (GraphicsPath icon = GraphicTools.Rounded(ir, iconRadius))
                { using (SolidBrush b = new SolidBrush(Theme.Background)) g.FillPath(b, icon); using (Pen p = new Pen(Theme.Border)) g.DrawPath(p, icon); }
                // The file icon fills 62% of the square and is centred on a plain background tile.
                int innerSize = (int)(iconSize * .62f);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawIcon(associatedIcon, new Rectangle(ir.X + (iconSize - innerSize)/2, ir.Y + (iconSize - innerSize)/2, innerSize, innerSize));
            }
            else
            {
                // The glyph tile uses three layers. First an ink-tinted shadow offset downward at
                // alpha 50, then a 55° gradient from lightened to darkened ink, then a white
                // gloss.
                Rectangle shadow = ir; shadow.Offset(0, Math.Max(2, (int)(3 * dpiScale)));
                using (GraphicsPath sp = GraphicTools.Rounded(shadow, iconRadius)) using (SolidBrush sb = new SolidBrush(Color.FromArgb(50, ink))) g.FillPath(sb, sp);
                using (GraphicsPath icon = GraphicTools.Rounded(ir, iconRadius)) using (LinearGradientBrush gb = new LinearGradientBrush(ir, Theme.Mix(ink, Color.White, .22f), Theme.Mix(ink, Color.Black, .12f), 55)) g.FillPath(gb, icon);
                Rectangle gloss = new Rectangle(ir.X, ir.Y, ir.Width, ir.Height / 2);
                // The gloss fades from alpha 46 to 0 over the top half, clipped to the rounded
                // square. Its brush rectangle reaches one pixel beyond the gloss above and below.
                // The previous clip is put back afterwards.
                using (GraphicsPath glossPath = GraphicTools.Rounded(ir, iconRadius)) { using Region oldClip = g.Clip; g.SetClip(glossPath); using (LinearGradientBrush lb = new LinearGradientBrush(new Rectangle(gloss.X,gloss.Y-1,gloss.Width,gloss.Height+2), Color.FromArgb(46,255,255,255), Color.FromArgb(0,255,255,255), 90)) g.FillRectangle(lb, gloss); g.Clip = oldClip; }
                // The glyph is drawn 60% of the square's size in white, with the ink passed as the
                // hole colour.
                int glyph = (int)(iconSize * .60f); DrawLargeIcon(g, new Rectangle(ir.X + (iconSize-glyph)/2, ir.Y + (iconSize-glyph)/2, glyph, glyph), styleKey, Color.White, ink);
            }

            // The arrow circle's diameter is 42×scale clamped to 34–52. Scale 2 gives 84, clamped
            // to 52. The circle sits against the card's right edge and is centred vertically.
            int ab = Math.Max(34, Math.Min(52, (int)(42 * dpiScale))); int ax = card.Right - Math.Max(14, (int)(24 * dpiScale)) - ab, ay = card.Top + (card.Height - ab) / 2;
            using (SolidBrush b = new SolidBrush(hovered ? Theme.Blue : Theme.BlueSoft)) g.FillEllipse(b, ax, ay, ab, ab);
            // The chevron centre is shifted right by 3% of the diameter, and its three points form
            // a right-pointing arrow.
            float cx = ax + ab / 2f + ab * .03f, cy = ay + ab / 2f;
            using (Pen p = new Pen(hovered ? Color.White : Theme.Navy, Math.Max(2.6f, 2.8f * dpiScale)) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round }) g.DrawLines(p, new[] { new PointF(cx - ab * .09f, cy - ab*.17f), new PointF(cx + ab*.08f, cy), new PointF(cx - ab*.09f, cy + ab*.17f) });

            // The text column runs from a gap after the icon to before the arrow, minus the label
            // width when the label is shown. It is never narrower than 80 px, even if that
            // overlaps the arrow.
            int tx = ir.Right + Math.Max(16, (int)(22 * dpiScale));
            bool showOpen = card.Width > (int)(570 * dpiScale);
            int openWidth = showOpen ? (int)(89 * dpiScale) : 0;
            int rightLimit = ax - Math.Max(8, (int)(12*dpiScale)) - openWidth;
            int textWidth = Math.Max(80, rightLimit - tx);
            // Cards narrower than 435 px use smaller title and detail sizes. Both sizes are then
            // multiplied by Theme.TextScale.
            float titleSize = (card.Width < 435 ? 19.5f : 23f) * Theme.TextScale, detailSize = (card.Width < 435 ? 13f : 14.5f) * Theme.TextScale;
            int titleHeight = Math.Max(39, (int)(48 * dpiScale * Theme.TextScale)), detailHeight = Math.Max(40, (int)(51 * dpiScale * Theme.TextScale));
            string detail = string.IsNullOrWhiteSpace(RuntimeDetail) ? item.Detail : RuntimeDetail; bool hasDetail = !string.IsNullOrWhiteSpace(detail);
            int combinedHeight = hasDetail ? titleHeight + detailHeight : titleHeight;
            // The title and detail block is centred vertically as a unit, but its top stays at
            // least 8 px below the card top.
            int textTop = card.Top + Math.Max(8, (card.Height - combinedHeight) / 2);
            using (Font t = new Font("Segoe UI Semibold", titleSize, FontStyle.Regular))
                TextRenderer.DrawText(g, item.Name, t, new Rectangle(tx, textTop, textWidth, titleHeight), Theme.Text, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            // The detail box starts 4×scale above the title's bottom edge and fills down to the
            // card bottom, with a minimum height of 25. It wraps words and ends with an ellipsis
            // on overflow.
            if (hasDetail) using (Font d = new Font("Segoe UI", detailSize, FontStyle.Regular))
                TextRenderer.DrawText(g, detail, d, new Rectangle(tx, textTop + titleHeight - Math.Max(1, (int)(4 * dpiScale)), textWidth, Math.Max(25, card.Bottom - textTop - titleHeight - (int)(8 * dpiScale))), Theme.Muted, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak);
            // The label is right-aligned in a box just left of the arrow circle and shares the
            // circle's vertical bounds.
            if (showOpen) using (Font open = new Font("Segoe UI Semibold", 12 * Theme.TextScale)) TextRenderer.DrawText(g, "Otevřít", open, new Rectangle(ax - openWidth - Math.Max(3, (int)(6*dpiScale)), ay, openWidth, ab), Theme.Navy, TextFormatFlags.NoPrefix | TextFormatFlags.Right | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
        }
        /// <summary>
        /// Glyphs are authored in an 80×80 coordinate space. The transform scales them uniformly by
        /// the smaller side and centres them in rect. Because the pen is scaled too, the 6.4 stroke
        /// width shrinks or grows with the glyph. A 63×63 rect gives s = 0.7875. Save and Restore
        /// undo the transform for the caller. Keys with no case, including "web", get the default
        /// circle-and-lines glyph.
        /// </summary>
        internal static void DrawLargeIcon(Graphics g, Rectangle rect, string style, Color color, Color hole)
        {
            GraphicsState state = g.Save();
            float s = Math.Min(rect.Width / 80f, rect.Height / 80f);
            g.TranslateTransform(rect.X + (rect.Width - 80 * s) / 2f, rect.Y + (rect.Height - 80 * s) / 2f); g.ScaleTransform(s, s);
            using (Pen p = new Pen(color, 6.4f) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
            {
                switch (style)
                {
                    case "broadcast": GraphicTools.DrawRoundedRectangleCompat(g, p, new Rectangle(8, 16, 64, 46), 8); using (SolidBrush b = new SolidBrush(color)) g.FillPolygon(b, new[] { new Point(34, 27), new Point(34, 52), new Point(54, 40) }); g.DrawLine(p, 28, 71, 52, 71); break;
                    case "radio": GraphicTools.DrawRoundedRectangleCompat(g, p, new Rectangle(9, 22, 63, 45), 6); g.DrawLine(p, 18, 22, 51, 10); g.DrawLine(p, 21, 37, 48, 37); g.DrawLine(p, 21, 47, 43, 47); g.DrawEllipse(p, 52, 40, 11, 11); break;
                    case "games": GraphicTools.DrawRoundedRectangleCompat(g, p, new Rectangle(12, 12, 56, 56), 8); g.DrawLine(p, 25, 20, 25, 58); g.DrawLine(p, 42, 20, 42, 58); g.DrawLine(p, 18, 31, 61, 31); g.DrawLine(p, 18, 49, 61, 49); break;
                    case "whatsapp": g.DrawArc(p, 11, 10, 58, 58, 40, 300); g.DrawLines(p, new[] { new Point(19, 58), new Point(13, 71), new Point(30, 66) }); g.DrawLines(p, new[] { new Point(28, 29), new Point(36, 43), new Point(48, 51), new Point(56, 47) }); break;
                    case "facebook": g.DrawLine(p, 44, 70, 44, 20); g.DrawLine(p, 28, 39, 58, 39); g.DrawArc(p, 40, 11, 24, 19, 180, 110); break;
                    case "health": GraphicTools.DrawRoundedRectangleCompat(g, p, new Rectangle(13, 13, 54, 54), 9); g.DrawLine(p, 40, 25, 40, 55); g.DrawLine(p, 25, 40, 55, 40); break;
                    case "parcel": g.DrawLines(p, new[] { new Point(10,25), new Point(40,12), new Point(70,25), new Point(70,60), new Point(40,73), new Point(10,60), new Point(10,25) }); g.DrawLine(p, 10, 25, 40, 40); g.DrawLine(p, 70, 25, 40, 40); g.DrawLine(p, 40, 40, 40, 73); break;
                    case "delivery": GraphicTools.DrawRoundedRectangleCompat(g, p, new Rectangle(13, 24, 54, 37), 5); g.DrawLine(p, 25, 24, 25, 60); g.DrawLine(p, 45, 24, 45, 60); g.DrawLine(p, 13, 43, 66, 43); g.DrawLine(p, 34, 13, 47, 13); break;
                    case "weather": g.DrawEllipse(p, 16, 12, 32, 32); g.DrawLine(p, 32, 3, 32, 9); g.DrawLine(p, 8, 28, 13, 28); g.DrawLine(p, 50, 9, 54, 5); g.DrawLine(p, 8, 10, 13, 15); g.DrawArc(p, 12, 45, 29, 26, 155, 205); g.DrawArc(p, 28, 35, 35, 34, 195, 175); g.DrawArc(p, 49, 46, 23, 22, 190, 175); g.DrawLine(p, 18, 67, 63, 67); break;
                    case "news": GraphicTools.DrawRoundedRectangleCompat(g, p, new Rectangle(12, 9, 57, 63), 4); g.DrawLine(p, 22, 23, 58, 23); g.DrawLine(p, 22, 37, 58, 37); g.DrawLine(p, 22, 52, 58, 52); g.DrawLine(p, 22, 63, 45, 63); break;
                    case "map": g.DrawLines(p, new[] { new Point(9,22), new Point(28,11), new Point(51,22), new Point(70,11), new Point(70,58), new Point(51,70), new Point(28,58), new Point(9,70), new Point(9,22) }); g.DrawLine(p, 28, 11, 28, 58); g.DrawLine(p, 51, 22, 51, 70); break;
                    case "transport": GraphicTools.DrawRoundedRectangleCompat(g, p, new Rectangle(17, 13, 47, 49), 7); g.DrawLine(p, 21, 39, 60, 39); g.DrawEllipse(p, 26, 48, 7, 7); g.DrawEllipse(p, 49, 48, 7, 7); g.DrawLine(p, 27, 66, 27, 72); g.DrawLine(p, 54, 66, 54, 72); break;
                    case "recipe": g.DrawEllipse(p, 10, 13, 61, 61); g.DrawArc(p, 23, 27, 35, 30, 0, 180); g.DrawLine(p, 25, 52, 56, 52); break;
                    case "mail": GraphicTools.DrawRoundedRectangleCompat(g, p, new Rectangle(8, 19, 64, 42), 5); g.DrawLines(p, new[] { new Point(10,23), new Point(40,45), new Point(70,23) }); break;
                    // The "video" glyph is filled rather than stroked: a rounded body plus a side
                    // polygon.
                    case "video": using (SolidBrush b = new SolidBrush(color)) { GraphicTools.FillRoundedRectangleCompat(g, b, new Rectangle(5, 19, 47, 43), 7); Point[] poly = { new Point(55,30),new Point(75,19),new Point(75,61),new Point(55,50)}; g.FillPolygon(b, poly);} break;
                    case "photos": GraphicTools.DrawRoundedRectangleCompat(g, p, new Rectangle(7, 11, 65, 57), 7); using (SolidBrush b = new SolidBrush(color)) { g.FillEllipse(b, 49, 23, 12, 12); g.FillPolygon(b, new[] { new Point(14,61),new Point(32,38),new Point(41,48),new Point(49,42),new Point(67,63)}); } break;
                    case "documents": g.DrawLines(p, new[] { new Point(18, 8), new Point(51, 8), new Point(65, 24), new Point(65, 70), new Point(18, 70), new Point(18, 8) }); g.DrawLines(p, new[] { new Point(51, 10), new Point(51, 24), new Point(64, 24) }); g.DrawLine(p, 29, 43, 55, 43); g.DrawLine(p, 29, 56, 48, 56); break;
                    case "folder": g.DrawLines(p, new[] { new Point(9,22), new Point(34,22), new Point(40,28), new Point(71,28), new Point(71,63), new Point(9,63), new Point(9,22) }); break;
                    // Only this case uses hole. A disc in that colour covers the crossing of the
                    // thick lines, and a thinner ring is then drawn around it.
                    case "help": using (Pen hp=new Pen(color,9.8f)) { g.DrawEllipse(hp,12,12,56,56); g.DrawLine(hp,26,26,54,54); g.DrawLine(hp,54,26,26,54);} using (SolidBrush b=new SolidBrush(hole)) g.FillEllipse(b,30,30,20,20); using (Pen q=new Pen(color,4.5f)) g.DrawEllipse(q,30,30,20,20); break;
                    case "app": GraphicTools.DrawRoundedRectangleCompat(g, p, new Rectangle(8, 13, 64, 45), 5); g.DrawLine(p, 40, 59, 40, 68); g.DrawLine(p, 26, 70, 54, 70); break;
                    default: g.DrawEllipse(p,10,10,60,60); g.DrawEllipse(p,27,10,26,60); g.DrawLine(p,10,40,70,40); g.DrawArc(p,14,23,53,32,12,155); break;
                }
            }
            g.Restore(state);
        }

        /// <summary>
        /// The icon and image are released only on explicit disposal.
        /// </summary>
        protected override void Dispose(bool disposing) { if (disposing && associatedIcon != null) associatedIcon.Dispose(); if (disposing && customImage != null) customImage.Dispose(); base.Dispose(disposing); }
        /// <summary>
        /// Every hover and focus change repaints the control, because its appearance depends on
        /// those states.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e) { hovered = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { hovered = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnGotFocus(EventArgs e) { Invalidate(); base.OnGotFocus(e); }
        protected override void OnLostFocus(EventArgs e) { Invalidate(); base.OnLostFocus(e); }
        /// <summary>
        /// TileInvoked fires after base.OnClick, so ordinary Click handlers run first.
        /// </summary>
        protected override void OnClick(EventArgs e) { base.OnClick(e); if (TileInvoked != null) TileInvoked(this, EventArgs.Empty); }
        /// <summary>
        /// Enter and Space are marked handled and sent through OnClick. Keyboard activation
        /// therefore raises both Click and TileInvoked, just as a mouse click does.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e) { if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Space) { e.Handled = true; OnClick(EventArgs.Empty); } base.OnKeyDown(e); }
    }

    /// <summary>
    /// Ties a preset tile to the category it is listed under. ToString returns the tile's text.
    /// </summary>
    internal sealed class SeniorPreset
    {
        public readonly string Category;
        public readonly TileItem Tile;
        public SeniorPreset(string category, string name, string detail, string kind, string target)
        {
            Category = category;
            // The tile is built from the name, detail, kind and target. The category is kept only
            // on the preset.
            Tile = new TileItem(name, detail, kind, target);
        }
        public override string ToString() { return Tile.ToString(); }
    }
}
