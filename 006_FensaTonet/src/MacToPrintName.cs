/*
 * Pairs a MAC string with a print name, both empty by default.
 */
using System;

namespace FensaTo.net
{
    public class MacToPrintName
    {
        public String mMac = "";
        public String mPrintName = "";
        public MacToPrintName()
        {
        }

    }
}
