/*
 * Describes one machine: its name, how many bracket slots it uses, a shared tolerance per slot,
 * and a bracket list for every product position. There are always ProductCount lists, and
 * updateBracketCount resizes each to bracketCount so target positions can be indexed as
 * brackets[product][bracket].
 */
using System;
using System.Collections.Generic;

namespace SOLNONEX.COT.Shared
{
    public class Machine
    {
        /// <summary>
        /// Used only by GetTolerance and SetTolerance; the tolerances array is public and other
        /// code reads it directly.
        /// </summary>
        private object toleranceLock;
        public string name { get; set; }
        public int bracketCount { get; set; }
        public int[] tolerances;
        // Identified by location in "machines" list of Configuration (which is not easily accesible by a Machine instance, so it's stored as a formality)
        public int id { get; set; }
        public int sequence { get; set; }

        /// <summary>
        /// Outer index is the product position, inner index the bracket slot.
        /// </summary>
        public List<List<Bracket>> brackets;
        public Machine()
        {
            this.toleranceLock = new Object();
            brackets = new List<List<Bracket>>();
            for (int i = 0; i < Statics.ProductCount; i++)
            {
                brackets.Add(new List<Bracket>());
            }
            tolerances = new int[Statics.BracketCount];
        }
        public int GetTolerance(int index)
        {
            lock (toleranceLock) { return this.tolerances[index]; }
        }
        public void SetTolerance(int index, int value)
        {
            lock (toleranceLock) { tolerances[index] = value; }
        }
        public void setDefaults(int count)
        {
            name = Statics.DefaultMachineNamePrefix + (count + 1);
            bracketCount = 0;
        }

        // Bring type structures up to new or default standard.
        public void updateBracketCount(int newCount)
        {
            // Truncates or pads every product list to newCount and keeps existing brackets: a list
            // of 5 with newCount 3 loses its last 2, and a list of 1 gains 2 default brackets.
            this.bracketCount = newCount;
            for (int i = 0; i < Statics.ProductCount; i++)
            {
                if (this.brackets[i].Count != bracketCount)
                {
                    // Remove excess brackets.
                    if (this.brackets[i].Count > this.bracketCount)
                    {
                        this.brackets[i].RemoveRange(bracketCount, this.brackets[i].Count - this.bracketCount);
                    }

                    else // If fewer brackets than there should be, add correct number of default brackets.
                    {
                        int new_brackets = this.bracketCount - this.brackets[i].Count;
                        for (int j = 0; j < new_brackets; j++)
                        {
                            this.brackets[i].Add(new Bracket());
                        }
                    }
                }
            }
        }
    }
}
