/*
 * Plays the Windows Forms balloon game in-process. PlayedForm subclasses Form1 so tests can call
 * its protected paint, key and mouse handlers directly and read private state by reflection:
 * topBalloon, the index of the balloon to burst next, and the static centre and radius arrays.
 * Each test builds a fresh 792×566 form, and Dispose releases it afterwards. A game starts with
 * Enter or a mode click followed by a paint, and each burst moves topBalloon down from 34 until it
 * reaches −1.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Balloons.Tests
{
    /// <summary>Form1 as Main runs it, with the protected input and paint calls open to the tests.</summary>
    public class PlayedForm : Form1
    {
        /// <summary>
        /// Covers private static and instance members, since the game's fields are read from
        /// outside the class.
        /// </summary>
        const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        public int XBalloon => (int)typeof(Form1).GetField("topBalloon", Any).GetValue(this);
        /// <summary>
        /// GetValue(null) is used because both arrays are static and shared by every Form1; i runs
        /// from 0 to 34.
        /// </summary>
        public Point Center(int i) => ((Point[])typeof(Form1).GetField("pBaloonCenter", Any).GetValue(null))[i];
        public int Radius(int i) => ((int[])typeof(Form1).GetField("pBalloonRadius", Any).GetValue(null))[i];
        public string TimeText => Controls["Time"].Text;

        /// <summary>
        /// Paints once through a graphics object of the form, calling OnPaint the way a paint event
        /// would.
        /// </summary>
        public void PaintNow() { using (var g = CreateGraphics()) OnPaint(new PaintEventArgs(g, ClientRectangle)); }
        public void Key(Keys key) => OnKeyDown(new KeyEventArgs(key));
        public void NewGame() { Key(Keys.Enter); PaintNow(); }
        public void ClickAt(Point p) => OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
        public void DoubleClickAt(Point p) => OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, p.X, p.Y, 0));
        public void Drag(Point from, Point to)
        {
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
            OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
            OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));
        }

        /// <summary>Clicks a mode picture, closing the instructions box the game shows.</summary>
        public void PickMode(string picture)
        {
            // A Windows Forms timer ticks on the UI message loop, so it can close the
            // "INSTRUCTIONS" box while InvokeOnClick has not yet returned. The timer is disposed
            // once the click returns.
            var closer = new Timer { Interval = 200 };
            closer.Tick += (s, e) => { foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.Text == "INSTRUCTIONS").ToList()) f.Close(); };
            closer.Start();
            InvokeOnClick(Controls[picture], EventArgs.Empty);
            closer.Dispose();
        }
    }

    public class Form1Tests : IDisposable
    {
        readonly PlayedForm form = new PlayedForm { WindowState = FormWindowState.Normal, ClientSize = new Size(792, 566) };

        public void Dispose() => form.Dispose();

        [Fact]
        public void StartShowsTitleInstructionsAndThreeModePictures()
        {
            Assert.Equal("Balloons by B.Elrotra", form.Text);
            Assert.Contains("Enter", form.Controls["PressEnter"].Text);
            foreach (var name in new[] { "m_Smiley", "m_Smiley2", "RubberBand" })
                Assert.NotNull(((PictureBox)form.Controls[name]).Image);
        }

        [Fact]
        public void PickingAModeHidesTheOtherPicturesAndStartsAGame()
        {
            form.Show();
            form.PickMode("m_Smiley2");
            Assert.False(form.Controls["m_Smiley"].Visible);
            Assert.False(form.Controls["RubberBand"].Visible);
            // After a mode pick and one paint, the target is balloon 34.
            form.PaintNow();
            Assert.Equal(34, form.XBalloon);
        }

        [Fact]
        public void NewGamePutsEveryBalloonInsideTheWindow()
        {
            form.NewGame();
            Assert.Equal(34, form.XBalloon);
            // There are 35 balloons. Each radius must be at least 30, and each balloon's bounding
            // square must lie inside the client area.
            for (int i = 0; i < 35; i++)
            {
                int r = form.Radius(i);
                Assert.True(r >= 30 && form.ClientRectangle.Contains(new Rectangle(form.Center(i).X - r, form.Center(i).Y - r, 2 * r, 2 * r)), $"balloon {i}");
            }
        }

        [Fact]
        public void ClickOnTheXBalloonBurstsItAndMarksTheNext()
        {
            form.NewGame();
            var x = form.Center(34);
            form.ClickAt(x);
            // A burst balloon's centre becomes (−1, −1) and the target moves to index 33.
            Assert.Equal(new Point(-1, -1), form.Center(34));
            Assert.Equal(33, form.XBalloon);
        }

        [Fact]
        public void ClickOutsideTheXBalloonBurstsNothing()
        {
            form.NewGame();
            var x = form.Center(34);
            // One pixel right of the edge lies outside the circle, so nothing bursts.
            form.ClickAt(new Point(x.X + form.Radius(34) + 1, x.Y));
            Assert.Equal(34, form.XBalloon);
        }

        [Fact]
        public void DoubleClickBurstsOnlyInDoubleClickMode()
        {
            form.Show();
            form.PickMode("m_Smiley2");
            form.PaintNow();
            // In double-click mode a single click on the centre does nothing, while a double click
            // bursts the balloon.
            form.ClickAt(form.Center(34));
            Assert.Equal(34, form.XBalloon);
            form.DoubleClickAt(form.Center(34));
            Assert.Equal(33, form.XBalloon);
        }

        [Fact]
        public void RubberBandAroundTheXBalloonBurstsIt()
        {
            form.Show();
            form.PickMode("RubberBand");
            form.PaintNow();
            Point c = form.Center(34);
            int r = form.Radius(34);
            // This band starts inside the balloon, so it does not enclose it. The next band runs
            // from the lower-right to the upper-left corner of its bounding square and encloses it
            // exactly; a backwards drag still counts.
            form.Drag(new Point(c.X + r / 2, c.Y), new Point(c.X + r + 2, c.Y + r + 2));
            Assert.Equal(34, form.XBalloon);
            form.Drag(new Point(c.X + r, c.Y + r), new Point(c.X - r, c.Y - r));
            Assert.Equal(33, form.XBalloon);
        }

        [Fact]
        public void SpaceBurstsAndTheLastBurstStopsTheClockOnce()
        {
            form.NewGame();
            // Bursting 34 balloons leaves one and shows "999" in Time. The 35th burst sets
            // topBalloon to −1 and Time to "0".
            for (int i = 0; i < 34; i++)
                form.Key(Keys.Space);
            Assert.Equal("999", form.TimeText);
            form.Key(Keys.Space);
            Assert.Equal(-1, form.XBalloon);
            Assert.Equal("0", form.TimeText);
            // Once the text is overwritten, another Space must leave it alone, so the clock is
            // stopped only once.
            form.Controls["Time"].Text = "stopped";
            form.Key(Keys.Space);
            Assert.Equal("stopped", form.TimeText);
        }

        [Fact]
        public void ResizingKeepsTheBalloonsInsideTheWindow()
        {
            form.NewGame();
            // Shrinking the window to 300×250 must move every balloon back inside the smaller
            // client area.
            form.ClientSize = new Size(300, 250);
            for (int i = 0; i < 35; i++)
            {
                int r = form.Radius(i);
                Assert.True(form.ClientRectangle.Contains(new Rectangle(form.Center(i).X - r, form.Center(i).Y - r, 2 * r, 2 * r)), $"balloon {i}");
            }
        }
    }
}
