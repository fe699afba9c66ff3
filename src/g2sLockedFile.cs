/*
 * Plain record for one locked-file entry: the item's full path and its date in local time.
 */
#pragma warning disable 1591
using System;

namespace g2sSysTrayApp
{
    public class g2sLockedFile
    {
        public DateTime Date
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
