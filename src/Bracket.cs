/*
 * Holds one bracket's target position, tolerance, optional image and help paths and a completion
 * flag; only the target position is read and written under a lock, and the other fields have no
 * synchronization.
 */
using System;

namespace SOLNONEX.COT.Shared
{
    public class Bracket
    {
        /// <summary>
        /// Created in the constructor and used only by GetTargetPosition and SetTargetPosition; the
        /// field itself is public, so code that writes it directly skips the lock.
        /// </summary>
        private object targetLock;
        public int targetPosition;
        public double tolerance;
        public bool hasImage;
        public string imagePath;
        public bool hasHelp;
        public string helpPath;
        public bool complete;
        public int GetTargetPosition()
        {
            lock (targetLock) { return targetPosition; }
        }
        public void SetTargetPosition(int target)
        {
            lock (targetLock) { targetPosition = target; }
        }
        public Bracket()
        {
            this.targetLock = new Object();

            targetPosition = 0;
            tolerance = 0;
            hasHelp = false;
            hasImage = false;
            imagePath = "";
            helpPath = "";
            complete = false;
        }
    }
}
