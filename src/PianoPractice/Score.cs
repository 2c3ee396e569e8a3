/*
 * Draws a five-line staff with a clef image and up to eleven chord columns: the current chord in
 * black at the right, pressed pitches in red over it, and the last ten History items to its left,
 * green when Success is set and grey otherwise, newest nearest. Assigning CurrentItem,
 * PressedPitches or ShowNamesInNotes repaints; a CurrentItem with a chord and UseHistory pushes a
 * copy of the outgoing item into History. OnPaint recomputes step-based measures only on a size
 * change, and OnResize drops the cached clef and logo bitmaps so the next paint rescales them.
 * DrawPitches places heads, ledger lines and accidentals.
 */
using Midi;
using PianoPractice.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace PianoPractice
{
    public partial class Score : UserControl
    {
        #region Size ###########################################################
        /// <summary>
        /// Number of earlier chords drawn; the layout reserves one more column for the current
        /// chord.
        /// </summary>
        private const int HISTORY_LENGTH = 10;

        private float h;                //canvas height
        private float w;                //canvas width
        /// <summary>
        /// One fifteenth of the control height, set in OnPaint; staff lines are one step apart and
        /// each note head is a step wide and tall.
        /// </summary>
        private float step;
        /// <summary>
        /// These multiples and fractions of step are cached with it so painting code does not
        /// recompute them; all are zero until the first paint.
        /// </summary>
        private float step2;
        private float step3;
        private float step4;
        private float stepDiv2;
        private float stepDiv4;
        private float hMid;             //middle height
        private float wMid;             //middle width
        /// <summary>
        /// Line thickness, height / 150, shared by the staff pen and the pens made in DrawPitches.
        /// </summary>
        private float hLine;
        #endregion
        #region Logic ##########################################################
        /// <summary>
        /// After a push History holds at most this plus one, 51 items, while only the newest ten
        /// are ever drawn.
        /// </summary>
        private const int HISTORY_LIMIT = 50;
        /// <summary>
        /// Fills the thick bar lines and backs linePen, the pen for staff and ledger lines.
        /// </summary>
        private Brush lineBrushLight = new SolidBrush(Color.FromArgb(172, 173, 174));
        /// <summary>
        /// Colours of History columns: grey for items whose Success is false, green for successful
        /// ones.
        /// </summary>
        private Color historySkipColor = Color.FromArgb(142, 143, 144);
        private Color historySuccessColor = Color.Green;

        /// <summary>
        /// Drawn in black at the top left, fitted to a third of the width; TextTopLeftBis goes
        /// beside it at a quarter of that font size, and only when this text is non-empty.
        /// </summary>
        public string TextTopLeft { get; set; }
        /// <summary>
        /// Drawn right-aligned in red at the top right, fitted the same way as TextTopLeft.
        /// </summary>
        public string TextTopRight { get; set; }
        public string TextTopLeftBis { get; set; }
        public string TextTopRightBis { get; set; }

        /// <summary>
        /// Created and replaced in OnPaint when the size changes, since its width follows hLine.
        /// </summary>
        private Pen linePen;
        /// <summary>
        /// Set while OnPaint runs so a paint entered again before it finishes returns without
        /// drawing.
        /// </summary>
        private bool painting = false;
        /// <summary>
        /// Starts as an empty Item so the first paint has a pitch list to draw.
        /// </summary>
        private Item currentItem = new Item();
        public Item CurrentItem
        {
            get { return currentItem; }
            set
            {
                // A null value is ignored: the current item stays and no repaint happens.
                if (value != null)
                {
                    // The copy pushed is of the outgoing item, not of value, so History gets the
                    // chord just left behind; an item without a chord or with UseHistory false
                    // replaces the current one without recording it.
                    if (value.Chord != null && value.UseHistory)
                    {
                        History.Add(new Item(currentItem));
                        // Example: at 51 entries a push makes 52, so the oldest, at index 0, is
                        // removed and 51 remain.
                        if (History.Count > HISTORY_LIMIT + 1) History.RemoveAt(0); //Limit history size. Accummulated history affects app performance
                    }
                    currentItem = value;
                    // Refresh repaints synchronously, so the new chord is drawn before the setter
                    // returns.
                    Refresh();
                }
            }
        }
        private List<Pitch> pressedPitches = new List<Pitch>();
        public List<Pitch> PressedPitches
        {
            get { return pressedPitches; }
            set
            {
                // The list is kept by reference; changes made to it later show only when something
                // repaints.
                pressedPitches = value;
                Refresh();
            }
        }
        /// <summary>
        /// Oldest first, newest last; OnPaint reads backwards from the end, and direct changes to
        /// this list do not trigger a repaint.
        /// </summary>
        public List<Item> History = new List<Item>();

        /// <summary>
        /// When true, each head gets its note name and octave written in white.
        /// </summary>
        private bool showNamesInNotes = true;
        public bool ShowNamesInNotes
        {
            get { return showNamesInNotes; }
            set
            {
                showNamesInNotes = value;
                Refresh();
            }
        }
        #endregion Logic

        #region Initialisation #################################################
        public Score()
        {
            InitializeComponent();
            // Double buffering draws into an off-screen buffer first, avoiding flicker from the
            // frequent Refresh calls.
            this.DoubleBuffered = true;
        }

        /// <summary>
        /// Clef bitmap and its drawn size, built on the first paint after a resize; the logo and
        /// its size are cached the same way.
        /// </summary>
        private Image key;
        private float keyw, keyh;
        private Image logo;
        private float logow, logoh;
        /// <summary>
        /// Disposing the cached images makes the next paint rebuild them, so their sizes follow the
        /// new step worked out in OnPaint.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            if (key != null) key.Dispose();
            if (logo != null) logo.Dispose();
            key = null;
            logo = null;
            base.OnResize(e);
            this.Refresh();
        }
        #endregion Initialisation

        #region Painting ########################################################
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!painting)
            {
                painting = true;
                try
                {
                    Graphics g = e.Graphics;
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.InterpolationMode = InterpolationMode.High;
                    g.SmoothingMode = SmoothingMode.HighQuality;

                    #region Measures -------------------------------------------
                    // h and w start at zero, so the first paint always computes these; later
                    // paints only when Height or Width differ.
                    if(h != Height || w != Width)
                    {
                        //only calculate when there's an actual resize
                        h = Height;
                        w = Width;
                        // Example: a 442 x 150 control gives step 10, hMid 75 and hLine 1, putting
                        // the five staff lines at y 55, 65, 75, 85 and 95.
                        step = h / 15;
                        step2 = step * 2;
                        step3 = step * 3;
                        step4 = step * 4;
                        stepDiv2 = step / 2;
                        stepDiv4 = step / 4;
                        hMid = h / 2;
                        wMid = w / 2;
                        hLine = h / 150;
                        // The old pen is disposed before the new one with the new thickness
                        // replaces it.
                        if (linePen != null) linePen.Dispose();
                        linePen = new Pen(lineBrushLight, hLine);
                    }
                    #endregion

                    #region Score background -----------------------------------
                    g.Clear(Color.FromArgb(242, 243, 243)); //clear parent background color
                    #region staves
                    // Five lines, two steps either side of the middle, running from one step in
                    // from each edge.
                    g.DrawLine(linePen, step, (hMid - step2), (w - step), (hMid - step2));
                    g.DrawLine(linePen, step, (hMid - step), (w - step), (hMid - step));
                    g.DrawLine(linePen, step, (hMid), (w - step), (hMid));
                    g.DrawLine(linePen, step, (hMid + step), (w - step), (hMid + step));
                    g.DrawLine(linePen, step, (hMid + step2), (w - step), (hMid + step2));
                    // A bar half a step wide and four steps tall closes the staff on the left.
                    g.FillRectangle(lineBrushLight, step, hMid - step2, stepDiv2, step4);
                    #endregion

                    #region beginning line
                    // Thin bar lines two steps in from each edge; the right one is followed by
                    // another thick bar.
                    g.DrawLine(linePen, (step2), (hMid - step2), (step2), (hMid + step2));
                    g.DrawLine(linePen, (w - step2), (hMid - step2), (w - step2), (hMid + step2));
                    g.FillRectangle(lineBrushLight, w - (step * 1.5f), hMid - step2, stepDiv2, step4);
                    #endregion enf of staves
                    #endregion end of score background

                    #region G key
                    if (key == null)
                    {
                        // The resource image is copied into a new Bitmap and disposed, so the
                        // cached copy is the only one kept.
                        using (Image res = Resources.clave_de_sol) key = new Bitmap(res);
                        keyw = key.Size.Width;
                        // The clef is scaled to five steps tall keeping its aspect ratio and drawn
                        // from the top line, so it reaches one step below the bottom line.
                        keyh = step * 5;
                        float ratio = keyh / key.Size.Height;
                        keyw = ratio * keyw;
                    }
                    g.DrawImage(key, step, hMid - step2, keyw, keyh);
                    #endregion
                    #region logo
                    if (logo == null)
                    {
                        using (Image res = Resources.logo) logo = new Bitmap(res);
                        logow = logo.Size.Width;
                        // The logo is one step tall, the size of a note head, and is drawn over
                        // every head in DrawPitches rather than here.
                        logoh = step;
                        float ratio = logoh / logo.Size.Height;
                        logow = ratio * logow;
                    }
                    #endregion

                    if (currentItem != null)
                    {
                        // The width less four steps is split into eleven columns, one current and
                        // ten for History. Example: width 442 and step 10 give (442 - 40) / 11,
                        // about 36.5.
                        float horDisplacement = (w - step4) / (HISTORY_LENGTH + 1);

                        #region history notes
                        int l = History.Count;
                        int minim = Math.Min(l, HISTORY_LENGTH + 1);
                        // Starting at 1 puts History[l - 1], the newest, in the second column, at
                        // (i + 1) times horDisplacement from the right; with empty History nothing
                        // is drawn.
                        for (int i = 1; i < minim; i++)
                        {
                            Item last = History[l - i];
                            DrawPitches(last.Pitches, last.Success ? historySuccessColor : historySkipColor, g, horDisplacement + (horDisplacement * i));
                        }
                        #endregion
                        #region current notes
                        // The current chord uses the first column, nearest the right edge.
                        DrawPitches(currentItem.Pitches, Color.Black, g, horDisplacement);
                        #region success mark ------------------------------------
                        if (!string.IsNullOrEmpty(this.TextTopRight))
                        {
                            SizeF txSize; Font f;
                            ResizeText(g, this.TextTopRight, out f, out txSize);
                            g.DrawString(this.TextTopRight, f, Brushes.Red, w - txSize.Width, 0);
                            // Only a font that ResizeText created is disposed; the control's own
                            // Font must stay.
                            if (f != this.Font) f.Dispose();
                        }
                        #endregion
                        #endregion

                        #region pressed keys
                        // Pressed pitches share the current column and are drawn after it, so a
                        // red head covers a black one at the same pitch.
                        DrawPitches(pressedPitches, Color.Red, g, horDisplacement);
                        #endregion

                        #region chord context -----------------------------------
                        if (!string.IsNullOrEmpty(this.TextTopLeft))
                        {
                            SizeF txSize; Font f;

                            ResizeText(g, this.TextTopLeft, out f, out txSize);
                            g.DrawString(this.TextTopLeft, f, Brushes.Black, 0f, 0f);

                            if (!string.IsNullOrEmpty(this.TextTopLeftBis))
                            {
                                // Resized disposes the fitted font unless it is the control's own,
                                // so f now holds only the quarter-size one; the second text sits
                                // right of the first, centred on its height.
                                f = Resized(f, f.Size / 4f);
                                g.DrawString(this.TextTopLeftBis, f, Brushes.Black, txSize.Width, (txSize.Height / 2f) - g.MeasureString(this.TextTopLeftBis, f).Height / 2f);
                            }
                            if (f != this.Font) f.Dispose();
                        }
                        #endregion
                    }
                }
                catch (Exception) { }
                // Cleared outside the try, so an exception during drawing, swallowed above, does
                // not block every later paint.
                painting = false;
            }
        }

        /// <summary>
        /// Starting from the control font, grows it 2 points at a time until the text is at least a
        /// third of the width, shrinks 1 point at a time until it is no wider, then keeps shrinking
        /// while it is taller than the space above the staff. Example: width 442 aims for about 147
        /// pixels, and height 150 caps the height at 55. If a new size throws, f and txSize keep
        /// the last good values; f is either this.Font or a font the caller must dispose.
        /// </summary>
        private void ResizeText(Graphics g, string text, out Font f, out SizeF txSize)
        {
            f = this.Font;
            txSize = g.MeasureString(text, f);
            try
            {
                while (txSize.Width < w / 3)
                {
                    f = Resized(f, f.Size + 2f);
                    txSize = g.MeasureString(text, f);
                }
                while (txSize.Width > w / 3)
                {
                    f = Resized(f, f.Size - 1f);
                    txSize = g.MeasureString(text, f);
                }
                // hMid - step2 is the top staff line's y, the room left above the staff for corner
                // text.
                while (txSize.Height > hMid - step2)
                {
                    f = Resized(f, f.Size - 1f);
                    txSize = g.MeasureString(text, f);
                }
            }
            catch { }
        }

        /// <summary>
        /// A font of the same family at the new size. The font it replaces is disposed unless it
        /// is the control's own; when the new size throws, nothing is disposed.
        /// </summary>
        private Font Resized(Font old, float size)
        {
            Font f = new Font(old.FontFamily, size);
            if (old != this.Font) old.Dispose();
            return f;
        }

        /// <summary>
        /// Runs in two passes over pis: the first works out each pitch's top y, accidental flag and
        /// sideways shift, drawing ledger lines as it goes; the second draws head, logo, outline,
        /// accidental and name. horDisplacement is the column's distance from the right edge.
        /// </summary>
        private void DrawPitches(List<Pitch> pis, Color color, Graphics g, float horDisplacement)
        {
            #region drawing objects
            Brush fill = new SolidBrush(color);
            Pen lineCurrent = new Pen(color, hLine);
            // The outline is the colour darkened by 100 per channel, clamped at zero: green (0,
            // 128, 0) gives (0, 28, 0), and black stays black.
            Pen stroke = new Pen(
                Color.FromArgb(
                    Math.Max(0, color.R - 100),
                    Math.Max(0, color.G - 100),
                    Math.Max(0, color.B - 100)),
                hLine);
            #endregion

            #region pitch layout calculating
            // Parallel lists indexed like pis: head top y, shift in steps, and a non-zero value
            // where an accidental is drawn.
            List<float> offsets = new List<float>();
            List<float> hors = new List<float>();
            List<float> accidentals = new List<float>();
            int max = pis.Count;
            for (int i = 0; i < max; i++)
            {
                try
                {
                    #region offset --------------------
                    Pitch pi = pis[i];
                    // Each octave spans seven staff positions of half a step each, and octave 5 is
                    // anchored at hMid.
                    float refPitch = (5 - pi.Octave()) * 7 * stepDiv2 + hMid;
                    int refPitchAdditive = pi.NotePreferringSharps().PositionInOctave;
                    // Maps the semitone to the letter's staff position, so a sharp sits on its
                    // natural's position: F# (6) becomes 3, like F.
                    switch (refPitchAdditive)
                    {
                        case 0: refPitchAdditive = 0; break;//C
                        case 1: refPitchAdditive = 0; break;//C#
                        case 2: refPitchAdditive = 1; break;//D
                        case 3: refPitchAdditive = 1; break;//D#
                        case 4: refPitchAdditive = 2; break;//E
                        case 5: refPitchAdditive = 3; break;//F
                        case 6: refPitchAdditive = 3; break;//F#
                        case 7: refPitchAdditive = 4; break;//G
                        case 8: refPitchAdditive = 4; break;//G#
                        case 9: refPitchAdditive = 5; break;//A
                        case 10: refPitchAdditive = 5; break;//A#
                        case 11: refPitchAdditive = 6; break;//B
                        case 12: refPitchAdditive = 7; break;//C
                    }
                    // Example: octave 4, position 4 gives refPitch hMid + 3.5 step and staff
                    // position 2, so offset is hMid + 1.5 step and the head centre, half a step
                    // lower, lies on the bottom staff line.
                    float offset = refPitch - refPitchAdditive * stepDiv2 - step;
                    // An accidental is recorded when the sharp and flat spellings differ;
                    // otherwise 0 means none.
                    if (pi.NotePreferringSharps() != pi.NotePreferringFlats())
                    {
                        accidentals.Add(pi.NotePreferringSharps().Accidental);
                    }
                    else
                    {
                        accidentals.Add(0);
                    }
                    // Ledger lines run one step apart from one step beyond the staff up to the
                    // one through the head centre; the quarter step of slack keeps that line under
                    // float rounding and the next one out. They are drawn during layout, before the
                    // heads, so the heads cover them.
                    if (offset > hMid + step2)
                    {
                        float ledgerY = hMid + step3;
                        while (ledgerY < offset + stepDiv2 + stepDiv4)
                        {
                            // Each ledger line is two steps wide from the column's left edge,
                            // spanning an unshifted head with half a step each side.
                            g.DrawLine(linePen, w - step2 - horDisplacement, ledgerY, w - step2 - horDisplacement + step2, ledgerY);
                            ledgerY += step;
                        }
                    }
                    else if (offset < hMid - step2)
                    {
                        // Example: a head centred one step above the top line has offset hMid -
                        // 3.5 step; hMid - 3 step passes the test and hMid - 4 step fails, so one
                        // ledger line is drawn.
                        float ledgerY = hMid - step3;
                        while (ledgerY > offset + stepDiv4)
                        {
                            g.DrawLine(linePen, w - step2 - horDisplacement, ledgerY, w - step2 - horDisplacement + step2, ledgerY);
                            ledgerY -= step;
                        }
                    }
                    offsets.Add(offset);
                    #endregion
                    #region horitzontal displacement --------
                    // Shifts are in steps and compare each pitch only with the one before it, for
                    // upward steps, so heads on the same or adjacent staff positions do not
                    // overlap.
                    if (i > 0) //not first element so there's previous element
                    {
                        bool sameOctave = pi.Octave() == pis[i - 1].Octave();
                        if (sameOctave && pi.PositionInOctave() - pis[i - 1].PositionInOctave() == 1) //next semitone up
                        {
                            // Same letter, as C then C#, means the same staff position, so the new
                            // head goes a full step right of the previous one, which is first
                            // pulled back one if already shifted right. Example: a previous 0.5
                            // becomes -0.5 and the new head gets 0.5.
                            if (pi.NotePreferringSharps().Letter == pis[i - 1].NotePreferringSharps().Letter)
                            {
                                if (hors[i - 1] > 0)
                                {
                                    hors[i - 1] -= 1; //if previous pitch was displaced to the right, displace it back 1 spot
                                }
                                hors.Add(hors[i - 1] + 1); //displace pitch 1 spot to the right
                            }
                            else
                            {
                                // Different letters a semitone apart, as E then F, sit on adjacent
                                // positions: the new head goes half a step right of an unshifted
                                // previous one, otherwise half a step left of it.
                                if (hors[i - 1] == 0)
                                {
                                    hors.Add(hors[i - 1] + .5f); //displace pitch half spot to the right
                                }
                                else
                                {
                                    hors.Add(hors[i - 1] - .5f); //displace pitch half spot to the left
                                }
                            }
                        }
                        else if (sameOctave && pi.PositionInOctave() - pis[i - 1].PositionInOctave() == 2) //next tone up (2 semitones)
                        {
                            // A whole tone up is also one staff position up and uses the same
                            // alternation.
                            if (hors[i - 1] == 0)
                            {
                                hors.Add(hors[i - 1] + .5f); //displace pitch half spot to the right
                            }
                            else
                            {
                                hors.Add(hors[i - 1] - .5f); //displace pitch half spot to the left
                            }
                        }
                        #region special cases G4-C5 / B5-C5 : displace by -0.5 or 0.5 and N.
                        else if (sameOctave && pi.PositionInOctave() - pis[i - 1].PositionInOctave() == 3 && (pi.PositionInOctave() == 3 || pi.PositionInOctave() == 8 || pi.PositionInOctave() == 10)) //D# = 3, G# = 8, A# = 10
                        {
                            // Three semitones up onto D#, G# or A#, written as sharps, is again
                            // one staff position: C to D#, F to G#, G to A#.
                            if (hors[i - 1] == 0)
                            {
                                hors.Add(hors[i - 1] + .5f);
                            }
                            else
                            {
                                hors.Add(hors[i - 1] - .5f);
                            }
                        }
                        else if (Math.Abs(pi.Octave() - pis[i - 1].Octave()) == 1 && pis[i - 1].PositionInOctave() == 11) //B
                        {
                            // A B followed by C or C# one octave number away lands on the
                            // neighbouring position across the octave boundary; any other pitch
                            // after B stays unshifted.
                            if (pi.PositionInOctave() == 0 || pi.PositionInOctave() == 1) //C4 (C5) or C#4 (C#5)
                            {
                                if (hors[i - 1] == 0)
                                {
                                    hors.Add(hors[i - 1] + .5f);
                                }
                                else
                                {
                                    hors.Add(hors[i - 1] - .5f);
                                }
                            }
                            else
                            {
                                hors.Add(0);
                            }
                        }
                        #endregion
                        else //not close notes, normal displacement
                        {
                            hors.Add(0);
                        }
                    }
                    else //first element
                    {
                        hors.Add(0);
                    }
                    #endregion
                }
                catch (Exception) { }
            }
            #endregion

            for (int i = 0; i < max; i++)
            {
                try
                {
                    #region draw notes
                    // The head's left edge is half a step into the column plus its shift. Example:
                    // a shift of 0.5 with step 10 moves it five pixels right.
                    float x = w - step2 - horDisplacement + stepDiv2 + hors[i] * step;
                    float y = offsets[i];
                    g.FillEllipse(fill, x, y, step, step);
                    // The logo goes between the fill and the outline, so the outline stays on top.
                    g.DrawImage(logo, x, y, logow, logoh);
                    g.DrawEllipse(stroke, x, y, step, step);
                    // The sign's four lines sit right of the head, between x + step and x + 2
                    // step.
                    if (accidentals[i] != 0)
                    {
                        g.DrawLine(lineCurrent, x + step, y + step - stepDiv4, x + step + stepDiv2 + stepDiv4, y + step - stepDiv4); //flat horizontal line
                        g.DrawLine(lineCurrent, x + step + stepDiv4, y + stepDiv4, x + step2, y + stepDiv4); //sharp horizontal top
                        g.DrawLine(lineCurrent, x + step + stepDiv4, y + step, x + step + stepDiv2, y); //sharps vertical left
                        g.DrawLine(lineCurrent, x + step + stepDiv2, y + step, x + step + stepDiv2 + stepDiv4, y); //sharps vertical right
                    }
                    if (showNamesInNotes)
                    {
                        // The label is the sharp spelling plus the octave, centred on the head in
                        // the control font.
                        string textPitch = pis[i].NotePreferringSharps().ToString() + pis[i].Octave().ToString();
                        SizeF txSize = g.MeasureString(textPitch, Font);
                        g.DrawString(
                            textPitch,
                            Font,
                            Brushes.White,
                            (x + stepDiv2) - (txSize.Width / 2),
                            (y + stepDiv2) - (txSize.Height / 2));
                    }
                    #endregion
                }
                catch (Exception) { }
            }
            // The brush and pens are made per call for this colour and disposed here.
            fill.Dispose();
            lineCurrent.Dispose();
            stroke.Dispose();
        }
        #endregion Painting
    }
}
