using System;
using System.Drawing;
using System.Windows.Forms;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Numerics
{
    /// <summary>
    /// Window that draws a vector: an arrow in the plane for 2 components, an arrow among
    /// three projected axes for 3 components, a bar per component otherwise. The component
    /// values are written beside.
    /// </summary>
    public class VectorRendererPanel : System.Windows.Forms.Form
    {
        private const int Border = 30;
        private IVector data;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="data">The vector to draw.</param>
        public VectorRendererPanel(IVector data)
        {
            this.data = data;
            // an unlinked Input gives no vector: the window then stays empty
            Text = data == null ? "No vector" : data.ToString();
            BackColor = Color.White;
            ClientSize = new Size(320, 320);
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }

        /// <summary>
        /// Draws the vector.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (data == null)
                return;
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // the largest component fills the half of the smaller side
            double max = 0;
            for (int i = 0; i < data.Length; i++)
                max = Math.Max(max, Math.Abs(data[i]));
            if (max == 0)
                max = 1;
            Point o = new Point(ClientSize.Width / 2, ClientSize.Height / 2);
            double scale = (Math.Min(ClientSize.Width, ClientSize.Height) / 2 - Border) / max;

            if (data.Length == 2)
            {
                DrawAxis(g, o, 1, 0, "x");
                DrawAxis(g, o, 0, -1, "y");
                DrawArrow(g, o, new PointF((float)(o.X + data[0] * scale), (float)(o.Y - data[1] * scale)));
            }
            else if (data.Length == 3)
            {
                // oblique projection: x to the right, y up, z to the lower left (half length)
                scale /= 1 + Math.Sqrt(0.125);
                DrawAxis(g, o, 1, 0, "x");
                DrawAxis(g, o, 0, -1, "y");
                DrawAxis(g, o, -Math.Sqrt(0.5), Math.Sqrt(0.5), "z");
                double zx = -data[2] * scale * Math.Sqrt(0.125), zy = data[2] * scale * Math.Sqrt(0.125);
                DrawArrow(g, o, new PointF((float)(o.X + data[0] * scale + zx), (float)(o.Y - data[1] * scale + zy)));
            }
            else
            {
                // one horizontal bar per component, the zero line in the middle
                float h = (float)(ClientSize.Height - 2 * Border) / Math.Max(data.Length, 1);
                g.DrawLine(Pens.Gray, o.X, Border, o.X, ClientSize.Height - Border);
                for (int i = 0; i < data.Length; i++)
                {
                    float w = (float)(data[i] * scale);
                    float top = Border + i * h + h * 0.1f;
                    g.FillRectangle(Brushes.RoyalBlue, Math.Min(o.X, o.X + w), top, Math.Abs(w), h * 0.8f);
                    // the value stands on the other side of the zero line
                    StringFormat format = new StringFormat();
                    format.Alignment = w >= 0 ? StringAlignment.Far : StringAlignment.Near;
                    RectangleF place = w >= 0 ? new RectangleF(0, top, o.X - 2, h * 0.8f)
                        : new RectangleF(o.X + 2, top, ClientSize.Width - o.X - 2, h * 0.8f);
                    g.DrawString(data[i].ToString(Globals.nfi), Font, Brushes.Black, place, format);
                }
            }
        }

        /// <summary>
        /// Draws an axis from the origin in the direction (dx, dy), named at its end.
        /// </summary>
        private void DrawAxis(Graphics g, Point o, double dx, double dy, string name)
        {
            float len = Math.Min(ClientSize.Width, ClientSize.Height) / 2 - Border / 2;
            PointF end = new PointF((float)(o.X + dx * len), (float)(o.Y + dy * len));
            g.DrawLine(Pens.Gray, o, end);
            g.DrawString(name, Font, Brushes.Gray, end);
        }

        /// <summary>
        /// Draws the vector's arrow from the origin to the tip, with its values beside the tip.
        /// </summary>
        private void DrawArrow(Graphics g, Point o, PointF tip)
        {
            using (Pen pen = new Pen(Color.RoyalBlue, 2))
                g.DrawLine(pen, o, tip);
            double dx = tip.X - o.X, dy = tip.Y - o.Y, len = Math.Sqrt(dx * dx + dy * dy);
            if (len > 0)
            {
                dx /= len;
                dy /= len;
                g.FillPolygon(Brushes.RoyalBlue, new PointF[] {
                    tip,
                    new PointF((float)(tip.X - 10 * dx - 5 * dy), (float)(tip.Y - 10 * dy + 5 * dx)),
                    new PointF((float)(tip.X - 10 * dx + 5 * dy), (float)(tip.Y - 10 * dy - 5 * dx)) });
            }
            string text = "[";
            for (int i = 0; i < data.Length; i++)
                text += (i > 0 ? "; " : "") + data[i].ToString(Globals.nfi);
            g.DrawString(text + "]", Font, Brushes.Black, tip);
        }
    }
}
