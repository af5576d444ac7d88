/*
 * Drives two user-interface controls on a shown Form. A fader is worked through its protected
 * keyboard and mouse handlers, and its ValueChanged and ValueChangeFinished events go into one
 * list, so their order and count can be checked against the clamped values. A filename edit shows
 * the full path while focused and a shortened one otherwise, and that shortened text is measured
 * in the control's own font.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EvvaTo;
using Xunit;

namespace Tests
{
    public class EvvaToTests
    {
        // Gives the tests the user's keys and mouse through the control's own handlers.
        class Fader : AVFader
        {
            /// <summary>
            /// Calls the protected handler directly, so the key reaches the control as if typed
            /// while it has focus.
            /// </summary>
            public void Key(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
            /// <summary>
            /// One press at (20, 60), one move by dy pixels (negative is upward) and a release at
            /// the moved point, so the control sees a single drag of dy.
            /// </summary>
            public void Drag(int dy)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 20, 60, 0));
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, 20, 60 + dy, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 20, 60 + dy, 0));
            }
        }

        [Fact]
        public void FaderKeysAndDragStayWithinLimitsAndRaiseEvents()
        {
            using (Form form = new Form())
            {
                Fader fader = new Fader { Size = new Size(56, 120), Minimum = 10, Maximum = 90, Value = 89 };
                form.Controls.Add(fader);
                form.Show();
                fader.Refresh();  // the first paint sizes the scale the drag works on
                List<string> events = new List<string>();
                fader.ValueChanged += s => events.Add("changed " + ((AVFader)s).Value);
                fader.ValueChangeFinished += s => events.Add("finished");

                fader.Key(Keys.Up);        // 89 -> 90
                fader.Key(Keys.Right);     // at Maximum: no change
                fader.Value = 15;
                // Drops whatever the Up, Right and direct Value assignment raised, so only the two
                // keys below are checked.
                events.Clear();
                fader.Key(Keys.PageDown);  // 15 - 10 clamped to 10
                fader.Key(Keys.Down);      // at Minimum: no change
                // PageDown gives one change and one finish, and Down at Minimum still adds a
                // finish but no change.
                Assert.Equal(new[] { "changed 10", "finished", "finished" }, events);

                events.Clear();
                fader.Drag(-10);
                // A 10-pixel upward drag lands strictly between the limits and is not clamped to
                // either one.
                Assert.InRange(fader.Value, 10.5, 89.5);
                Assert.Equal(new[] { "changed " + fader.Value, "finished" }, events);
                // Upward drags raise the value; 500 pixels overshoots the scale and clamps at
                // Maximum, and the downward drag clamps at Minimum.
                fader.Drag(-500);
                Assert.Equal(90, fader.Value);
                fader.Drag(500);
                Assert.Equal(10, fader.Value);
                events.Clear();
                fader.Drag(0);
                // A drag without movement still ends with a finish but raises no change.
                Assert.Equal(new[] { "finished" }, events);
            }
        }

        [Fact]
        public void FilenameEditShowsFullPathWhileFocusedAndShortenedPathThatFitsOtherwise()
        {
            const string path = "/home/user/experiments/2024-03-12/slice 4/hippocampus CA1 recording.xml";
            using (Form form = new Form { ClientSize = new Size(400, 100) })
            {
                Button other = new Button();
                BRANELORFilenameEdit edit = new BRANELORFilenameEdit { Width = 220, Top = 40 };
                form.Controls.Add(other);
                form.Controls.Add(edit);
                form.Show();
                edit.Filename = path;
                AssertShortenedAndFits(edit, "/hippocampus CA1 recording.xml");

                Assert.True(edit.Focus());
                Assert.Equal(path, edit.Text);
                edit.Text = "/data/recordings/2024/march/slice 7/session 2.xml";
                // Leaving the control takes the typed text as the new Filename and shortens it
                // again.
                other.Focus();
                Assert.Equal("/data/recordings/2024/march/slice 7/session 2.xml", edit.Filename);
                AssertShortenedAndFits(edit, "/session 2.xml");

                string narrow = edit.Text;
                edit.Width = 300;
                // A wider control leaves room for more of the path, so the shortened text grows.
                Assert.True(edit.Text.Length > narrow.Length);
                edit.Filename = "/data/a.xml";
                // A path that fits is shown unchanged, without "...".
                Assert.Equal("/data/a.xml", edit.Text);
            }
        }

        /// <summary>
        /// Checks for "...", for the kept tail of the path, and that the text, measured in the
        /// control's font, fits the client width less 2 pixels; the text itself is the failure
        /// message.
        /// </summary>
        static void AssertShortenedAndFits(BRANELORFilenameEdit edit, string end)
        {
            Assert.Contains("...", edit.Text);
            Assert.EndsWith(end, edit.Text);
            using (Graphics g = edit.CreateGraphics())
                Assert.True(g.MeasureString(edit.Text, edit.Font).Width <= edit.ClientSize.Width - 2, edit.Text);
        }
    }
}
