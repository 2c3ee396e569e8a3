// Stand-in for midi-dot-net's Midi.dll, which no registry here serves: only the members that
// PianoPractice calls, and what its README example and tests need to make pitches and a Chord.

namespace Midi
{
    /// <summary>
    /// A MIDI note number: C4 (middle C) is 60.
    /// </summary>
    public struct Pitch
    {
        private readonly int number;

        public Pitch(int number) { this.number = number; }

        public int Octave() { return number / 12 - 1; }
        public int PositionInOctave() { return number % 12; }

        public Note NotePreferringSharps() { return Spell(1); }
        public Note NotePreferringFlats() { return Spell(-1); }

        // A black key is spelled from the white key below it with a sharp (1), or from the one
        // above it with a flat (-1); a white key spells the same both ways.
        private Note Spell(int accidental)
        {
            int p = PositionInOctave();
            return Note.IsBlack(p) ? new Note(Note.Letters[p - accidental], accidental) : new Note(Note.Letters[p], 0);
        }
    }

    /// <summary>
    /// A letter with an accidental: 1 is a sharp, -1 a flat.
    /// </summary>
    public struct Note
    {
        // The letter of each white key at its position in the octave; black keys are blank.
        internal const string Letters = "C D EF G A B";
        internal static bool IsBlack(int position) { return Letters[position] == ' '; }

        public readonly char Letter;
        public readonly int Accidental;

        public Note(char letter, int accidental)
        {
            Letter = letter;
            Accidental = accidental;
        }

        public int PositionInOctave { get { return (Letters.IndexOf(Letter) + Accidental + 12) % 12; } }

        public override string ToString()
        {
            return Letter + (Accidental == 1 ? "#" : Accidental == -1 ? "b" : "");
        }

        public static bool operator ==(Note a, Note b) { return a.Letter == b.Letter && a.Accidental == b.Accidental; }
        public static bool operator !=(Note a, Note b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Note && this == (Note)obj; }
        public override int GetHashCode() { return Letter * 31 + Accidental; }
    }

    public class Chord
    {
        public Chord(string name) { Name = name; }
        public string Name { get; private set; }
    }
}
