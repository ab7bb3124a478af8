/*
 * A base for GPS sentence leaves: split stores the comma-separated fields of a sentence and the
 * time of the split, and isParityOk reports only whether any field is stored.
 */
using System;
using System.Runtime.CompilerServices;
using java.io;
using java.util;
using IKVM.Attributes;

namespace jp.mivalia.qualator.gpsutils
{
    public class AsGpsCommonLeaf : AutoStatus
    {
        [Signature("Ljava/util/ArrayList<Ljava/lang/String;>;")]
        protected internal ArrayList m_GpsSplit = new ArrayList();

        protected internal int m_SystemTime = 0;

        internal AsGpsCommonLeaf()
        {
        }

        protected internal void split(String a)
        {
            // Java split drops trailing empty fields, so "a,b,," gives two fields.
            String[] @as = java.lang.String.instancehelper_split(a, ",");
            for (int i = 0; i < @as.Length; i++)
            {
                this.m_GpsSplit.add(@as[i]);
            }

            // Seconds since the epoch, cast to int. The list is not cleared here, so repeated
            // calls append.
            this.m_SystemTime = (int)(Calendar.getInstance().getTimeInMillis() / 1000);
        }

        protected internal bool isParityOk(String a)
        {
            // The argument is not read; the result is true once split has stored at least one
            // field.
            if (this.m_GpsSplit.size() == 0)
            {
                return false;
            }
            return true;
        }

        public override String ToString()
        {
            return "";
        }


        public override void ToDp3Binary(java.io.DataOutputStream dos)
        {
        }
    }
}
