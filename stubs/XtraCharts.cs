// Stand-in for the DevExpress.XtraCharts chart library, which no registry here serves: a plain
// line chart with only the members RENTERO calls. Each visible series is drawn as a line inside
// the visual ranges of the X and Y axes; ExportToImage writes the same picture to a file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Windows.Forms;

namespace DevExpress.XtraCharts
{
    public class ChartControl : Control
    {
        private int initCount;
        private string drawnState = "";
        private Timer refreshTimer = new Timer();

        public ChartControl()
        {
            Series = new List<Series>();
            Diagram = new XYDiagram();
            BackColor = Color.White;
            DoubleBuffered = true;
            // series, points and ranges are plain values, so a change is seen by polling
            refreshTimer.Interval = 200;
            refreshTimer.Tick += (sender, e) => { if (initCount == 0 && !State().Equals(drawnState)) Invalidate(); };
            refreshTimer.Start();
        }

        public List<Series> Series { get; private set; }

        public Diagram Diagram { get; private set; }

        // points added between BeginInit and EndInit are drawn once, at EndInit
        public void BeginInit()
        {
            initCount++;
        }

        public void EndInit()
        {
            if (initCount > 0) initCount--;
            if (initCount == 0) Invalidate();
        }

        public void ExportToImage(string fileName, ImageFormat format)
        {
            using (Bitmap bitmap = new Bitmap(Math.Max(Width, 1), Math.Max(Height, 1)))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    Draw(g, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                }
                bitmap.Save(fileName, format);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) refreshTimer.Dispose();
            base.Dispose(disposing);
        }

        private string State()
        {
            XYDiagram d = (XYDiagram)Diagram;
            string state = d.AxisX.VisualRange.MinValue + "/" + d.AxisX.VisualRange.MaxValue + "/" + d.AxisY.VisualRange.MinValue + "/" + d.AxisY.VisualRange.MaxValue;
            foreach (Series s in Series)
                state += "/" + s.Visible + s.Points.Count;
            return state;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (initCount == 0) Draw(e.Graphics, ClientRectangle);
        }

        /// <summary>
        /// Only a frame, the Y and X maxima as text and one line per visible series are drawn here,
        /// coloured from the series index; the DevExpress chart also draws axis labels along each
        /// axis, gridlines and a legend.
        /// </summary>
        private void Draw(Graphics g, Rectangle bounds)
        {
            drawnState = State();
            Axis x = ((XYDiagram)Diagram).AxisX;
            Axis y = ((XYDiagram)Diagram).AxisY;
            Rectangle plot = new Rectangle(bounds.X + 40, bounds.Y + 10, Math.Max(bounds.Width - 50, 1), Math.Max(bounds.Height - 30, 1));
            g.Clear(BackColor);
            g.DrawRectangle(Pens.Black, plot);
            g.DrawString(y.VisualRange.MaxValue.ToString(CultureInfo.InvariantCulture), Font, Brushes.Black, bounds.X + 2, plot.Top);
            g.DrawString(x.VisualRange.MaxValue.ToString(CultureInfo.InvariantCulture), Font, Brushes.Black, plot.Right - 30, plot.Bottom + 2);
            double xSpan = Math.Max(x.VisualRange.MaxValue - x.VisualRange.MinValue, 1e-9);
            double ySpan = Math.Max(y.VisualRange.MaxValue - y.VisualRange.MinValue, 1e-9);
            g.SetClip(plot);
            for (int i = 0; i < Series.Count; i++)
            {
                Series s = Series[i];
                if (!s.Visible || s.Points.Count < 2) continue;
                PointF[] line = new PointF[s.Points.Count];
                for (int p = 0; p < line.Length; p++)
                {
                    line[p] = new PointF(
                        (float)(plot.Left + (s.Points[p].Argument - x.VisualRange.MinValue) / xSpan * plot.Width),
                        (float)(plot.Bottom - (s.Points[p].Value - y.VisualRange.MinValue) / ySpan * plot.Height));
                }
                using (Pen pen = new Pen(Color.FromArgb((i * 97) % 200, (i * 57) % 200, (i * 151) % 256)))
                {
                    g.DrawLines(pen, line);
                }
            }
            g.ResetClip();
        }
    }

    public class Series
    {
        public Series(string name)
        {
            Name = name;
            Visible = true;
            Points = new List<SeriesPoint>();
        }

        public string Name { get; set; }

        public bool Visible { get; set; }

        public List<SeriesPoint> Points { get; private set; }
    }

    public class SeriesPoint
    {
        // the value may be an int, float, double or decimal reading
        public SeriesPoint(double argument, object value)
        {
            Argument = argument;
            Value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public double Argument { get; private set; }

        public double Value { get; private set; }
    }

    public abstract class Diagram
    {
    }

    public class XYDiagram : Diagram
    {
        public XYDiagram()
        {
            AxisX = new Axis();
            AxisY = new Axis();
        }

        public Axis AxisX { get; private set; }

        public Axis AxisY { get; private set; }
    }

    public class Axis
    {
        public Axis()
        {
            WholeRange = new Range();
            VisualRange = new Range();
        }

        public Range WholeRange { get; private set; }

        public Range VisualRange { get; private set; }
    }

    public class Range
    {
        public double MinValue { get; set; }

        public double MaxValue { get; set; }
    }
}
