/*
 * Holds one queued download entry as a name, a URL and a version string, each empty unless the
 * three-argument constructor sets it.
 */
using System;

namespace FensaTo.net
{
    public class DlQueue
    {
        public String Name="";
        public String Url="";
        public String Ver="";
        public DlQueue()
        {
        }

        public DlQueue(string name, string url, string ver)
        {
            Name = name;
            Url = url;
            Ver = ver;
        }
    }
}
