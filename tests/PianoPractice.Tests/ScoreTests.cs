/*
 * Draws a Score into a bitmap and checks pixels at computed places: staff lines, bars and their
 * scaling, where heads, ledgers and sharps land, the colours of earlier, current and pressed
 * chords, names on heads and the corner texts. HistoryRules shows that an Item built with false
 * stays out of History and that History is bounded. Tests run one at a time, each on a new form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Midi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PianoPractice.Tests
{
    /// <summary>
    /// A Score in a Form at the designer size 442x150: step 10, staff lines at y 55 to 95, and the
    /// head centre of column n at x 432 - 36.55 n (the current chord is column 1).
    /// </summary>
    public class ScoreTests
    {
        /// <summary>
        /// From the head-centre formula: 432 - 36.55 = 395.45 for column 1, 432 - 73.1 = 358.9 for
        /// column 2 and 432 - 109.65 = 322.35 for column 3, rounded.
        /// </summary>
        const int Current = 395, Column2 = 359, Column3 = 322;
        static readonly int Black = Color.Black.ToArgb(), Red = Color.Red.ToArgb(), Green = Color.Green.ToArgb();
        static readonly int Grey = Color.FromArgb(142, 143, 144).ToArgb();
        static readonly Chord C = new Chord("C");

        /// <summary>
        /// Dock fill makes the score take the form's client size, so resizing score.Parent later
        /// rescales the drawing.
        /// </summary>
        static Score NewScore(bool names = false)
        {
            var form = new Form { ClientSize = new Size(442, 150) };
            var score = new Score { Dock = DockStyle.Fill, ShowNamesInNotes = names };
            form.Controls.Add(score);
            return score;
        }

        static List<Pitch> Pitches(params int[] numbers) { return numbers.Select(n => new Pitch(n)).ToList(); }

        static Bitmap Draw(Score score)
        {
            var bmp = new Bitmap(score.Width, score.Height);
            score.DrawToBitmap(bmp, new Rectangle(0, 0, score.Width, score.Height));
            return bmp;
        }

        static Bitmap DrawCurrent(params int[] numbers)
        {
            var score = NewScore();
            score.CurrentItem = new Score.Item(Pitches(numbers), C, true);
            return Draw(score);
        }

        static bool Any(Bitmap bmp, Rectangle area, Func<Color, bool> match)
        {
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (match(bmp.GetPixel(x, y))) return true;
            return false;
        }

        static bool Dark(Color c) { return c.R < 100 && c.G < 100 && c.B < 100; }
        /// <summary>
        /// A red channel under 230 counts as ink, so grey or antialiased line pixels still pass.
        /// </summary>
        static bool Lined(Bitmap bmp, int x, int y) { return bmp.GetPixel(x, y).R < 230; }

        [Fact]
        public void StaffIsDrawnAndScaledFromTheHeight()
        {
            var score = NewScore();
            var bmp = Draw(score);
            // At height 150 the step is 10, so the five lines run from 55 to 95 at mid-width x
            // 221, with nothing in the space at 60.
            foreach (int y in new[] { 55, 65, 75, 85, 95 }) Assert.True(Lined(bmp, 221, y), "staff line at " + y);
            Assert.False(Lined(bmp, 221, 60));
            // At y 60 the thick and thin opening bars sit at x 12 and 20, and a closing thin bar
            // at 422.
            Assert.True(Lined(bmp, 12, 60), "thick bar");
            Assert.True(Lined(bmp, 20, 60), "thin bar");
            Assert.True(Lined(bmp, 422, 60), "closing thin bar");

            // Doubling the size doubles every place: step 20, lines from 110 to 190, centre x 442.
            score.Parent.ClientSize = new Size(884, 300);
            bmp = Draw(score);
            foreach (int y in new[] { 110, 130, 150, 170, 190 }) Assert.True(Lined(bmp, 442, y), "staff line at " + y);
            Assert.False(Lined(bmp, 442, 120));
        }

        [Fact]
        public void CurrentChordIsDrawnInBlackAtItsStaffPlaces()
        {
            // Each letter is half a step, 5 px: E4 on the bottom line at 95, C4 two places lower
            // at 105 on a ledger, and C5 at 70, one place above B4's middle line at 75.
            var bmp = DrawCurrent(60, 64, 72);
            Assert.Equal(Black, bmp.GetPixel(Current, 105).ToArgb()); // C4
            Assert.Equal(Black, bmp.GetPixel(Current, 95).ToArgb());  // E4 on the bottom line
            Assert.Equal(Black, bmp.GetPixel(Current, 70).ToArgb());  // C5 above the middle line
            // y 82 lies between the heads at 70 and 95 and must stay light.
            Assert.False(Dark(bmp.GetPixel(Current, 82)));
            Assert.True(Lined(bmp, 387, 105), "C4's ledger line");
        }

        [Fact]
        public void LayoutRules()
        {
            // The box spans y 65 to 75 around C's place at 70, just right of the head centre.
            var sharpMark = new Rectangle(401, 65, 9, 10);
            Assert.True(Any(DrawCurrent(73), sharpMark, Dark), "C#5 has a sharp");
            Assert.False(Any(DrawCurrent(72), sharpMark, Dark), "C5 has none");

            // D5 over C5 is shifted half a step right.
            Assert.Equal(Black, DrawCurrent(72, 74).GetPixel(403, 65).ToArgb());

            // A note in a space gets no ledger line through its place; A3 and C6 get theirs.
            Assert.False(Lined(DrawCurrent(62), 387, 105), "D4");
            // A3 lies two places below C4, at 115, so it needs ledgers at 105 and 115; C6 at 35
            // needs them at 45 and 35.
            var bmp = DrawCurrent(57);
            Assert.True(Lined(bmp, 387, 105) && Lined(bmp, 387, 115), "A3");
            bmp = DrawCurrent(84);
            Assert.True(Lined(bmp, 387, 45) && Lined(bmp, 387, 35), "C6");
        }

        [Fact]
        public void EarlierChordsAreDrawnLeftOfTheCurrentOne()
        {
            var score = NewScore();
            // The item built with the extra true argument is expected in green once two later
            // chords push it to column 3.
            score.CurrentItem = new Score.Item(Pitches(64), true, C, true);
            score.CurrentItem = new Score.Item(Pitches(64), C, true);
            score.CurrentItem = new Score.Item(Pitches(64), C, true);
            var bmp = Draw(score);
            Assert.Equal(Green, bmp.GetPixel(Column3, 95).ToArgb());
            Assert.Equal(Grey, bmp.GetPixel(Column2, 95).ToArgb());
            Assert.Equal(Black, bmp.GetPixel(Current, 95).ToArgb());
        }

        [Fact]
        public void HistoryRules()
        {
            var score = NewScore();
            // Adding to the list given to the first item afterwards must not change what History
            // holds.
            var live = Pitches(60);
            score.CurrentItem = new Score.Item(live, C, true);
            score.CurrentItem = new Score.Item(Pitches(62), C, true);
            live.Add(new Pitch(64));
            Assert.Single(score.History.Last().Pitches);

            var current = score.CurrentItem;
            score.CurrentItem = null;
            Assert.Same(current, score.CurrentItem);

            int count = score.History.Count;
            // Neither the chord-less item nor the one built with false raises History's count, yet
            // the unrecorded one still becomes current.
            score.CurrentItem = new Score.Item(Pitches(64), null, true);
            var unrecorded = new Score.Item(Pitches(65), C, false);
            score.CurrentItem = unrecorded;
            Assert.Equal(count, score.History.Count);
            Assert.Same(unrecorded, score.CurrentItem);

            // After 60 more chords History holds 51 entries.
            for (int i = 0; i < 60; i++) score.CurrentItem = new Score.Item(Pitches(64), C, true);
            Assert.Equal(51, score.History.Count);
            Assert.NotEmpty(score.History[0].Pitches); // the first, empty item was dropped
        }

        [Fact]
        public void PressedKeysAreDrawnInRedOverTheCurrentChord()
        {
            var score = NewScore();
            score.CurrentItem = new Score.Item(Pitches(64), C, true);
            // A pressed pitch matching a head turns that head red.
            score.PressedPitches = Pitches(64);
            Assert.Equal(Red, Draw(score).GetPixel(Current, 95).ToArgb());
        }

        [Fact]
        public void NoteNamesAreWrittenOnTheHeads()
        {
            var score = NewScore(names: true);
            // C#4 (61) sits at C's place, y 105; the 5x5 box at its head centre gets a light pixel
            // only while names are shown.
            score.CurrentItem = new Score.Item(Pitches(61), C, true);
            var head = new Rectangle(Current - 2, 103, 5, 5);
            Assert.True(Any(Draw(score), head, c => c.R > 128));
            score.ShowNamesInNotes = false;
            Assert.False(Any(Draw(score), head, c => c.R > 128));
        }

        [Fact]
        public void TextsAreDrawnAtTheTopCorners()
        {
            var score = NewScore();
            score.TextTopLeft = "Cmaj";
            score.TextTopRight = "OK";
            var bmp = Draw(score);
            // The last x in the left half with dark ink in the top 50 px marks where the left text
            // ends.
            int right = Enumerable.Range(0, 221).Last(x => Any(bmp, new Rectangle(x, 0, 1, 50), Dark));
            Assert.InRange(right, 50, 147); // near a third of the width
            Assert.True(Any(bmp, new Rectangle(300, 0, 142, 50), c => c.ToArgb() == Red));

            score.TextTopLeftBis = "7";
            // The bis text must appear within 30 px right of where the left text ended.
            Assert.True(Any(Draw(score), new Rectangle(right + 1, 0, 30, 50), c => c.R < 200));

            score.TextTopLeft = "";
            score.TextTopRight = "";
            Assert.False(Any(Draw(score), new Rectangle(0, 0, 442, 50), c => c.R < 230));
        }
    }
}
