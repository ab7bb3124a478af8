/*
 * Holds a 24-byte binary record (a long followed by four ints) together with a CrCarInfo that
 * mirrors its time and position. parse reads the record from a ByteBuffer, and build writes it
 * back in the same order.
 */
namespace jp.mivalia.dp3x {

public class FieldOrigine : global::java.lang.Object {
    
    /// <summary>
    /// startAdr is only recorded and does not move buf, so the caller must position buf at the
    /// record first.
    /// </summary>
    public virtual void update(int startAdr, global::java.nio.ByteBuffer buf) {
        this.startAdr = startAdr;
        this.parse(buf);
    }
    
    public virtual void parse(global::java.nio.ByteBuffer buf) {
        {
            
            
            {
                // Reads 24 bytes from buf's current position in buf's byte order. endadr and
                // nextadr are not carried into orgCi.
                unixtimems = buf.getLong();
                lonx128 = buf.getInt();
                laty128 = buf.getInt();
                endadr = buf.getInt();
                nextadr = buf.getInt();
                orgCi.setUnixtime(unixtimems);
                orgCi.setLonX128(lonx128);
                orgCi.setLatY128(laty128);
                return;
            }
        }
    }
    
    static FieldOrigine() {
        FieldOrigine.log = jp.mivalia.socket.Logger.getLogger();
    }
    
    public FieldOrigine() {
        {
            startAdr = -1;
            orgCi = new global::jp.mivalia.cr.model.CrCarInfo();
            unixtimems = 0L;
            lonx128 = 0;
            laty128 = 0;
            endadr = -1;
            nextadr = -1;
            return;
        }
    }
    
    public FieldOrigine(int startAdr, global::java.nio.ByteBuffer buf) {
        {
            this.startAdr = -1;
            orgCi = new global::jp.mivalia.cr.model.CrCarInfo();
            unixtimems = 0L;
            lonx128 = 0;
            laty128 = 0;
            endadr = -1;
            nextadr = -1;
            this.update(startAdr, buf);
            return;
        }
    }
    
    /// <summary>
    /// orgCi is filled through overwrite, so the copy does not share it with forg.
    /// </summary>
    public FieldOrigine(global::jp.mivalia.dp3x.FieldOrigine forg) {
        {
            startAdr = -1;
            orgCi = new global::jp.mivalia.cr.model.CrCarInfo();
            unixtimems = 0L;
            lonx128 = 0;
            laty128 = 0;
            endadr = -1;
            nextadr = -1;
            startAdr = forg.startAdr;
            orgCi.overwrite(forg.orgCi);
            unixtimems = forg.unixtimems;
            lonx128 = forg.lonx128;
            laty128 = forg.laty128;
            endadr = forg.endadr;
            nextadr = forg.nextadr;
            return;
        }
    }
    
    /// <summary>
    /// The rewind means the record is always written at offset 0, whatever buf's position was.
    /// </summary>
    public virtual void build(global::java.nio.ByteBuffer buf) {
        buf.rewind();
        buf.putLong(unixtimems);
        buf.putInt(lonx128);
        buf.putInt(laty128);
        buf.putInt(endadr);
        buf.putInt(nextadr);
    }
    
    private static global::jp.mivalia.socket.Logger log;
    
    public int startAdr = -1;
    
    public global::jp.mivalia.cr.model.CrCarInfo orgCi;
    
    public long unixtimems = 0L;
    
    public int lonx128;
    
    public int laty128;
    
    public int endadr = -1;
    
    public int nextadr = -1;
    
    /// <summary>
    /// 8 bytes for the long plus 4 bytes for each of the four ints.
    /// </summary>
    public const int BIN_SIZE = 24;
    
    /// <summary>
    /// The same -1 that endadr and nextadr start at.
    /// </summary>
    public const int NOT_FIXED = -1;
}

}
