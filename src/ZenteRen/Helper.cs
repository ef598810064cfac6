using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace ZenteRen
{
    internal static class Helper
    {
        // Neuen Thread starten - schlankere Syntax erlaubt...
        internal static Task StartThread(Action action)
        {
            // The task is created cold and started at once, so the caller gets a running task that
            // can be awaited or ignored.
            var t = new Task(action);
            t.Start();
            return t;
        }

        /// <summary>
        /// Generate a unique string that is used to identify a single detector
        /// </summary>
        /// <param name="bmz">building management zone</param>
        /// <param name="gruppe">loop id</param>
        /// <param name="melder">detector id</param>
        /// <returns>unique detector identifier</returns>
        public static string GenerateObjectInfo(int bmz, uint gruppe, int melder)
        {
            // Format is "bmz-gruppe/melder", e.g. 3, 12, 7 gives "3-12/7".
            return String.Format("{0}-{1}/{2}", bmz, gruppe, melder);
        }

        /// <summary>
        /// Reverses the natural int order so sorted collections list the largest key first, e.g. 9,
        /// 5, 1.
        /// </summary>
        internal class DescendingComparer : IComparer<int>
        {
            public int Compare(int x, int y)
            {
                if (x < y)
                    return 1;
                else if (x > y)
                    return -1;
                else
                    return 0;
            }
        }
    }
}
