/*
 * A balloon-bursting timing game on a Windows form. Each round places 35 circles of random
 * position, size and color, and the player bursts them one by one, always the highest-indexed one
 * still up, which is drawn on top with an X. Clicking one of three pictures picks how to burst it:
 * a single click, a double click, or a rubber-band box dragged around it. Space bursts the marked
 * balloon in any mode. Enter only sets flags and invalidates, and the next Paint places every
 * balloon in the current client area. Balloon state sits in parallel static arrays indexed 0 to
 * 34, and every burst path ends in Form1_BurstBalloon, which on the last balloon shows the elapsed
 * whole seconds and plays a sound.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Media;
using System.ComponentModel;
using System.Resources;
using System.Reflection;
using System.Threading;

namespace Balloons

{
  public partial class Form1 : System.Windows.Forms.Form
  {
    /// <summary>
    /// UNKNOWN is the mode before any picture is clicked; single clicks burst balloons in it just
    /// as in SINGLECLICK.
    /// </summary>
    enum MODES {UNKNOWN,SINGLECLICK,DOUBLECLICK,RUBBERBAND} //Ways to point to Balloons

    /// <summary>
    /// Set by Form1_NewGame; the next Form1_OnPaint places all balloons and clears it.
    /// </summary>
    bool       firstime;    // Used to initialize game on first open
    /// <summary>
    /// Stays true until the last balloon of a round bursts, so the end time, label and sound happen
    /// once per round.
    /// </summary>
    bool       firsttada;
    bool       firstballoonpopped;
    bool       mouseflag;
    MODES      ProgramMode;


    private System.Windows.Forms.Label PressEnter;     // Label with 'Press Enter' text
    private System.Windows.Forms.PictureBox m_Smiley;  // Instructions
    static DateTime pTimeStart = new DateTime();      // Start Time
    static DateTime pTimeEnd = new DateTime();        // End Time
    private System.Windows.Forms.Label Time;
    private System.Windows.Forms.PictureBox m_Smiley2;  // Instructions



    /// <summary>
    /// Parallel arrays by balloon index. A center of (-1,-1) marks a balloon as burst or not yet
    /// placed, and Form1_IsUp looks only at the center.
    /// </summary>
    static int[] pBalloonRadius = new int[35]; // Balloon Radii
    static Point[] pBaloonCenter  = new Point[35]; // Balloon Centers
    static Color[] pBaloonColor   = new Color[35]; // Balloon Colors
    static Random pRand = new Random();           // Random # Generator for Balloon Params

    private System.Media.SoundPlayer pBurst;
    private System.Windows.Forms.PictureBox RubberBand;
    private System.Windows.Forms.PictureBox ZoomX;
    private System.Media.SoundPlayer pSmiley;

    /// <summary>
    /// Rubber-band anchor, kept in screen coordinates.
    /// </summary>
    Point         startPoint         = new Point(0,0);
    /// <summary>
    /// Last band drawn, in screen coordinates, with a negative width or height when dragged up or
    /// left.
    /// </summary>
    Rectangle     RubberRect         = new Rectangle();


    Point         ZoomStart;
    Point         ZoomEnd;

    /// <summary>
    /// Index of the balloon to burst next, the highest one still up, or -1 once all are burst; it
    /// stays 0 until the first round is painted.
    /// </summary>
    int           topBalloon;

    private System.ComponentModel.Container components = null;


    bool          isDrag     = false;



    public Form1()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
      DoubleBuffered = true;

      firstime       = false;
      firsttada      = true;
      ProgramMode    = MODES.UNKNOWN;
      firstballoonpopped = false;

      // Values indicating we have not chosen a balloon

      for(int i=0;i<35;i++)
      {
	pBaloonCenter[i] = new Point(-1,-1);
      }
      isDrag = false;

      //
      //Add Sounds
      //
      ResourceManager rm = new ResourceManager("Balloons.waves",Assembly.GetExecutingAssembly());
      pBurst = new SoundPlayer(rm.GetStream("sbounce"));
      pSmiley = new SoundPlayer(rm.GetStream("tada"));
      // Load reads the wave data now, so the first Play does not wait for it.
      pBurst.Load();
      pSmiley.Load();
  } //Form1





  protected override void Dispose (bool disposing)
  {
    if (disposing && (components != null))
	{
	  components.Dispose();
	}
    base.Dispose(disposing);
  } //Dispose


#region Windows Form Designer generated code
/// <summary>
/// Required method for Designer support - do not modify
/// the contents of this method with the code editor.
/// </summary>
private void InitializeComponent()
{
	System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
	this.PressEnter = new System.Windows.Forms.Label();
	this.m_Smiley = new System.Windows.Forms.PictureBox();
	this.Time = new System.Windows.Forms.Label();
	this.m_Smiley2 = new System.Windows.Forms.PictureBox();
	this.RubberBand = new System.Windows.Forms.PictureBox();
	this.ZoomX = new System.Windows.Forms.PictureBox();
	((System.ComponentModel.ISupportInitialize)(this.m_Smiley)).BeginInit();
	((System.ComponentModel.ISupportInitialize)(this.m_Smiley2)).BeginInit();
	((System.ComponentModel.ISupportInitialize)(this.RubberBand)).BeginInit();
	((System.ComponentModel.ISupportInitialize)(this.ZoomX)).BeginInit();
	this.SuspendLayout();
	// 
	// PressEnter
	// 
	this.PressEnter.AutoSize = true;
	this.PressEnter.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
	this.PressEnter.ForeColor = System.Drawing.Color.Transparent;
	this.PressEnter.Location = new System.Drawing.Point(12, 9);
	this.PressEnter.MinimumSize = new System.Drawing.Size(100, 70);
	this.PressEnter.Name = "PressEnter";
	this.PressEnter.Size = new System.Drawing.Size(408, 160);
	this.PressEnter.TabIndex = 0;
	this.PressEnter.Text = resources.GetString("PressEnter.Text");
	// 
	// m_Smiley
	// 
	this.m_Smiley.Anchor = System.Windows.Forms.AnchorStyles.None;
	this.m_Smiley.BackColor = System.Drawing.Color.Transparent;
	this.m_Smiley.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
	this.m_Smiley.Image = ((System.Drawing.Image)(resources.GetObject("m_Smiley.Image")));
	this.m_Smiley.Location = new System.Drawing.Point(1, 183);
	this.m_Smiley.Name = "m_Smiley";
	this.m_Smiley.Size = new System.Drawing.Size(200, 200);
	this.m_Smiley.TabIndex = 2;
	this.m_Smiley.TabStop = false;
	this.m_Smiley.Click += new System.EventHandler(this.m_Smiley_Click);
	// 
	// Time
	// 
	this.Time.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
	this.Time.AutoSize = true;
	this.Time.Font = new System.Drawing.Font("Microsoft Sans Serif", 72F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
	this.Time.ForeColor = System.Drawing.Color.White;
	this.Time.Location = new System.Drawing.Point(581, 449);
	this.Time.Name = "Time";
	this.Time.Size = new System.Drawing.Size(207, 108);
	this.Time.TabIndex = 1;
	this.Time.Text = "999";
	this.Time.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
	// 
	// m_Smiley2
	// 
	this.m_Smiley2.Anchor = System.Windows.Forms.AnchorStyles.None;
	this.m_Smiley2.BackColor = System.Drawing.Color.Transparent;
	this.m_Smiley2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
	this.m_Smiley2.Image = ((System.Drawing.Image)(resources.GetObject("m_Smiley2.Image")));
	this.m_Smiley2.Location = new System.Drawing.Point(249, 183);
	this.m_Smiley2.Name = "m_Smiley2";
	this.m_Smiley2.Size = new System.Drawing.Size(300, 200);
	this.m_Smiley2.TabIndex = 4;
	this.m_Smiley2.TabStop = false;
	this.m_Smiley2.Click += new System.EventHandler(this.m_Smiley2_Click);
	// 
	// RubberBand
	// 
	this.RubberBand.Anchor = System.Windows.Forms.AnchorStyles.None;
	this.RubberBand.Image = ((System.Drawing.Image)(resources.GetObject("RubberBand.Image")));
	this.RubberBand.Location = new System.Drawing.Point(597, 183);
	this.RubberBand.Name = "RubberBand";
	this.RubberBand.Size = new System.Drawing.Size(200, 200);
	this.RubberBand.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
	this.RubberBand.TabIndex = 5;
	this.RubberBand.TabStop = false;
	this.RubberBand.Click += new System.EventHandler(this.RubberBand_Click);
	// 
	// ZoomX
	// 
	this.ZoomX.Image = ((System.Drawing.Image)(resources.GetObject("ZoomX.Image")));
	this.ZoomX.Location = new System.Drawing.Point(63, 481);
	this.ZoomX.Name = "ZoomX";
	this.ZoomX.Size = new System.Drawing.Size(50, 50);
	this.ZoomX.TabIndex = 6;
	this.ZoomX.TabStop = false;
	this.ZoomX.Visible = false;
	// 
	// Form1
	// 
	this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
	this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
	this.BackColor = System.Drawing.Color.DarkGreen;
	this.ClientSize = new System.Drawing.Size(792, 566);
	this.Controls.Add(this.ZoomX);
	this.Controls.Add(this.RubberBand);
	this.Controls.Add(this.m_Smiley);
	this.Controls.Add(this.m_Smiley2);
	this.Controls.Add(this.Time);
	this.Controls.Add(this.PressEnter);
	this.ForeColor = System.Drawing.Color.White;
	this.MinimumSize = new System.Drawing.Size(200, 200);
	this.Name = "Form1";
	this.Text = "Balloons by B.Elrotra";
	this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
	this.SizeChanged += new System.EventHandler(this.Form1_OnSizeChg);
	this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form1_OnPaint);
	this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_Keydown);
	this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseClick);
	this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseDoubleClick);
	this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseDown);
	this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseMove);
	this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseUp);
	((System.ComponentModel.ISupportInitialize)(this.m_Smiley)).EndInit();
	((System.ComponentModel.ISupportInitialize)(this.m_Smiley2)).EndInit();
	((System.ComponentModel.ISupportInitialize)(this.RubberBand)).EndInit();
	((System.ComponentModel.ISupportInitialize)(this.ZoomX)).EndInit();
	this.ResumeLayout(false);
	this.PerformLayout();

}
#endregion

Point Form1_GetRandPoint(Rectangle rr)
{

  Point p = new Point();
  Rectangle margin = rr;

  // Points closer than 30 px to an edge are drawn again; for a 792 x 566 area the center lands in
  // x 30..761, y 30..535.
  margin.Inflate(-30,-30);
  if(rr.Right-rr.Left >= 1 && rr.Bottom-rr.Top >= 1)
  {
    do
    {
      p.X = pRand.Next(rr.Right-rr.Left)+rr.Left;        // LLRand
      p.Y = pRand.Next(rr.Bottom-rr.Top)+rr.Top;         // UDRand
    }  while(!margin.Contains(p.X,p.Y));
    return p;
  }
  else
  {
    p.X = 0;
    p.Y = 0;
    return p;
  }
} //GetRandPoint

int Form1_GetRandRadius(Rectangle rr,int x,int y)
{
  int                  r;
  int                  t;
  int                  max;

  if(rr.Right-rr.Left >= 1 && rr.Bottom-rr.Top >= 1)
  {
    do
    {
      max = rr.Bottom-rr.Top-rr.Left;
      // Together these lines give (width + height) / 8: for 792 x 566 that is 1358 / 8 = 169, so r
      // falls in 30..198.
      max = (rr.Right+max)/8;
      r = pRand.Next(max) + 30;
      // Drawing repeats until the points r to the left, right, above and below the center all lie
      // inside; with a center from Form1_GetRandPoint, r = 30 always fits, so the loop ends.
      if(rr.Contains(r+x,y))
      {
	t = -r;
	if(rr.Contains(t+x,y) && rr.Contains(x,r+y) && rr.Contains(x,t+y))
	{
	  break;
	}

      }
    } while (true);
    return r;
  }
  return 0;
} //Form1_GetRandRadius



private void Form1_NewGame( )
{
  // topBalloon is reset by the paint that places the balloons, not here; the Time label keeps the
  // last result until the next round ends.
  firstime  = true;
  firsttada = true;
  firstballoonpopped = false;
  ZoomStart = new Point(0,0);

  Invalidate();
  return;
} //Form1_NewGame


private void Form1_Keydown(object sender, KeyEventArgs e)
{
  switch(e.KeyData)
  {
  case Keys.Space:
				mouseflag = false;
				// Space ignores ProgramMode, and it records the start time after the burst, while
				// the mouse paths call Form1_StartClock before it.
				Form1_BurstBalloon(-1);  // -1    Any balloon will do
				if(!firstballoonpopped)
				{
				  pTimeStart = DateTime.Now;
          firstballoonpopped = true;
				}
				break;
  case Keys.Enter:
				Form1_NewGame();
				break;
  }

  return;
} //Form1_Keydown

private void m_Smiley_Click(object sender, System.EventArgs e)
{
  ProgramMode = MODES.SINGLECLICK;
  m_Smiley2.Hide();
  RubberBand.Hide();
  MessageBox.Show("Using the mouse, click anywhere on the 'X' balloon to burst it.","INSTRUCTIONS");
  Invalidate();

  // Update paints at once, because Sleep blocks the message loop for a second and a plain
  // Invalidate would have to wait.
  Update();
  Thread.Sleep(1000);           // Ensure Instructions Appear before continuing
  Form1_NewGame();
  return;
} //Smiley

private void m_Smiley2_Click(object sender, System.EventArgs e)
{
  ProgramMode = MODES.DOUBLECLICK;
  m_Smiley.Hide();
  RubberBand.Hide();

  MessageBox.Show("Using the mouse, double click anywhere on the 'X' balloon to burst it."
		  ,"INSTRUCTIONS");

  Invalidate();
  Update();                     //Ensure Message Box OUT BEFORE CONTINUING!!!!
  Thread.Sleep(1000);           // Ensure Instructions Appear before continuing
  Form1_NewGame();
  return;
} //m_Smiley2_Click

private void RubberBand_Click(object sender, System.EventArgs e)
{
  ProgramMode = MODES.RUBBERBAND;
  m_Smiley.Hide();
  m_Smiley2.Hide();

  MessageBox.Show("Using the mouse, stretch a Rubber Band Box around the 'X' balloon to burst it."
		  ,"INSTRUCTIONS");

  Invalidate();
  Update();                     //Ensure Message Box OUT BEFORE CONTINUING!!!!
  Thread.Sleep(1000);           // Ensure Instructions Appear before continuing
  Form1_NewGame();
  return;
} //RubberBand_Click

private void Form1_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
{
  // In DOUBLECLICK and RUBBERBAND modes clicks are ignored here; a double click also raises
  // MouseClick, which then does nothing.
  switch (ProgramMode)
  {
  case MODES.SINGLECLICK:
  case MODES.UNKNOWN:
			Form1_ProcessClick(sender, e);
			break;

  }

  return;
} //Form1_MouseClick



private void Form1_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
{
  switch (ProgramMode)
  {
  case MODES.DOUBLECLICK:
			Form1_ProcessClick(sender, e);
			break;
  }

  return;
} //Form1_MouseDoubleClick

private void Form1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
{
  Point       curScreenPoint;                 // current mouse location in screen coords
  if(ProgramMode != MODES.RUBBERBAND) return;

  // Initialize Drag Point
  if(e.Button == MouseButtons.Left)
    isDrag = true;

  Control c = sender as Control;

  // Screen coordinates are used because ControlPaint.DrawReversibleFrame draws on the screen. Only
  // the left button sets isDrag, yet any button moves this anchor.
  curScreenPoint = c.PointToScreen(new Point(e.X, e.Y));

  // Set New Anchor Point
  startPoint     = curScreenPoint;

  return;

} //Form1_MouseDown

private void Form1_MouseMove(object sender, MouseEventArgs e)
{
  Point       curScreenPoint;  // current mouse location in screen coords
  if(ProgramMode != MODES.RUBBERBAND) return;

  curScreenPoint = new Point(e.X,e.Y);

  // The test uses client coordinates; while the pointer is outside the client area, the last band
  // stays on screen unchanged.
  if ( this.ClientRectangle.Contains(curScreenPoint) && isDrag )
  {
    DrawReversibleFrameProc(RubberRect);
    curScreenPoint = this.PointToScreen(curScreenPoint);
    int rx = curScreenPoint.X - startPoint.X;
    int ry = curScreenPoint.Y - startPoint.Y;

    RubberRect = new Rectangle(startPoint.X,startPoint.Y,rx,ry);
    DrawReversibleFrameProc(RubberRect);

  }

  return;
} //Form1_MouseMove

void DrawReversibleFrameProc(Rectangle rr)
{
  Rectangle    r = rr;

  r.Inflate(-2,-2);
  // The second frame, 2 px inside the first, thickens the outline; drawing the same rectangle
  // again erases both, which is how MouseMove removes the old band.
  ControlPaint.DrawReversibleFrame(rr,this.BackColor,FrameStyle.Thick);
  ControlPaint.DrawReversibleFrame(r,this.BackColor,FrameStyle.Thick);
 

} //DrawReversibleFrameProc

void DrawReversibleLineProc(Point start, Point end)
{
  Size offSet;
  //calc offset
  int signX = Math.Sign(end.X - start.X);
  int signY = Math.Sign(end.Y - start.Y);

  // The offset is one pixel against the X direction and along the Y direction: from (0,0) to
  // (10,5) the signs are (1,1), so the second line sits one pixel left and one down.
  offSet = new Size(new Point(-signX,signY));

  Point start2 = Point.Add(start,offSet);
  Point end2   = Point.Add(end,offSet);
  ControlPaint.DrawReversibleLine(start,end,SystemColors.Control);
  ControlPaint.DrawReversibleLine(start2,end2,SystemColors.Control);
}
void ZoomPaint()
{
} //ZoomPaint

void Form1_PlaceBalloon(int i)
{
  // Only the center and radius change, sized to the current client area; the color and index stay.
  Point p = Form1_GetRandPoint(ClientRectangle);

  pBaloonCenter[i]   = p;
  pBalloonRadius[i]  = Form1_GetRandRadius(ClientRectangle,p.X,p.Y);
} //Form1_PlaceBalloon

bool Form1_IsUp(int i)
{
  return i >= 0 && i < 35 && pBaloonCenter[i] != new Point(-1,-1);
} //Form1_IsUp

Rectangle Form1_BalloonRect(int i)
{
  Point p = pBaloonCenter[i];
  int   r = pBalloonRadius[i];

  // Bounding square of the circle: center (100,200) with r 40 gives (60,160,80,80).
  return new Rectangle(p.X-r,p.Y-r,2*r,2*r);
} //Form1_BalloonRect

private void Form1_OnSizeChg(object sender, System.EventArgs e)
{
  if(ClientRectangle.Width < 1 || ClientRectangle.Height < 1) return;

  // Balloons that no longer fit get a new place inside the window
  for(int i=0;i<35;i++)
  {
    // Only live balloons crossing the new edge move; burst ones stay burst.
    if(Form1_IsUp(i) && !ClientRectangle.Contains(Form1_BalloonRect(i)))
      Form1_PlaceBalloon(i);
  }
  Invalidate();
} //Form1_OnSizeChg

private void Form1_OnPaint(object sender, System.Windows.Forms.PaintEventArgs e)
{
  if(firstime)
  {
    for(int i=0;i<35;i++)
    {
      Form1_PlaceBalloon(i);
      pBaloonColor[i] = Color.FromArgb(pRand.Next(256),pRand.Next(256),pRand.Next(256));
    }
    topBalloon = 34;
    firstime   = false;
  }

  // Ascending order draws higher indices over lower ones, so the balloon with the X is painted
  // last and lies over any balloon it overlaps.
  for(int i=0;i<=topBalloon;i++)
  {
    if(!Form1_IsUp(i)) continue;
    Rectangle rr = Form1_BalloonRect(i);
    using(Brush b = new SolidBrush(pBaloonColor[i]))
      e.Graphics.FillEllipse(b,rr);
    e.Graphics.DrawEllipse(Pens.Black,rr);
  }

  // The balloon to burst next carries the X
  if(Form1_IsUp(topBalloon))
  {
    Rectangle rr = Form1_BalloonRect(topBalloon);
    // Shrinking by a quarter on each side keeps the middle half: r 40 gives an 80 px square and a
    // 40 px cross.
    rr.Inflate(-rr.Width/4,-rr.Height/4);
    using(Pen pen = new Pen(Color.Black,4))
    {
      e.Graphics.DrawLine(pen,rr.Left,rr.Top,rr.Right,rr.Bottom);
      e.Graphics.DrawLine(pen,rr.Left,rr.Bottom,rr.Right,rr.Top);
    }
  }
} //Form1_OnPaint

private void Form1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
{
  if(ProgramMode != MODES.RUBBERBAND || !isDrag) return;

  isDrag = false;
  DrawReversibleFrameProc(RubberRect);

  // The band may have been stretched in any direction
  Rectangle band = RectangleToClient(Rectangle.FromLTRB(Math.Min(RubberRect.Left,RubberRect.Right),Math.Min(RubberRect.Top,RubberRect.Bottom),
                                                        Math.Max(RubberRect.Left,RubberRect.Right),Math.Max(RubberRect.Top,RubberRect.Bottom)));
  // Emptied so the next drag's first erase does not draw this band back.
  RubberRect = new Rectangle();

  // The whole bounding square of the marked balloon must lie inside the band; a band around only
  // part of it misses.
  if(Form1_IsUp(topBalloon) && band.Contains(Form1_BalloonRect(topBalloon)))
  {
    mouseflag = true;
    Form1_StartClock();
    Form1_BurstBalloon(topBalloon);
  }
} //Form1_MouseUp

private void Form1_ProcessClick(object sender, System.Windows.Forms.MouseEventArgs e)
{
  if(!Form1_IsUp(topBalloon)) return;

  Point p = pBaloonCenter[topBalloon];
  int   r = pBalloonRadius[topBalloon];
  int   dx = e.X-p.X;
  int   dy = e.Y-p.Y;

  // Hit test without a square root: center (100,100), r 30 and a click at (120,120) give 400 + 400
  // = 800 <= 900, a hit. Only the marked balloon can be hit.
  if(dx*dx+dy*dy <= r*r)
  {
    mouseflag = true;
    Form1_StartClock();
    Form1_BurstBalloon(topBalloon);
  }
} //Form1_ProcessClick

void Form1_StartClock()
{
  if(!firstballoonpopped)
  {
    pTimeStart = DateTime.Now;
    firstballoonpopped = true;
  }
} //Form1_StartClock

private void Form1_BurstBalloon(int n)
{
  if(n == -1) n = topBalloon;       // Any balloon will do: the one on top
  if(!Form1_IsUp(n)) return;

  pBurst.Play();
  // After marking it burst, topBalloon steps down past burst indices to the next live one,
  // reaching -1 after index 0.
  pBaloonCenter[n] = new Point(-1,-1);
  while(topBalloon >= 0 && !Form1_IsUp(topBalloon)) topBalloon--;

  if(topBalloon < 0 && firsttada)   // Last balloon: stop the clock once
  {
    firsttada = false;
    pTimeEnd  = DateTime.Now;
    // Elapsed time is cut to whole seconds: 12.7 s shows as 12.
    Time.Text = ((int)(pTimeEnd - pTimeStart).TotalSeconds).ToString();
    pSmiley.Play();
  }
  Invalidate();
} //Form1_BurstBalloon

}
}
