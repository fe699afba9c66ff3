/*
 * Plain record for one parsed history line: when it happened, which event occurred, and which item
 * was affected.
 */
#pragma warning disable 1591
using System;

namespace g2sSysTrayApp
{
    public class g2sHistory
    {
        public DateTime Date
        {
            get;set;
        }
        public string Event
        {
            get;set;
        }
        public string Item
        {
            get;set;
        }
    }
}
#pragma warning restore 1591
