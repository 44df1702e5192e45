/*
 * An animated progress bar that renders into an off-screen bitmap and moves its fill toward the
 * target with acceleration and braking. TimerStart creates a thread-pool timer that first fires
 * after 100 ms and then every 25 ms, and DrawWrapper marshals each tick onto the UI thread. Draw
 * then advances the animation, repaints the bitmap and copies it to the screen, while OnPaint only
 * copies the existing bitmap. CurrentValue and MaxValue set the target, which CurrentPosition maps
 * to pixels along the width or height. With IsClosing set, the first frame that finds the fill on
 * its target stops the timer and raises Closing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;

namespace Valmebex.CommonStuff
{
    /// <summary>
    /// Summary description for ValmebexProgressBar.
    /// </summary>
    public class ValmebexProgressBar : System.Windows.Forms.UserControl
    {
        #region Fields

        /// <summary>
        /// Timer period in milliseconds between animation frames.
        /// </summary>
        private const int TICK_DURATION = 25;

        private float m_CurrentValue = 0;
        private float m_MaxValue = 100;

        /// <summary>
        /// Fill length in pixels currently drawn; it chases CurrentPosition one step per frame.
        /// </summary>
        private float m_AnimatedPosition;
        /// <summary>
        /// Signed pixels moved per frame: positive grows the fill, negative shrinks it.
        /// </summary>
        private float m_TickDistance;
        /// <summary>
        /// Change in m_TickDistance per frame, and the braking step GetStoppingDistance assumes.
        /// </summary>
        private float m_Acceleration = 0.1f;

        /// <summary>
        /// Client-sized image that Draw renders into and OnPaint copies; Resize replaces it.
        /// </summary>
        private Bitmap m_BufferImage;
        
        private DateTime m_OldFrameTime = new DateTime();
        private bool m_IsClosing;
        /// <summary>
        /// Set once the fill has settled on the target so DoAnimation stops moving it; each
        /// CurrentValue set clears it.
        /// </summary>
        private bool m_IsIdle;
        private System.Threading.Timer m_AnimationTimer;

        private Color m_GradientHigh = new Color();
        private Color m_GradientLow = new Color();

        #endregion

        /// <summary>
        /// Raised from Draw once IsClosing is set and the fill is within 0.1 pixel of the target,
        /// just after the timer is parked.
        /// </summary>
        public delegate void ClosingDelegate();
        public event ClosingDelegate Closing;

        public enum eOrientation { Vertical, Horizontal };
        enum eDirection { Increasing, Decreasing };

        /// <summary>
        /// m_GoalDirection is where the target lies; m_TrueDirection is the sign of the current
        /// motion. The two differ while the fill brakes or overshoots.
        /// </summary>
        private eDirection m_GoalDirection;
        private eDirection m_TrueDirection;
        private eOrientation m_Orientation;

        private Color[] m_Colors = new Color[5];
        public Color[] Colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        public eOrientation Orientation
        {
            get { return m_Orientation; }
            set { m_Orientation = value; }
        }

        public float Acceleration
        {
            get { return m_Acceleration; }
            set { m_Acceleration = value; }
        }

        private System.ComponentModel.IContainer components;

        public ValmebexProgressBar()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Hides the inherited DesignMode and instead tests whether the running process is named
        /// "devenv". When true, OnPaint draws directly and the fill jumps to the target without
        /// animating.
        /// </summary>
        public bool DesignMode
        {
            get
            {
                return Process.GetCurrentProcess().ProcessName == "devenv";
            }
        }

        /// <summary>
        /// Clamps to between 0 and MaxValue, e.g. 150 with max 100 stores 100 and -5 stores 0, and
        /// clears m_IsIdle so the next frame moves again.
        /// </summary>
        public float CurrentValue
        {
            get { return m_CurrentValue; }
            set
            {
                m_CurrentValue = value;
                if (m_CurrentValue > m_MaxValue)
                {
                    m_CurrentValue = m_MaxValue;
                }
                if (m_CurrentValue < 0)
                {
                    m_CurrentValue = 0;
                }
                m_IsIdle = false;
            }
        }

        private float CurrentPosition
        {
            get
            {
                // Example: value 25 of max 100 on a 360-pixel-wide horizontal bar gives 25 percent
                // and 90 pixels.
                float selectedPercent = m_CurrentValue / m_MaxValue * 100;

                if (m_Orientation == eOrientation.Horizontal)
                {
                    return (this.ClientRectangle.Width / 100f) * selectedPercent;
                }
                else
                {
                    return (this.ClientRectangle.Height / 100f) * selectedPercent;
                }
            }
        }

        /// <summary>
        /// Lowering the maximum pulls CurrentValue down with it; unlike CurrentValue, this setter
        /// leaves m_IsIdle as it is.
        /// </summary>
        public float MaxValue
        {
            get
            {
                return m_MaxValue;
            }
            set
            {
                m_MaxValue = value;
                if (m_CurrentValue > m_MaxValue)
                {
                    m_CurrentValue = m_MaxValue;
                }
            }
        }

        private float MaxPosition
        {
            get
            {
                if (m_Orientation == eOrientation.Horizontal)
                {
                    return this.ClientRectangle.Width;
                }
                else
                {
                    return this.ClientRectangle.Height;
                }
            }
        }

        /// <summary>
        /// The fill always starts at pixel 0 of its axis.
        /// </summary>
        private float MinPosition
        {
            get
            {
                return 0;
            }
        }
  
        public Color GradientHigh
        {
            get { return m_GradientHigh; }
            set { m_GradientHigh = value; }
        }

        public Color GradientLow
        {
            get { return m_GradientLow; }
            set { m_GradientLow = value; }
        }

        public bool IsClosing
        {
            get { return m_IsClosing; }
            set { m_IsClosing = value; }
        }

        #region Overrides

        /// <summary>
        /// Outside design mode no drawing happens here; a missing buffer is created blank, so a
        /// paint that comes before any Draw shows an empty bar.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (DesignMode)
            {
                Draw();
                return;
            }

            if (m_BufferImage == null)
            {
                m_BufferImage = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height);
            }
            e.Graphics.DrawImageUnscaled(m_BufferImage, new Point(0, 0));
        }

        /// <summary>
        /// Left empty so the background is not erased under the buffer copy, which would flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        #endregion

        #region Drawing

        delegate void DrawWrapperDelegate(Object a_Object);

        /// <summary>
        /// Timer callback. On a pool thread it queues itself onto the UI thread with BeginInvoke
        /// and returns at once, so Draw runs on the UI thread. The object argument is ignored.
        /// </summary>
        private void DrawWrapper(Object a_Object)
        {
            if (InvokeRequired)
            {
                DrawWrapperDelegate wrapperDelegate = new DrawWrapperDelegate(DrawWrapper);
                Object[] parameterArray = new Object[] { null };
                this.BeginInvoke(wrapperDelegate, parameterArray);
            }
            else
            {
                Draw();
            }
        }

        /// <summary>
        /// Called per timer tick, on resize and for design-mode paints.
        /// </summary>
        private void Draw()
        {
            // Once the fill has reached the target while closing, the timer stops and Closing
            // fires instead of drawing a frame. Nor is a frame drawn while a minimized form
            // leaves no client area.
            if (Math.Abs(m_AnimatedPosition - CurrentPosition) <= .1 && m_IsClosing)
            {
                TimerStop();
                Closing();
            }
            else if (this.ClientRectangle.Width > 0 && this.ClientRectangle.Height > 0)
            {
                lock (this)
                {
                    if (DesignMode)
                    {
                        // In design mode the fill jumps straight to the target.
                        m_AnimatedPosition = CurrentPosition;
                    }
                    else
                    {
                        DoAnimation();
                    }

                    if (m_BufferImage == null)
                    {
                        m_BufferImage = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height);
                    }

                    Graphics bufferGraphics = null;

                    bufferGraphics = Graphics.FromImage(m_BufferImage);
                    // Each frame starts from white, then the background bands and the fill go over
                    // it.
                    bufferGraphics.FillRectangle(Brushes.White, this.ClientRectangle);

                    RectangleF gradientRectangle = this.ClientRectangle;

                    DrawBackgroundGradient(bufferGraphics);

                    // The fill uses alpha 150 of 255 so the background bands show through it.
                    int alpha = 150;
                    Brush currentValueBrush;
                    if (m_Orientation == eOrientation.Horizontal)
                    {
                        // The brush spans the whole client area while only the fill rectangle is
                        // painted, so each pixel keeps its color as the fill grows.
                        currentValueBrush = new LinearGradientBrush(gradientRectangle, Color.FromArgb(alpha, GradientLow), Color.FromArgb(alpha, GradientHigh), LinearGradientMode.Horizontal);

                    }
                    else
                    {
                        // Vertical bars run from the high color at the top to the low color at the
                        // bottom.
                        currentValueBrush = new LinearGradientBrush(gradientRectangle, Color.FromArgb(alpha, GradientHigh), Color.FromArgb(alpha, GradientLow), LinearGradientMode.Vertical);
                    }


                    Point offsetLineStart = new Point();
                    Point offsetLineEnd = new Point();
                    float offset = 1;

                    switch (m_Orientation)
                    {
                        case eOrientation.Horizontal:
                            // Horizontal fill grows from the left edge; a faint one-pixel line
                            // marks its right end.
                            gradientRectangle.Width = m_AnimatedPosition;
                            offsetLineStart = new Point(Convert.ToInt32(gradientRectangle.Width - offset), 0);
                            offsetLineEnd = new Point(Convert.ToInt32(gradientRectangle.Width - offset), Convert.ToInt32(gradientRectangle.Height));
                            break;
                        case eOrientation.Vertical:
                            // Vertical fill grows upward: the rectangle is moved down so its
                            // bottom stays on the client bottom. Example: height 100 and fill 30
                            // put its top at y 70 and the edge line at y 71.
                            gradientRectangle.Height = m_AnimatedPosition;
                            gradientRectangle.Offset(0, this.ClientRectangle.Height - gradientRectangle.Height);
                            offsetLineStart = new Point(0, Convert.ToInt32(this.ClientRectangle.Height - gradientRectangle.Height + offset));
                            offsetLineEnd = new Point(Convert.ToInt32(gradientRectangle.Width), Convert.ToInt32(this.ClientRectangle.Height - gradientRectangle.Height + offset));
                            break;
                    }

                    bufferGraphics.FillRectangle(currentValueBrush, gradientRectangle);

                    Pen offsetLinePen = new Pen(Color.FromArgb(40, Color.Black), offset);
                    bufferGraphics.DrawLine(offsetLinePen, offsetLineStart, offsetLineEnd);

                    // Drawing straight to the screen shows the frame without waiting for a paint
                    // message.
                    Graphics panelGraphics = this.CreateGraphics();
                    panelGraphics.CompositingMode = CompositingMode.SourceOver;
                    panelGraphics.DrawImage(m_BufferImage, new Point(0, 0));

                    panelGraphics.Dispose();
                    offsetLinePen.Dispose();
                    currentValueBrush.Dispose();
                    bufferGraphics.Dispose();
                }
            }
        }

        private void DrawDebugInfo(Graphics bufferGraphics, RectangleF rectangle)
        {
            Pen debugPen = new Pen(Color.FromArgb(30, Color.Black), 3);
            switch (m_Orientation)
            {
                case eOrientation.Horizontal:
                    bufferGraphics.DrawLine(debugPen, new Point(Convert.ToInt32(CurrentPosition), 0), new Point(Convert.ToInt32(CurrentPosition), Convert.ToInt32(rectangle.Height)));
                    break;
                case eOrientation.Vertical:
                    bufferGraphics.DrawLine(debugPen, new Point(0, Convert.ToInt32(this.ClientRectangle.Height - CurrentPosition)), new Point(Convert.ToInt32(rectangle.Width), Convert.ToInt32(this.ClientRectangle.Height - CurrentPosition)));
                    break;
            }
            Brush text = new SolidBrush(Color.Black);
            bufferGraphics.DrawString(string.Format("{0}%", Math.Truncate((CurrentPosition / MaxPosition) * 100)),
                                      new Font(FontFamily.GenericSansSerif, 8),
                                      text,
                                      1,
                                      3);
        }

        /// <summary>
        /// Splits the area 70 to 30 across the bar's thickness: the larger band shades from dark
        /// gray to white, the smaller from white back to dark gray. Example: a 22-pixel-high
        /// horizontal bar gets a 15-pixel band and a 7-pixel band, since 22 times 0.7 is 15.4 and
        /// rounds to 15.
        /// </summary>
        private void DrawBackgroundGradient(Graphics bufferGraphics)
        {
            Rectangle fullRectangle;
            Rectangle bottomHalfRectangle;

            Brush fullGradient;
            Brush bottomHalfGradient;

            if (m_Orientation == eOrientation.Horizontal)
            {
                fullRectangle = new Rectangle(0, 0, this.ClientRectangle.Width, Convert.ToInt32(this.ClientRectangle.Height * 0.7));
                bottomHalfRectangle = new Rectangle(0, fullRectangle.Height, this.ClientRectangle.Width, Convert.ToInt32(this.ClientRectangle.Height - fullRectangle.Height));

                fullGradient = new LinearGradientBrush(fullRectangle,
                                                                Color.DarkGray,
                                                                Color.White,
                                                                LinearGradientMode.Vertical);
                bottomHalfGradient = new LinearGradientBrush(bottomHalfRectangle,
                                                                Color.White,
                                                                Color.DarkGray,
                                                                LinearGradientMode.Vertical);
            }
            else
            {
                fullRectangle = new Rectangle(0, 0, Convert.ToInt32(this.ClientRectangle.Width * 0.7), this.ClientRectangle.Height);
                bottomHalfRectangle = new Rectangle(fullRectangle.Width, 0, Convert.ToInt32(this.ClientRectangle.Width - fullRectangle.Width), this.ClientRectangle.Height);

                fullGradient = new LinearGradientBrush(fullRectangle,
                                                                Color.DarkGray,
                                                                Color.White,
                                                                LinearGradientMode.Horizontal);
                bottomHalfGradient = new LinearGradientBrush(bottomHalfRectangle,
                                                                Color.White,
                                                                Color.DarkGray,
                                                                LinearGradientMode.Horizontal);
            }

            // Trims one pixel off the top of the second band in both orientations, after its brush
            // was built; the white cleared into the buffer shows there.
            bottomHalfRectangle.Y += 1;
            bottomHalfRectangle.Height -= 1;

            bufferGraphics.FillRectangle(fullGradient, fullRectangle);
            bufferGraphics.FillRectangle(bottomHalfGradient, bottomHalfRectangle);

            fullGradient.Dispose();
            bottomHalfGradient.Dispose();
        }

        #endregion

        #region Animation

        /// <summary>
        /// One frame step: refresh the goal direction, adjust speed, move, and at either end clamp
        /// the position and zero the speed.
        /// </summary>
        private void DoAnimation()
        {
            CheckDirection();
            if (!m_IsIdle)
            {
                ApplyAccelaration();
                m_AnimatedPosition += m_TickDistance;

                if (m_AnimatedPosition > MaxPosition)
                {
                    m_AnimatedPosition = MaxPosition;
                    m_TickDistance = 0;
                }

                if (m_AnimatedPosition < MinPosition)
                {
                    m_AnimatedPosition = MinPosition;
                    m_TickDistance = 0;
                }
            }

            // Goes idle once the gap to the target is within 0.1 pixel and the signed step is at
            // most 0.1; DoAnimation then stops moving the fill until CurrentValue is set again.
            if ((Math.Abs(m_AnimatedPosition - CurrentPosition) <= .1) && m_TickDistance <= .1)
            {
                m_IsIdle = true;
                m_TickDistance = 0;
            }
        }

        private float GetNextBoundary()
        {
            switch (m_TrueDirection)
            {
                case eDirection.Increasing:
                    if (CurrentPosition < this.ClientRectangle.Width && CurrentPosition > m_AnimatedPosition)
                    {
                        return CurrentPosition;
                    }
                    else
                    {
                        return this.ClientRectangle.Width;
                    }
                case eDirection.Decreasing:
                    if (CurrentPosition > 0 && CurrentPosition < m_AnimatedPosition)
                    {
                        return CurrentPosition;
                    }
                    else
                    {
                        return this.ClientRectangle.Width;
                    }
                default:
                    return 0;
            }
        }

        private TimeSpan GetDelta()
        {
            DateTime currentTime = DateTime.Now;
            TimeSpan delta = currentTime - m_OldFrameTime;
            m_OldFrameTime = DateTime.Now;
            return delta;
        }

        private float GetDeltaAcceleration()
        {
            return m_Acceleration * (GetDelta().Milliseconds) / 100;
        }

        /// <summary>
        /// Sums the steps left if speed drops by m_Acceleration each frame until it stops. Example:
        /// speed 0.35 with acceleration 0.1 gives 0.35 + 0.25 + 0.15 + 0.05 = 0.8 pixels.
        /// </summary>
        private float GetStoppingDistance()
        {
            float stoppingDistance = 0;
            float absoluteTickDistance = Math.Abs(m_TickDistance);
            while (absoluteTickDistance > 0)
            {
                stoppingDistance += absoluteTickDistance;
                absoluteTickDistance -= m_Acceleration;
            }
            return stoppingDistance;
        }

        /// <summary>
        /// Distance ahead in the current direction of motion: to the target if it lies ahead and
        /// inside the bar, otherwise to the far end or the start. Example on a 300-pixel bar moving
        /// up from 40: target 100 gives 60, target 20 gives the 260 left to the end.
        /// </summary>
        private float DistanceToBoundary()
        {
            switch (m_TrueDirection)
            {
                case eDirection.Increasing:
                    if (CurrentPosition < MaxPosition && CurrentPosition > m_AnimatedPosition)
                    {
                        return Math.Abs(m_AnimatedPosition - CurrentPosition);
                    }
                    else
                    {
                        return Math.Abs(m_AnimatedPosition - MaxPosition);
                    }
                case eDirection.Decreasing:
                    if (CurrentPosition > MinPosition && CurrentPosition < m_AnimatedPosition)
                    {
                        return Math.Abs(m_AnimatedPosition - CurrentPosition);
                    }
                    else
                    {
                        return Math.Abs(m_AnimatedPosition - MinPosition);
                    }
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Brakes against the current motion once the stopping distance reaches the distance ahead,
        /// otherwise speeds up toward the target. Example with acceleration 0.1, fill at 0 and
        /// target at 90: speed grows 0.1, 0.2 and onward until the summed stopping distance covers
        /// the remaining gap, then shrinks back toward zero.
        /// </summary>
        private void ApplyAccelaration()
        {
            if (GetStoppingDistance() >= DistanceToBoundary())
            {
                switch (m_TrueDirection)
                {
                    case eDirection.Increasing:
                        m_TickDistance -= m_Acceleration;
                        break;
                    case eDirection.Decreasing:
                        m_TickDistance += m_Acceleration;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (m_GoalDirection)
                {
                    case eDirection.Increasing:
                        m_TickDistance += m_Acceleration;
                        break;
                    case eDirection.Decreasing:
                        m_TickDistance -= m_Acceleration;
                        break;
                    default:
                        break;
                }
            }

            // Direction of motion follows the sign of the new speed; zero counts as increasing.
            if (m_TickDistance < 0)
            {
                m_TrueDirection = eDirection.Decreasing;
            }
            else
            {
                m_TrueDirection = eDirection.Increasing;
            }
        }

        /// <summary>
        /// Leaves m_GoalDirection unchanged when the fill is exactly on the target.
        /// </summary>
        private void CheckDirection()
        {
            if (m_AnimatedPosition < CurrentPosition)
            {
                m_GoalDirection = eDirection.Increasing;
            }
            if (m_AnimatedPosition > CurrentPosition)
            {
                m_GoalDirection = eDirection.Decreasing;
            }
        }

        #endregion

        /// <summary>
        /// Each call creates a new timer and stores it in m_AnimationTimer; the first tick comes
        /// after 100 ms, then one every TICK_DURATION ms.
        /// </summary>
        public void TimerStart()
        {
            m_AnimationTimer = new System.Threading.Timer(new TimerCallback(DrawWrapper));
            m_AnimationTimer.Change(100, TICK_DURATION);
        }

        /// <summary>
        /// Parks the timer without disposing it; TimerStart must have run first, since
        /// m_AnimationTimer is null until then.
        /// </summary>
        public void TimerStop()
        {
            m_AnimationTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        #region WindowsFormDesigner Code

        /// <summary>
        /// Disposes the animation timer along with the designer components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
                if (m_AnimationTimer != null)
                    m_AnimationTimer.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Hooks Resize so the buffer follows the control's size; the single border sits inside the
        /// 361 by 22 size and shrinks the client area.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Name = "ValmebexProgressBar";
            this.Size = new System.Drawing.Size(361, 22);
            this.Resize += new System.EventHandler(this.ValmebexProgressBar_Resize);
            this.ResumeLayout(false);

        }

        #endregion

        #endregion

        private void ValmebexProgressBar_Resize(object sender, System.EventArgs e)
        {
            // A new buffer matches the new client size. It is drawn at once and invalidated so
            // OnPaint copies it. A minimized form leaves no client area to make a buffer for.
            if (this.ClientRectangle.Width <= 0 || this.ClientRectangle.Height <= 0) return;
            m_BufferImage = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height);
            Draw();
            this.Invalidate();
        }
    }
}
