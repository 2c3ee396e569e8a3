/*
 * Holds one chord to play: its pitches, whether it was played successfully, the chord it comes
 * from, and whether replacing it on the score should push it into History. The copying constructor
 * gives History a snapshot with its own pitch list, while Chord stays shared.
 */
using System.Collections.Generic;
using Midi;

namespace PianoPractice
{
    public partial class Score
    {
        #region ClassItem
        public class Item
        {
            public List<Pitch> Pitches;
            public bool Success;
            public Chord Chord;
            public bool UseHistory;

            public Item() : this(new List<Pitch>(), false, null, false) { }
            public Item(List<Pitch> pitches, Chord chord, bool useHistory) : this(pitches, false, chord, useHistory) { }
            public Item(List<Pitch> pitches, bool success, Chord chord, bool useHistory)
            {
                this.Pitches = pitches;
                this.Success = success;
                this.Chord = chord;
                this.UseHistory = useHistory;
            }
            /// <summary>
            /// A null source leaves every field at its default, so Pitches is null.
            /// </summary>
            public Item(Item item) //copy whole object creating a shallow copy
            {
                if(item != null)
                {                
                    this.Pitches = new List<Pitch>(item.Pitches);
                    this.Success = item.Success;
                    this.Chord = item.Chord;
                    this.UseHistory = item.UseHistory;
                }
            }
        }
        #endregion
    }
}
