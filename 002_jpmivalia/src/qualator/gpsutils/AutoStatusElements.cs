/*
 * Holds the current AsGpsComposit together with a list of ASVisitor objects. accept adds a visitor
 * to the list. doVisit calls each visitor's visit with this object, in the order they were added.
 * flush swaps in a fresh, empty composite.
 */
using System;

namespace jp.mivalia.qualator.gpsutils
{
    using System.Runtime.CompilerServices;
    using IKVM.Attributes;
    using IKVM.Runtime;


    #region Imports

    using ArrayList = java.util.ArrayList;

    #endregion
    public class AutoStatusElements : java.lang.Object
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 
         159, 153, 232, 77, 231, 93, 231, 24, 139, 139, 
         139, 139
        })]
        public AutoStatusElements()
        {
            // Both fields are reset and then created here, so after construction neither is null.
            this.m_visitors = null;
            this.m_gpsComposit = null;
            if (this.m_visitors == null)
                this.m_visitors = new java.util.ArrayList();
            if (this.m_gpsComposit == null)
                this.m_gpsComposit = new AsGpsComposit();
        }

        /// <summary>
        /// Despite its name, this only records the visitor. Nothing is visited until doVisit runs,
        /// and the same visitor added twice is called twice.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 
         159, 169, 139, 129, 109
        })]
        public virtual void accept(ASVisitor visitor)
        {
            if (this.m_visitors == null)
                return;
            this.m_visitors.add(visitor);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 
         159, 178, 139, 129, 96, 135, 114, 231, 61, 242, 
         69
        })]
        public virtual void doVisit()
        {
            if (this.m_visitors == null)
                return;
            // size() is read again on every pass, so a visitor that calls accept during visit is
            // also visited in the same run.
            for (int index = 0; index < this.m_visitors.size(); ++index)
                ((ASVisitor)this.m_visitors.get(index)).visit(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 0, 107 })]
        public virtual void flush()
        {
            // Replaces the composite rather than clearing it. Code that kept a reference to the
            // old object still sees its old contents.
            this.m_gpsComposit = new AsGpsComposit();
        }


        [Signature("Ljava/util/ArrayList<Ljp/mivalia/qualator/gpsutils/ASVisitor;>;")]
        private ArrayList m_visitors;
        /// <summary>
        /// Public and reassigned by flush, so readers should fetch it again after each flush
        /// instead of caching it.
        /// </summary>
        public AsGpsComposit m_gpsComposit;
    }
}
