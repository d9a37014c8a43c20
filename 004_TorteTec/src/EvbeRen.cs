/*
 * A skinned progress bar control that paints itself from bitmaps in a skin folder: one background
 * image and twenty foreground frames. Each image is drawn in three slices: 3-pixel end caps kept
 * at their width and a 9-column middle stretched between them. A frame timer steps through the
 * foreground frames so the fill keeps animating. In Normal style the fill width is the value's
 * share of Minimum..Maximum. In Marquee style a timer moves a fixed-width bar across the control,
 * using the value field as its position.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;


namespace TorteTec
{
    /// <summary>
    /// Normal fills by value. In Marquee the Value setter and PerformStep are ignored and the bar
    /// slides on its own.
    /// </summary>
    public enum EvbeRenStyle
    {
        Normal,
        Marquee
    }
    public class EvbeRen : UserControl
    {
        /// <summary>
        /// Milliseconds between marquee position updates.
        /// </summary>
        private const int m_iMarqueeUpdateInterval = 45;

        /// <summary>
        /// Pixel width of the sliding marquee bar, including its two 3-pixel caps.
        /// </summary>
        private const float m_flMarqueeBarWidth = 50.0f;
        /// <summary>
        /// In Normal style m_value stays within m_minimum..m_maximum; in Marquee it is a position
        /// in percent of the control width and runs past 100 before wrapping.
        /// </summary>
        private int m_minimum, m_value, m_maximum = 100, m_step = 5;
        private EvbeRenStyle m_style;
        /// <summary>
        /// Static, so the first constructed instance fills it and every later instance reuses the
        /// same folder.
        /// </summary>
        private static string m_skinDir;
        private Bitmap m_imgBg;

        /// <summary>
        /// Index of the foreground frame being drawn, 0 up to one less than the frame count.
        /// </summary>
        private int m_frame;

        private Timer m_hFrameTimer;
        private Timer m_hMarqueeTimer;

        private System.ComponentModel.IContainer components;

        private List<Bitmap> m_lstImgFg = new List<Bitmap>();

        public EvbeRen()
        {
            InitializeComponent();

            // These three styles together give buffered, fully owner-drawn painting, which matters
            // because the timers repaint many times a second.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.UserPaint, true);

            if (string.IsNullOrEmpty(m_skinDir))
            {
                m_skinDir = System.IO.Path.Combine(Application.StartupPath, "Skins", "BelnoZa");
            }

            // Bitmap throws here if a skin file is missing, so construction fails without its
            // skin.
            m_imgBg = new Bitmap(System.IO.Path.Combine(m_skinDir, "ProgressBarBg.bmp"));
            // Frame names are two digits: 1 to 9 are zero-padded (Fg01..Fg09), then Fg10..Fg19 and
            // Fg20, giving 20 frames in order.
            for (int i = 1; i <= 9; ++i)
            {
                m_lstImgFg.Add(new Bitmap(System.IO.Path.Combine(m_skinDir, "ProgressBarFg0" + i + ".bmp")));
            }
            for (int i = 10; i <= 19; ++i)
            {
                m_lstImgFg.Add(new Bitmap(System.IO.Path.Combine(m_skinDir, "ProgressBarFg" + i + ".bmp")));
            }
            m_lstImgFg.Add(new Bitmap(System.IO.Path.Combine(m_skinDir, "ProgressBarFg20.bmp")));

            // Runs for the control's whole life in both styles, so the Normal fill animates too.
            m_hFrameTimer = new Timer();
            m_hFrameTimer.Tick += new EventHandler(m_hFrameTimer_Tick);
            m_hFrameTimer.Interval = 75;
            m_hFrameTimer.Start();
        }

        /// <summary>
        /// The slices are stretched to the client size, so a resize needs a full repaint.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics gfx = e.Graphics;
            DrawBackground(gfx);
            if (m_style == EvbeRenStyle.Normal)
            {
                // The fill is the value's share of the range; min 0, max 200, value 50 gives 0.25,
                // so a 300 px control fills 75 px. An empty range (Maximum equal to Minimum) fills
                // nothing.
                float flPer = m_maximum == m_minimum ? 0.0f : ((float)m_value - m_minimum) / (m_maximum - m_minimum);
                Rectangle rc = this.ClientRectangle;
                rc.Width = (int)(rc.Width * flPer);
                // The middle 9 source columns are stretched across the filled width; the caps
                // drawn next cover its ends.
                gfx.DrawImage(
                    m_lstImgFg[m_frame],
                    rc,
                    new Rectangle(3, 0, 9, 18),
                    GraphicsUnit.Pixel);
                // The left cap takes source columns 0 to 2.
                gfx.DrawImage(
                    m_lstImgFg[m_frame],
                    new Rectangle(0, 0, 3, rc.Height),
                    new Rectangle(0, 0, rc.Width >= 3 ? 3 : rc.Width, 18),
                    GraphicsUnit.Pixel);
                // Under 3 px wide, the right cap takes only the rightmost source columns, drawn
                // from x 0; width 1 reads column 14 alone.
                gfx.DrawImage(
                    m_lstImgFg[m_frame],
                    new Rectangle(rc.Width >= 3 ? rc.Width - 3 : 0, 0, rc.Width >= 3 ? 3 : rc.Width, rc.Height),
                    new Rectangle(12 + (rc.Width >= 3 ? 0 : (3 - rc.Width)), 0, rc.Width >= 3 ? 3 : rc.Width, 18),
                    GraphicsUnit.Pixel);
            }
            else
            {
                // The value, read as a percent of the width, marks the bar's right edge; width 200
                // and value 30 give 60, so the bar spans x 10 to 60.
                float flPer = (this.ClientRectangle.Width * (m_value / 100.0f));
                RectangleF rc = new RectangleF(flPer - m_flMarqueeBarWidth, 0.0f, m_flMarqueeBarWidth, this.ClientRectangle.Height);

                gfx.DrawImage(
                    m_lstImgFg[m_frame],
                    rc,
                    new RectangleF(3.0f, 0.0f, 9.0f, 18.0f),
                    GraphicsUnit.Pixel);
                gfx.DrawImage(
                    m_lstImgFg[m_frame],
                    new RectangleF(rc.X, rc.Y, 3.0f, rc.Height),
                    new RectangleF(0.0f, 0.0f, 3.0f, 18.0f),
                    GraphicsUnit.Pixel);
                gfx.DrawImage(
                    m_lstImgFg[m_frame],
                    new RectangleF(rc.X + m_flMarqueeBarWidth - 3.0f, rc.Y, 3.0f, rc.Height),
                    new RectangleF(12.0f, 0.0f, 3.0f, 18.0f),
                    GraphicsUnit.Pixel);
            }
        }
        
        /// <summary>
        /// The middle slice is stretched over the whole client area first, then the caps are drawn
        /// over both ends at their own 3-pixel width.
        /// </summary>
        private void DrawBackground(Graphics gfx)
        {
            gfx.DrawImage(m_imgBg,
                this.ClientRectangle,
                new Rectangle(3, 0, 9, 18),
                GraphicsUnit.Pixel);
            gfx.DrawImage(m_imgBg,
                new Rectangle(0, 0, 3, this.ClientRectangle.Height),
                new Rectangle(0, 0, 3, 18),
                GraphicsUnit.Pixel);
            gfx.DrawImage(m_imgBg,
                new Rectangle(this.ClientRectangle.Width - 3, 0, 3, this.ClientRectangle.Height),
                new Rectangle(12, 0, 3, 18),
                GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Clamped to at least 0 and at most Maximum, and Value is pulled up to it. With Maximum
        /// 100, setting -5 stores 0; setting 150 stores 100 and raises Value to 100.
        /// </summary>
        public int Minimum
        {
            get
            {
                return m_minimum;
            }
            set
            {
                m_minimum = value;
                if (m_minimum < 0)
                {
                    m_minimum = 0;
                }
                if (m_minimum > m_maximum)
                {
                    m_minimum = m_maximum;
                }
                if (m_value < m_minimum)
                {
                    m_value = m_minimum;
                }
                this.Invalidate();
            }
        }

        /// <summary>
        /// Cannot go below Minimum, and Value is lowered to fit a smaller range.
        /// </summary>
        public int Maximum
        {
            get
            {
                return m_maximum;
            }
            set
            {
                m_maximum = value;
                if (m_maximum < m_minimum)
                {
                    m_maximum = m_minimum;
                }
                if (m_value > m_maximum)
                {
                    m_value = m_maximum;
                }
                this.Invalidate();
            }
        }

        /// <summary>
        /// Clamped into Minimum..Maximum. Assignments are ignored in Marquee style so they cannot
        /// disturb the slide position.
        /// </summary>
        public int Value
        {
            get
            {
                return m_value;
            }
            set
            {
                if (m_style == EvbeRenStyle.Marquee)
                {
                    return;
                }
                m_value = value;
                if (m_value < m_minimum)
                {
                    m_value = m_minimum;
                }
                if (m_value > m_maximum)
                {
                    m_value = m_maximum;
                }
                this.Invalidate();
            }
        }

        /// <summary>
        /// Not validated. PerformStep adds it to Value, and each marquee tick adds it as percent of
        /// the width.
        /// </summary>
        public int Step
        {
            get
            {
                return m_step;
            }
            set
            {
                m_step = value;
            }
        }

        /// <summary>
        /// Goes through the Value setter, so repeated steps stop at Maximum.
        /// </summary>
        public void PerformStep()
        {
            if (m_style == EvbeRenStyle.Marquee)
            {
                return;
            }
            this.Value += this.Step;
        }

        /// <summary>
        /// The marquee timer is created on the first switch to Marquee and reused afterwards.
        /// Switching to Marquee keeps m_value, so the bar starts from the current value's position.
        /// </summary>
        public EvbeRenStyle Style
        {
            get
            {
                return m_style;
            }
            set
            {
                if (m_style == value)
                {
                    return;
                }
                m_style = value;
                if (m_style == EvbeRenStyle.Normal)
                {
                    m_hMarqueeTimer.Stop();
                    // The marquee's slide position is no value of the range: the bar starts empty.
                    m_value = m_minimum;
                    this.Invalidate();
                    return;
                }
                if (null == m_hMarqueeTimer)
                {
                    m_hMarqueeTimer = new Timer();
                    m_hMarqueeTimer.Tick += new EventHandler(m_hMarqueeTimer_Tick);
                    m_hMarqueeTimer.Interval = m_iMarqueeUpdateInterval;
                }
                m_hMarqueeTimer.Start();
            }
        }

        /// <summary>
        /// The bar wraps to 0 once its left edge passes the right edge. With width 200 and step 5,
        /// value 125 gives x 200 (kept) and 130 gives x 210, so it resets after 130. At 0 the bar
        /// sits fully left of view and slides back in.
        /// </summary>
        private void m_hMarqueeTimer_Tick(object sender, EventArgs e)
        {
            m_value += m_step;
            float flPer = (this.ClientRectangle.Width * (m_value / 100.0f));
            float x = flPer - m_flMarqueeBarWidth;
            if (x > this.ClientRectangle.Width)
            {
                m_value = 0;
            }
            this.Invalidate();
        }

        /// <summary>
        /// Wraps after the last frame so the animation loops.
        /// </summary>
        private void m_hFrameTimer_Tick(object sender, EventArgs e)
        {
            ++m_frame;
            if (m_frame >= m_lstImgFg.Count)
            {
                m_frame = 0;
            }
            this.Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // Timers are stopped and disposed before the bitmaps they cause to be drawn are
            // released. The frame list is then cleared of the disposed bitmaps.
            if (disposing)
            {
                if (null != m_hFrameTimer)
                {
                    if (m_hFrameTimer.Enabled)
                    {
                        m_hFrameTimer.Stop();
                    }
                    m_hFrameTimer.Dispose();
                }

                if (null != m_hMarqueeTimer)
                {
                    if (m_hMarqueeTimer.Enabled)
                    {
                        m_hMarqueeTimer.Stop();
                    }
                    m_hMarqueeTimer.Dispose();
                }

                if (null != m_imgBg)
                {
                    m_imgBg.Dispose();
                }
                if (m_lstImgFg.Count >= 0)
                {
                    foreach (Bitmap i in m_lstImgFg)
                    {
                        i.Dispose();
                    }
                    m_lstImgFg.Clear();
                }
            }

            // base要刚好在最后调用，否则会出现dispose后绘制异常  
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the container that Dispose releases, and sets font-based auto-scaling.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

    }
}
