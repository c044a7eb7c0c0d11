/*
 * A deadline timer that measures against local time. Until StartTiming is called, the expiry stays
 * at DateTime.MinValue, so IsExpired is already true.
 */
using System;

namespace FenneRex
{
    public class MyTimer
    {
        private DateTime mdtExpiry;

        public void StartTiming(int intMilliseconds)
        {
            mdtExpiry = DateTime.Now.AddMilliseconds(Convert.ToDouble(intMilliseconds));
            return;
        }

        public bool IsExpired
        {
            get
            {
                return (DateTime.Now.CompareTo(mdtExpiry) >= 0);
            }
        }
    }
}
