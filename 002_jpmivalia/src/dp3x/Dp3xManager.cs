/*
 * Reads and writes a log file of timed position samples: a header of hardware ids and field
 * definitions, then fields, each an origin record holding a reference sample and a link to the
 * next field, followed by fixed-size data records one interval apart. A writer opens a new or
 * empty file, adds ids, calls prepareHeader, then calls append for each sample; append starts a
 * new field whenever time or position can't be continued from the current origin. Opening a
 * non-empty file walks the origin chain into orgAry and resumes appending at its last field. Reads
 * map a time to a byte offset through orgAry and decode the record there into a shared CrCarInfo.
 * Static helpers trim, shift, convert, name and render files or samples on top of these instance
 * methods.
 */
namespace jp.mivalia.dp3x {
    using System.Runtime.CompilerServices;
    using global::IKVM.Attributes;
    using global::IKVM.Runtime;
    
    
    /// <summary>
    /// One instance owns one open RandomAccessFile, and reads and appends share its file pointer,
    /// so every read helper seeks before it reads.
    /// </summary>
    public class Dp3xManager : global::java.lang.Object
    {
        
        private global::jp.mivalia.socket.Logger log;
        
        /// <summary>
        /// Path of the log; moveTo replaces it.
        /// </summary>
        private global::java.io.File file;
        
        /// <summary>
        /// Opened read-write by the constructor and set to null by close; appends and reads seek it
        /// explicitly, and most seek-and-write steps lock on it.
        /// </summary>
        private global::java.io.RandomAccessFile raf;
        
        /// <summary>
        /// Parsed from the file when the file has content; otherwise filled by appendHwId and
        /// appendFieldId before prepareHeader writes it.
        /// </summary>
        private Dp3xHeader header;
        
        /// <summary>
        /// Little-endian scratch buffer for one origin record, reused for every origin read and
        /// write.
        /// </summary>
        private global::java.nio.ByteBuffer bufOrgine;
        
        /// <summary>
        /// Little-endian scratch buffer for one data record of fieldSize bytes. It is allocated by
        /// prepareHeader or while an existing file is parsed, so append and the reads need one of
        /// those to run first.
        /// </summary>
        private global::java.nio.ByteBuffer bufField;
        
        /// <summary>
        /// Live origin of the field being appended. It is null until the first append or until an
        /// existing file is parsed, and it is a separate object from the copies in orgAry.
        /// </summary>
        private FieldOrigine fieldOrigine;
        
        /// <summary>
        /// Bytes per data record, taken from the header; -1 until known.
        /// </summary>
        private int fieldSize;
        
        /// <summary>
        /// Last sample appended; a later sample more than 5000 ms after it starts a new field.
        /// </summary>
        private global::jp.mivalia.cr.model.CrCarInfo preCollectWriteCi;
        
        /// <summary>
        /// Every field origin in file order, held as copies; time lookups scan it front to back.
        /// createNewField adds an open entry (endadr -1) and writes its end back when it closes
        /// that field.
        /// </summary>
        [global::IKVM.Attributes.SignatureAttribute("Ljava/util/ArrayList<Ljp/mivalia/dp3x/FieldOrigine;>;")]
        private global::java.util.ArrayList orgAry;
        
        /// <summary>
        /// Formats field start and end times for trace logging only.
        /// </summary>
        private global::java.text.SimpleDateFormat sdf;
        
        /// <summary>
        /// Last read sample that had no undefined value; it is substituted whenever a read record
        /// holds one.
        /// </summary>
        private global::jp.mivalia.cr.model.CrCarInfo preCollectReadCi;
        
        /// <summary>
        /// File pointer just past the last record read; getPrevPosition and getReadPosition derive
        /// neighbouring records from it.
        /// </summary>
        private long posLastRead;
        
        /// <summary>
        /// Result object returned by every read. Each read overwrites it, so callers must copy it
        /// before the next read.
        /// </summary>
        private global::jp.mivalia.cr.model.CrCarInfo cians;
        
        /// <summary>
        /// Second result object, so getIntermidi can hold two samples at once.
        /// </summary>
        private global::jp.mivalia.cr.model.CrCarInfo cians2;

        /// <summary>
        /// Rebuilds in-memory state from an existing file. It parses the header and sizes the
        /// record buffer, then follows the chain of origin records from the header's origin address
        /// until a nextadr of -1, adding each origin to orgAry. Any Java exception is printed and
        /// swallowed, and the manager keeps whatever state it had reached.
        /// </summary>
        private void prepareExistFromFile()
        {
            // With no file, or a missing one, the manager stays as constructed.
            if ((this.file == null))
            {
                return;
            }
            if ((!this.file.exists()))
            {
                return;
            }
            try
            {
                global::java.io.FileInputStream fis = new global::java.io.FileInputStream(this.file);
                // The header is read through a separate stream from the start of the file,
                // independent of raf's pointer.
                header = new Dp3xHeader();
                header.parseHeader(fis);
                fis.close();
                fieldSize = header.geteFieldSize();
                bufField = global::java.nio.ByteBuffer.allocate(fieldSize);
                bufField.order(global::java.nio.ByteOrder.LITTLE_ENDIAN);
                // The constructor opens raf before calling this, so this branch only opens a
                // read-only handle when none is open.
                if ((raf == null))
                {
                    raf = new global::java.io.RandomAccessFile(this.file, "r");
                }
                int originAdr = header.getLogOrigineAddress();
                // A log with no field yet ends at its header.
                if ((originAdr >= raf.length()))
                {
                    return;
                }
                raf.seek(((long)(originAdr)));
                if ((bufOrgine == null))
                {
                    bufOrgine = global::java.nio.ByteBuffer.allocate(FieldOrigine.BIN_SIZE);
                    bufOrgine.order(global::java.nio.ByteOrder.LITTLE_ENDIAN);
                }
                bufOrgine.rewind();
                // The read fills the backing array directly, so the buffer's position only needs
                // rewinding, not advancing.
                raf.read(bufOrgine.array(), 0, FieldOrigine.BIN_SIZE);
                posLastRead = raf.getFilePointer();
                FieldOrigine forg = new FieldOrigine(originAdr, bufOrgine);
                orgAry.add(forg);
                while ((forg.nextadr != -1))
                {
                    bufOrgine.rewind();
                    raf.seek(((long)(forg.nextadr)));
                    raf.read(bufOrgine.array(), 0, FieldOrigine.BIN_SIZE);
                    posLastRead = raf.getFilePointer();
                    // Each later field's start address is taken from the previous field's endadr.
                    // createNewField writes endadr and nextadr as the same file length, so for
                    // files written here both point at this record.
                    forg = new FieldOrigine(forg.endadr, bufOrgine);
                    orgAry.add(forg);
                    global::java.util.Calendar calStart = global::java.util.Calendar.getInstance();
                    // Shifted by the zone offset; the shifted times feed only the trace lines.
                    calStart.setTimeInMillis((forg.unixtimems + calStart.get(global::java.util.Calendar.ZONE_OFFSET)));
                    global::java.util.Calendar calEnd = global::java.util.Calendar.getInstance();
                    // The end time counts the records between the origin record and endadr, one
                    // interval each. Example: interval 1000, fieldSize 8 and 80 record bytes give
                    // the origin time + 10000 ms.
                    calEnd.setTimeInMillis((forg.unixtimems 
                                + (header.interval * (forg.endadr - forg.startAdr - FieldOrigine.BIN_SIZE)) / header.geteFieldSize() 
                                + calEnd.get(global::java.util.Calendar.ZONE_OFFSET)));
                    log.trace(global::java.lang.String.format("FieldOrigine -- 0x%04x - 0x%04x", new object[] {
                                        global::java.lang.Integer.valueOf(forg.startAdr), 
                                        global::java.lang.Integer.valueOf(forg.endadr)}));
                    log.trace((" " 
                                + ((global::java.text.DateFormat)(this.sdf)).format(calStart.getTime()) 
                                + " => " 
                                + ((global::java.text.DateFormat)(this.sdf)).format(calEnd.getTime())));
                }
                // An append goes on from the last field, which it closes and links to the next.
                this.fieldOrigine = new FieldOrigine(forg);
            }
            catch (global::System.Exception ex)
            {
                // Only exceptions that map to java.lang.Exception are printed; anything else is
                // rethrown.
                global::java.lang.Exception e = ByteCodeHelper.MapException<global::java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (e == null) throw;
                e.printStackTrace();
            }
        }
        
        /// <summary>
        /// NMEA-style checksum: XOR of every character's code, printed as two uppercase hex digits.
        /// Example: "AB" gives 0x41 ^ 0x42 = 0x03, so "03".
        /// </summary>
        public static string GetCheckSum(string msg)
        {
            int sum = 0;
            for (int idx = 0; (idx < msg.Length); idx++)
            {
                int ch = msg[idx];
                // The ushort cast keeps the running value to 16 bits; for ASCII input it stays
                // below 0x80, so the result is exactly two digits.
                sum = ((int)((ushort)(sum ^ ch)));
            }
            return global::java.lang.String.format("%02X", new object[] {
                                global::java.lang.Integer.valueOf(sum)});
        }
        
        /// <summary>
        /// Opens the file read-write. An empty file leaves a blank header, so the caller must add
        /// ids and call prepareHeader before append; a non-empty file is parsed, and appending
        /// resumes after its last field.
        /// </summary>
        [Throws(new string[] {
                    "java.io.IOException"})]
        public Dp3xManager(global::java.io.File file)
        {
            this.log = global::jp.mivalia.socket.Logger.getLogger();
            this.file = null;
            this.raf = null;
            this.header = null;
            this.bufOrgine = null;
            this.bufField = null;
            this.fieldOrigine = null;
            this.fieldSize = -1;
            this.preCollectWriteCi = new global::jp.mivalia.cr.model.CrCarInfo();
            this.orgAry = new global::java.util.ArrayList();
            this.sdf = new global::java.text.SimpleDateFormat("yyyy/MM/dd HH:mm:ss");
            this.preCollectReadCi = new global::jp.mivalia.cr.model.CrCarInfo();
            this.posLastRead = 0L;
            this.cians = new global::jp.mivalia.cr.model.CrCarInfo();
            this.cians2 = new global::jp.mivalia.cr.model.CrCarInfo();
            this.file = file;
            // Mode "rw" creates a missing file, so a length of 0 means a new log.
            this.raf = new global::java.io.RandomAccessFile(this.file, "rw");
            this.header = new Dp3xHeader();
            if ((this.raf.length() > 0L))
            {
                this.prepareExistFromFile();
            }
        }

        /// <summary>
        /// Returns the manager's own list, not a copy, so later appends change what the caller
        /// sees.
        /// </summary>
        [global::IKVM.Attributes.SignatureAttribute("()Ljava/util/ArrayList<Ljp/mivalia/dp3x/FieldOrigine;>;")]
        public virtual global::java.util.ArrayList getFieldOrigineAry()
        {
            return this.orgAry;
        }
        
        /// <summary>
        /// Afterwards raf is null, so any method that seeks, reads or locks on it throws; a new
        /// manager is needed to use the file again.
        /// </summary>
        [Throws(new string[] {
                    "java.io.IOException"})]
        public virtual void close()
        {
            this.raf.close();
            this.raf = null;
        }
        
        /// <summary>
        /// Shifts a point stored in latlon128 by x and y metres and writes the result back into the
        /// same object. The longitude term depends on the cosine of the scaled latitude, and the
        /// new latitude is chosen from two roots of a quadratic.
        /// </summary>
        public static void convMeterToLatLon128(double x, double y, global::jp.mivalia.qualator.gpsutils.LatLon128 latlon128)
        {
            double lon = latlon128.mLonX128;
            double lat = latlon128.mLatY128;
            double inv = ((double)(global::System.Math.Cos((3.78760688366825E-08 * lat))));
            // A zero cosine is replaced by a tiny value so the reciprocal stays finite.
            if ((inv == 0f))
            {
                inv = 1E-28;
            }
            inv = ((double)((1f / inv)));
            double newLon = ((double)((8.36779470117768E-07 * ((4.947200000000001E+06 * x * global::System.Math.Cos((3.78760688366825E-08 * lat))) + (1.195058E+06 * lon * global::System.Math.Pow(global::System.Math.Cos((3.78760688366825E-08 * lat)), 2.0))) * global::System.Math.Pow(inv, 2.0))));
            double disc = ((double)((((3.694084E+06 * global::System.Math.Pow(lat, 2.0)) - (3844.0 * ((-16384.0 * global::System.Math.Pow(y, 2.0)) + (961.0 * global::System.Math.Pow(lat, 2.0))))))));
            // A negative discriminant is clamped to zero so Sqrt returns a number instead of NaN;
            // both roots then coincide.
            if ((disc < 0f))
            {
                disc = 0f;
            }
            // The two roots differ only in the sign of the square-root term. A negative y takes
            // the lower root, and any other y takes the higher one.
            double latLow = ((double)((0.0005202913631633718 * (1922.0 * lat - (1f * global::System.Math.Sqrt(disc))))));
            double latHigh = ((double)((0.0005202913631633718 * (1922.0 * lat + (1f * global::System.Math.Sqrt(disc))))));
            double newLat;
            if ((y < 0f))
            {
                newLat = latLow;
            }
            else
            {
                newLat = latHigh;
            }
            latlon128.mLonX128 = newLon;
            latlon128.mLatY128 = newLat;
        }
        
        /// <summary>
        /// The bytes come from the platform's default charset; the id reaches the file only if this
        /// is called before prepareHeader.
        /// </summary>
        public virtual void appendHwId(string hwid)
        {
            header.appendHwId(global::java.lang.String.instancehelper_getBytes(hwid));
        }
        
        /// <summary>
        /// Field order here is the order in which append builds, and reads parse, each record.
        /// </summary>
        public virtual void appendFieldId(FieldDef fieldid)
        {
            header.appendFieldId(fieldid);
        }
        
        /// <summary>
        /// Writes the header at offset 0 and sizes both scratch buffers. It must follow every
        /// appendHwId and appendFieldId call and precede the first append, because the first origin
        /// record is placed at the current file length, right after the header.
        /// </summary>
        [Throws(new string[] {
                    "java.io.IOException"})]
        public virtual void prepareHeader()
        {
            lock (this.raf)
            {
                raf.seek(0L);
                raf.write(header.getHeaderBytes());
            }
            bufOrgine = global::java.nio.ByteBuffer.allocate(FieldOrigine.BIN_SIZE);
            bufOrgine.order(global::java.nio.ByteOrder.LITTLE_ENDIAN);
            fieldSize = header.geteFieldSize();
            log.trace(("fieldSize:" + fieldSize));
            bufField = global::java.nio.ByteBuffer.allocate(fieldSize);
            bufField.order(global::java.nio.ByteOrder.LITTLE_ENDIAN);
        }
        
        /// <summary>
        /// Turns one RMC sentence into a CrCarInfo through RmcParser.
        /// </summary>
        public static global::jp.mivalia.cr.model.CrCarInfo parseCrCarInfo(string rmcSentence)
        {
            global::jp.mivalia.socket.RmcParser parser = new global::jp.mivalia.socket.RmcParser();
            parser.appendMsg(rmcSentence);
            return parser.getCrCarInfo();
        }
        
        /// <summary>
        /// Writes one sample as a data record, first starting a new field through createNewField
        /// when needed. That happens when there is no field yet, when the sample is earlier than
        /// the field origin, when it comes more than 5000 ms after the previous sample, or when it
        /// lies too far from the origin in longitude or latitude. A new field rounds ci's time to
        /// the interval and makes ci its origin, so the checks after it see zero deltas.
        /// </summary>
        [Throws(new string[] {
                    "java.io.IOException"})]
        public virtual void append(global::jp.mivalia.cr.model.CrCarInfo ci)
        {
            if ((fieldOrigine == null))
            {
                createNewField(ci);
            }
            long diff = (ci.getUnixtime() - fieldOrigine.orgCi.getUnixtime());
            if ((diff < 0L))
            {
                log.debug("diffがマイナス createNewField");
                createNewField(ci);
            }
            // The gap is measured from the last written sample, not from the origin, so a field
            // can last any length while samples keep arriving.
            if (((ci.getUnixtime() - preCollectWriteCi.getUnixtime()) 
                        > 5000L))
            {
                log.debug(("diff>5000 createNewField: " 
                                + ci.getUnixtime() 
                                + " " 
                                + fieldOrigine.orgCi.getUnixtime()));
                createNewField(ci);
            }
            diff = (ci.getLonX128() - fieldOrigine.orgCi.getLonX128());
            // Longitude deltas from the origin must stay within -32767..32766, since 32767 (0x7FFF)
            // marks an undefined value. Latitude uses a narrower ±32512 limit below.
            if (((diff > 32766L) 
                        || (diff < -32767L)))
            {
                log.debug("delta getLonX128 > 0x7fff createNewField");
                createNewField(ci);
            }
            diff = (ci.getLatY128() - fieldOrigine.orgCi.getLatY128());
            if (((diff > 32512L) 
                        || (diff < -32512L)))
            {
                log.debug("delta getLatY128 > 0x7fff createNewField");
                createNewField(ci);
            }
            // Where this sample's record belongs: one record per interval after the origin record,
            // with integer division truncating the time offset. Example: fieldSize 8, interval
            // 1000 and a sample 4000 ms after the origin give the origin record's end + 32.
            long expectedPos = ((fieldOrigine.startAdr + FieldOrigine.BIN_SIZE) 
                        + ((long)(header.geteFieldSize())) * ((ci.getUnixtime() - fieldOrigine.unixtimems) / header.interval));
            lock (raf)
            {
                raf.seek(raf.length());
                log.debug(global::java.lang.String.format("0x%04x - 0x%04x", new object[] {
                                        global::java.lang.Long.valueOf(expectedPos), 
                                        global::java.lang.Long.valueOf(raf.getFilePointer())}));
                // If the file ends short of expectedPos, records of undefined values fill the
                // missing intervals. Example: records exist for +0 and +1000 ms and this sample is
                // at +4000; fillers go in for +2000 and +3000 at bytes 16 and 24, then the sample
                // at byte 32. If the file already reaches or passes expectedPos, nothing is filled
                // and the record still goes at the end.
                while ((expectedPos > raf.getFilePointer()))
                {
                    log.debug("detected timegap, padding undef value");
                    bufField.rewind();
                    // Every field definition writes its undefined marker, so readers can tell
                    // filler from data.
                    for (int i = 0; (i < header.fieldIdNum); i++)
                    {
                        ((FieldDef)(header.fieldIdAry.get(i))).buildUndef(bufField);
                    }
                    raf.seek(raf.length());
                    raf.write(bufField.array(), 0, fieldSize);
                }
            }
            bufField.rewind();
            // Each definition encodes its value against the field origin's sample, in header
            // order.
            for (int i = 0; (i < header.fieldIdNum); i++)
            {
                ((FieldDef)(header.fieldIdAry.get(i))).build(bufField, ci, fieldOrigine.orgCi);
            }
            lock (raf)
            {
                raf.seek(raf.length());
                raf.write(bufField.array(), 0, fieldSize);
            }
            // Kept for the 5000 ms gap check of the next append.
            preCollectWriteCi.overwrite(ci);
        }
        
        /// <summary>
        /// Copies the samples in [timemsFrom, timemsTo) into a new file at outPath, replacing any
        /// file already there. The hardware ids, field definitions and flags are copied from the
        /// source header, and lock also sets bit 0 of the permission flag. With containStop, every
        /// sample of each overlapping field is copied regardless of the range. Exceptions are
        /// printed and swallowed.
        /// </summary>
        public static void trimByTime(string dp3xPath, string outPath, long timemsFrom, long timemsTo, bool containStop, bool @lock)
        {
            try
            {
                Dp3xManager src = new Dp3xManager(new global::java.io.File(dp3xPath));
                global::java.io.File outFile = new global::java.io.File(outPath);
                if (outFile.exists())
                {
                    outFile.delete();
                }
                Dp3xManager dst = new Dp3xManager(outFile);
                for (int idx = 0; (idx < src.header.getHwIdAry().size()); idx++)
                {
                    dst.appendHwId(global::java.lang.String.newhelper(((byte[])(src.header.getHwIdAry().get(idx)))));
                }
                for (int idx = 0; (idx < src.header.fieldIdAry.size()); idx++)
                {
                    dst.appendFieldId(((FieldDef)(src.header.fieldIdAry.get(idx))));
                }
                if (@lock)
                {
                    dst.header.setPermissionFlg(((byte)((src.header.getPermissionFlg() | 1))));
                }
                else
                {
                    dst.header.setPermissionFlg(src.header.getPermissionFlg());
                }
                dst.header.setFileAttrFlg(src.header.getFileAttrFlg());
                dst.prepareHeader();
                // Fields are visited in file order, and each is read from its origin time forward
                // in interval steps until a lookup finds no record.
                global::java.util.ArrayList origins = src.getFieldOrigineAry();
                for (int idx = 0; (idx < origins.size()); idx++)
                {
                    long orgTime = ((FieldOrigine)(origins.get(idx))).unixtimems;
                    int offset = 0;
                    global::jp.mivalia.cr.model.CrCarInfo ci = src.GetCarInfoAtTime(orgTime);
                    src.GetCarInfoAtTime(orgTime);
                    // A field whose successor starts before timemsFrom lies wholly before the
                    // range and is skipped; the last field is never skipped this way.
                    if (((idx < (origins.size() - 1)) 
                                && (((FieldOrigine)(origins.get((idx + 1)))).unixtimems < timemsFrom)))
                    {
                        continue;
                    }
                    // A field that starts after timemsTo lies wholly after the range.
                    if (((idx < origins.size()) 
                                && (((FieldOrigine)(origins.get(idx))).unixtimems > timemsTo)))
                    {
                        continue;
                    }
                    while ((ci != null))
                    {
                        if (containStop)
                        {
                            // append starts new fields in dst under its own rules, so the field
                            // layout of the output can differ from the source.
                            dst.append(ci);
                        }
                        else
                        {
                            if (((ci.getUnixtime() >= timemsFrom) 
                                        && (ci.getUnixtime() < timemsTo)))
                            {
                                dst.append(ci);
                            }
                            // Samples come in increasing time within a field, so the first one at
                            // or past timemsTo ends this field.
                            if ((ci.getUnixtime() >= timemsTo))
                            {
                                break;
                            }
                        }
                        offset = (offset + src.getInterval());
                        ci = src.GetCarInfoAtTime((orgTime + ((long)(offset))));
                    }
                }
                dst.close();
                src.close();
            }
            catch (global::System.Exception ex)
            {
                global::java.lang.Exception e = ByteCodeHelper.MapException<global::java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (e == null) throw;
                e.printStackTrace();
            }
        }
        
        /// <summary>
        /// Looks up the record nearest the given time: time to offset, offset to field, then
        /// decode. It returns null when no field covers the time or the record lies past the data;
        /// otherwise it returns the shared cians.
        /// </summary>
        [Throws(new string[] {
                    "java.io.IOException"})]
        public virtual global::jp.mivalia.cr.model.CrCarInfo GetCarInfoAtTime(long unixtimems)
        {
            long pos = getReadPositioin(unixtimems);
            FieldOrigine forg = getFieldOrigine(pos);
            return GetCarInfoAtPosition(forg, pos);
        }
        
        public virtual int getInterval()
        {
            return this.header.interval;
        }
        
        /// <summary>
        /// Finds the field whose data area holds pos. A closed field covers startAdr + BIN_SIZE up
        /// to, but not including, endadr. The first open field met (endadr -1) covers everything
        /// from its data start and ends the scan either way. Example: start 0x100 and end 0x140
        /// match pos from 0x100 + BIN_SIZE through 0x13F.
        /// </summary>
        [Throws(new string[] {
                    "java.io.IOException"})]
        private FieldOrigine getFieldOrigine(long pos)
        {
            for (int idx = 0; (idx < orgAry.size()); idx++)
            {
                if ((((FieldOrigine)(orgAry.get(idx))).endadr == -1))
                {
                    if (((((FieldOrigine)(orgAry.get(idx))).startAdr + FieldOrigine.BIN_SIZE) 
                                <= pos))
                    {
                        return ((FieldOrigine)(orgAry.get(idx)));
                    }
                    return null;
                }
                if ((((((FieldOrigine)(orgAry.get(idx))).startAdr + FieldOrigine.BIN_SIZE) <= pos) 
                            && (((FieldOrigine)(orgAry.get(idx))).endadr > pos)))
                {
                    return ((FieldOrigine)(orgAry.get(idx)));
                }
            }
            return null;
        }
        
        /// <summary>
        /// Decodes the record at raf's current pointer into ci; the caller must seek first and hold
        /// the lock on raf. Returns false without reading when a whole record would run past the
        /// file end (open field) or past endadr (closed field).
        /// </summary>
        [Throws(new string[] {
                    "java.io.IOException"})]
        private bool _readCrCarInfo(global::jp.mivalia.cr.model.CrCarInfo ci, FieldOrigine forg)
        {
            bufField.rewind();
            if (((forg.endadr == -1) 
                        && ((raf.getFilePointer() + bufField.array().Length) > raf.length())))
            {
                log.debug("ファイルサイズ超過チェックにヒットしました");
                return false;
            }
            if (((forg.endadr != -1) 
                        && ((raf.getFilePointer() + bufField.array().Length) > forg.endadr)))
            {
                log.debug(("格納エリア超過チェックにヒットしました" 
                                + global::java.lang.String.format("0x%04x", new object[] {
                                                global::java.lang.Long.valueOf(raf.getFilePointer())})));
                return false;
            }
            // Start of this record, used below to derive its time.
            long pos = raf.getFilePointer();
            raf.read(bufField.array(), 0, bufField.array().Length);
            posLastRead = raf.getFilePointer();
            // Starts from the origin's sample, so any value the field definitions don't set keeps
            // the origin's value.
            ci.overwrite(forg.orgCi);
            bool undefFound = false;
            for (int i = 0; (i < header.fieldIdNum); i++)
            {
                // parse returns true when it meets an undefined value. The loop stops there, and
                // the whole sample is replaced by the last fully defined one read, so filler
                // records repeat the previous point.
                if (((FieldDef)(header.fieldIdAry.get(i))).parse(bufField, ci, forg.orgCi))
                {
                    log.debug("不定値0x7FFFを検出しました。");
                    undefFound = true;
                    break;
                }
            }
            if (undefFound)
            {
                ci.overwrite(preCollectReadCi);
            }
            else
            {
                preCollectReadCi.overwrite(ci);
            }
            // The time comes from the record's position, not its contents: the origin time plus
            // one interval per record past a fixed offset of 24 from the field start. Example:
            // interval 1000, fieldSize 8 and pos = startAdr + 24 + 16 give the origin + 2000.
            ci.setUnixtime((forg.orgCi.getUnixtime() 
                        + (header.interval * (pos - forg.startAdr - 24L)) / header.geteFieldSize()));
            return true;
        }
        
        /// <summary>
        /// Maps a time to the byte offset of its record, or -1. The time is first rounded to the
        /// nearest interval multiple; with interval 1000, 12345600 becomes 12346000.
        /// </summary>
        [Throws(new string[] {
                    "java.io.IOException"})]
        public virtual long getReadPositioin(long unixtimems)
        {
            long rounded = ((long)((unixtimems + (0.5 * header.interval))));
            unixtimems = (header.interval * (rounded / header.interval));
            long pos = -1L;
            int idx = 0;
            // Picks the first field that started at or before the time and is either still open or
            // ends after it.
            for (; (idx < orgAry.size()); idx++)
            {
                if ((unixtimems >= ((FieldOrigine)(orgAry.get(idx))).unixtimems))
                {
                    if ((((FieldOrigine)(orgAry.get(idx))).endadr == -1))
                    {
                        break;
                    }
                    long endTime = getEndUnixtimeMs(((FieldOrigine)(orgAry.get(idx))));
                    if ((unixtimems < endTime))
                    {
                        break;
                    }
                }
            }
            if ((idx == orgAry.size()))
            {
                return -1L;
            }
            FieldOrigine found = ((FieldOrigine)(orgAry.get(idx)));
            if ((found.unixtimems <= unixtimems))
            {
                // One record per interval past the origin record. Example: fieldSize 8, interval
                // 1000 and a time 3000 ms after the origin give startAdr + BIN_SIZE + 24.
                pos = ((found.startAdr + FieldOrigine.BIN_SIZE) 
                            + (header.geteFieldSize() * (unixtimems - found.unixtimems)) / header.interval);
                // Offsets at or past the field end or the file end have no record yet and give -1.
                if (((found.endadr > 0) 
                            && (pos >= found.endadr)))
                {
                    pos = -1L;
                }
                if ((pos >= raf.length()))
                {
                    pos = -1L;
                }
            }
            return pos;
        }
        
        /// <summary>
        /// Seeks to pos under the lock and decodes into cians. Returns null for a missing field,
        /// for pos -1, or for a record that doesn't fit.
        /// </summary>
        [Throws(new string[] {
                    "java.io.IOException"})]
        public virtual global::jp.mivalia.cr.model.CrCarInfo GetCarInfoAtPosition(FieldOrigine forg, long pos)
        {
            if ((forg == null))
            {
                return null;
            }
            if ((pos == -1L))
            {
                return null;
            }
            lock (this.raf)
            {
                raf.seek(pos);
                if (!_readCrCarInfo(cians, forg))
                {
                    return null;
                }
            }
            return cians;
        }
        
        /// <summary>
        /// Start of the record before the last one read, since posLastRead is one record past that
        /// read's start. Example: a read at P with fieldSize 8 leaves posLastRead at P+8, so the
        /// result is P-8.
        /// </summary>
        public virtual long getPrevPosition()
        {
            return (this.posLastRead - ((long)((2 * this.header.geteFieldSize()))));
        }
        
        /// <summary>
        /// Start of the record right after the last one read.
        /// </summary>
        public virtual long getReadPosition()
        {
            return this.posLastRead;
        }
        
        /// <summary>
        /// Time just past the last record of a closed field, or -1 for an open one.
        /// </summary>
        public virtual long getEndUnixtimeMs(FieldOrigine forg)
        {
            if ((forg.endadr == -1))
            {
                return -1L;
            }
            return (forg.unixtimems 
                        + (header.interval * (forg.endadr - forg.startAdr - FieldOrigine.BIN_SIZE)) / header.geteFieldSize());
        }
        
        /// <summary>
        /// Closes the current field, if there is one, and opens a new one at the end of the file
        /// with ci as its reference sample. Closing writes the file length into the old origin's
        /// endadr and nextadr, so a later load can follow the chain.
        /// </summary>
        [Throws(new string[] {
                    "java.io.IOException"})]
        public virtual void createNewField(global::jp.mivalia.cr.model.CrCarInfo ci)
        {
            if ((this.fieldOrigine != null))
            {
                fieldOrigine.endadr = ((int)(raf.length()));
                fieldOrigine.nextadr = ((int)(raf.length()));
                // The rebuilt record overwrites the old origin at startAdr; the matching orgAry
                // copy then gets the same endadr, so lookups can bound the closed field.
                fieldOrigine.build(bufOrgine);
                lock (raf)
                {
                    raf.seek(((long)(fieldOrigine.startAdr)));
                    raf.write(bufOrgine.array(), 0, FieldOrigine.BIN_SIZE);
                }
                ((FieldOrigine)(orgAry.get((orgAry.size() - 1)))).endadr = fieldOrigine.endadr;
                raf.seek(((long)(fieldOrigine.endadr)));
            }
            else
            {
                this.fieldOrigine = new FieldOrigine();
            }
            // Rounds ci's own time to the nearest interval multiple, changing the caller's object,
            // so the origin time and the record grid line up.
            long rounded = ((long)((ci.getUnixtime() + (0.5 * header.interval))));
            ci.setUnixtime((header.interval * (rounded / header.interval)));
            // The new origin record goes at the current end; endadr and nextadr of -1 mark it as
            // the open last field.
            fieldOrigine.startAdr = ((int)(raf.length()));
            fieldOrigine.unixtimems = ci.getUnixtime();
            fieldOrigine.lonx128 = ((int)(ci.getLonX128()));
            fieldOrigine.laty128 = ((int)(ci.getLatY128()));
            fieldOrigine.endadr = -1;
            fieldOrigine.nextadr = -1;
            fieldOrigine.orgCi.overwrite(ci);
            fieldOrigine.build(bufOrgine);
            log.trace(global::java.lang.String.format("-- adr 0x%04x --", new object[] {
                                    global::java.lang.Integer.valueOf(fieldOrigine.startAdr)}));
            lock (raf)
            {
                raf.seek(raf.length());
                raf.write(bufOrgine.array(), 0, FieldOrigine.BIN_SIZE);
            }
            // orgAry gets a copy, so later changes to the live fieldOrigine reach the list only
            // where createNewField copies them explicitly.
            orgAry.add(new FieldOrigine(this.fieldOrigine));
            fieldOrigine.orgCi.overwrite(ci);
        }
        
        public virtual string getFileAbsolutePath()
        {
            if ((this.file == null))
            {
                return "";
            }
            return file.getAbsolutePath();
        }
        
        /// <summary>
        /// Renders a sample as an RMC sentence with checksum. The divisors 460800 and 7680 differ
        /// by a factor of 60, so lonDeg and latDeg are degrees and the Min values are the minutes
        /// left after whole degrees. Course is always 0.
        /// </summary>
        public static string readPointAsRmc(global::jp.mivalia.cr.model.CrCarInfo ci)
        {
            long lon = ci.getLonX128();
            long lat = ci.getLatY128();
            long course = 0L;
            double lonDeg = ((double)((lon / 460800.0)));
            double lonMin = ((double)(((lon / 7680.0) - (60.0 * ((long)(lonDeg))))));
            double latDeg = ((double)((lat / 460800.0)));
            double latMin = ((double)(((lat / 7680.0) - (60.0 * ((long)(latDeg))))));
            // Time and date are taken in UTC, as RMC uses.
            global::java.util.Calendar cal = global::java.util.Calendar.getInstance(global::java.util.TimeZone.getTimeZone("UTC"));
            cal.setTimeInMillis(ci.getUnixtime());
            string sentence = "RMC,";
            // hhmmss.t: milliseconds divided by 100 give a single tenths digit.
            sentence = (sentence + global::java.lang.String.format("%02d%02d%02d.%d,A,", new object[] {
                                                            global::java.lang.Integer.valueOf(cal.get(global::java.util.Calendar.HOUR_OF_DAY)), 
                                                            global::java.lang.Integer.valueOf(cal.get(global::java.util.Calendar.MINUTE)), 
                                                            global::java.lang.Integer.valueOf(cal.get(global::java.util.Calendar.SECOND)), 
                                                            global::java.lang.Integer.valueOf((cal.get(global::java.util.Calendar.MILLISECOND) 
                                                                    / 100))}));
            // A zero or negative latitude is written as south using absolute values; longitude is
            // handled the same way below.
            if ((lat > 0L))
            {
                // %013.10f pads the minutes to width 13 with ten decimals, so 5.5 becomes
                // 05.5000000000 after the degree digits.
                sentence = (sentence + global::java.lang.String.format("%d%013.10f,N,", new object[] {
                                            global::java.lang.Long.valueOf(((long)(latDeg))), 
                                            global::java.lang.Double.valueOf(latMin)}));
            }
            else
            {
                sentence = (sentence + global::java.lang.String.format("%d%013.10f,S,", new object[] {
                                            global::java.lang.Long.valueOf(((long)(global::java.lang.Math.abs(latDeg)))), 
                                            global::java.lang.Double.valueOf(global::java.lang.Math.abs(latMin))}));
            }
            if ((lon > 0L))
            {
                sentence = (sentence + global::java.lang.String.format("%d%013.10f,E,", new object[] {
                                            global::java.lang.Long.valueOf(((long)(lonDeg))), 
                                            global::java.lang.Double.valueOf(lonMin)}));
            }
            else
            {
                sentence = (sentence + global::java.lang.String.format("%d%013.10f,W,", new object[] {
                                            global::java.lang.Long.valueOf(((long)(global::java.lang.Math.abs(lonDeg)))), 
                                            global::java.lang.Double.valueOf(global::java.lang.Math.abs(lonMin))}));
            }
            // Speed in km/h times 0.539956803 gives knots.
            sentence = (sentence + global::java.lang.String.format("%.1f,%d,", new object[] {
                                        global::java.lang.Double.valueOf((0.539956803 
                                                    * ci.getSpdKmh())), 
                                        global::java.lang.Long.valueOf(course)}));
            // ddmmyy: Calendar months start at 0, hence the +1, and subtracting 2000 gives two
            // year digits for years 2000 to 2099.
            sentence = (sentence + global::java.lang.String.format("%02d%02d%02d,,,A", new object[] {
                                        global::java.lang.Integer.valueOf(cal.get(global::java.util.Calendar.DAY_OF_MONTH)), 
                                        global::java.lang.Integer.valueOf((cal.get(global::java.util.Calendar.MONTH) 
                                                    + 1)), 
                                        global::java.lang.Integer.valueOf((cal.get(global::java.util.Calendar.YEAR) 
                                                    - 2000))}));
            // The checksum covers the text between $ and *, so GetCheckSum receives the sentence
            // without them.
            return ("$" + sentence + "*" + Dp3xManager.GetCheckSum(sentence));
        }
        
        /// <summary>
        /// First hardware id as a string, or empty when the header has none.
        /// </summary>
        public virtual string getMacAddress()
        {
            if ((this.header == null))
            {
                return "";
            }
            if ((header.hwIdAry == null))
            {
                return "";
            }
            if ((header.hwIdAry.size() == 0))
            {
                return "";
            }
            return global::java.lang.String.newhelper(((byte[])(header.hwIdAry.get(0))));
        }
        
        /// <summary>
        /// Moves every field in the time range by a metre offset, rewriting only their origin
        /// records in place; the data records after them are not touched. It then sets bit 0 of the
        /// header's file attribute flag and rewrites the header. Exceptions are printed and
        /// swallowed.
        /// </summary>
        public static void offsetDp3xFile(string dp3xPath, double unixtimeFrom, double unixtimeTo, double ofsLenM_X, double ofsLenM_Y)
        {
            try
            {
                Dp3xManager mgr = new Dp3xManager(new global::java.io.File(dp3xPath));
                global::java.util.ArrayList origins = mgr.getFieldOrigineAry();
                // The manager only loads the origins and the header; it is closed before the file
                // is reopened for writing.
                mgr.close();
                global::java.io.RandomAccessFile rw = new global::java.io.RandomAccessFile(dp3xPath, "rw");
                global::jp.mivalia.qualator.gpsutils.LatLon128 latlon = new global::jp.mivalia.qualator.gpsutils.LatLon128();
                global::java.nio.ByteBuffer buf = global::java.nio.ByteBuffer.allocate(FieldOrigine.BIN_SIZE);
                buf.order(global::java.nio.ByteOrder.LITTLE_ENDIAN);
                for (int idx = 0; (idx < origins.size()); idx++)
                {
                    // Same range filter as trimByTime: skip fields wholly before unixtimeFrom or
                    // starting after unixtimeTo.
                    if (((idx < (origins.size() - 1)) 
                                && (((FieldOrigine)(origins.get((idx + 1)))).unixtimems < unixtimeFrom)))
                    {
                        continue;
                    }
                    if (((idx < origins.size()) 
                                && (((FieldOrigine)(origins.get(idx))).unixtimems > unixtimeTo)))
                    {
                        continue;
                    }
                    FieldOrigine forg = ((FieldOrigine)(origins.get(idx)));
                    latlon.mLonX128 = forg.lonx128;
                    latlon.mLatY128 = forg.laty128;
                    convMeterToLatLon128(ofsLenM_X, ofsLenM_Y, latlon);
                    buf.rewind();
                    // Adding 0.5 before the int cast rounds non-negative coordinates to the
                    // nearest unit.
                    forg.lonx128 = ((int)((latlon.mLonX128 + 0.5)));
                    forg.laty128 = ((int)((latlon.mLatY128 + 0.5)));
                    forg.build(buf);
                    lock (rw)
                    {
                        // Origins that lie outside the file are skipped without writing.
                        if ((forg.startAdr < 0))
                        {
                            continue;
                        }
                        if ((forg.startAdr > rw.length()))
                        {
                            continue;
                        }
                        rw.seek(((long)(forg.startAdr)));
                        rw.write(buf.array(), 0, FieldOrigine.BIN_SIZE);
                    }
                }
                // Sets bit 0 of the file attribute flag and keeps the other bits.
                mgr.header.setFileAttrFlg(((byte)((mgr.header.getFileAttrFlg() | 1))));
                rw.seek(0L);
                rw.write(mgr.header.getHeaderBytes(), 0, mgr.header.getHeaderSize());
                rw.close();
            }
            catch (global::System.Exception ex)
            {
                global::java.lang.Exception e = ByteCodeHelper.MapException<global::java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (e == null) throw;
                e.printStackTrace();
            }
        }
        
        /// <summary>
        /// Converts a file read by Dp3BinParser into this format, with longitude, latitude and
        /// speed fields. Each point passes through RMC text and back into a CrCarInfo, then goes
        /// through append, which lays out the fields and fills gaps. An empty RMC string ends the
        /// input.
        /// </summary>
        public static void convertDp3ToDp3x(string dp3Path, string dp3xPath)
        {
            try
            {
                global::java.io.FileInputStream fis = new global::java.io.FileInputStream(new global::java.io.File(dp3Path));
                global::jp.mivalia.qualator.gpsutils.Dp3BinParser parser = new global::jp.mivalia.qualator.gpsutils.Dp3BinParser(((global::java.io.InputStream)(fis)));
                parser.parseHeader();
                global::java.io.File outFile = new global::java.io.File(dp3xPath);
                // Any existing output is removed, so the manager starts with an empty file and a
                // blank header.
                outFile.delete();
                Dp3xManager mgr = new Dp3xManager(outFile);
                mgr.appendHwId(parser.getMacAddressString());
                // Ids are added before prepareHeader so they are part of the written header.
                mgr.appendFieldId(FieldDef.AF_BTGPS_LON());
                mgr.appendFieldId(FieldDef.AF_BTGPS_LAT());
                mgr.appendFieldId(FieldDef.AF_BTGPS_SPDKMH());
                mgr.prepareHeader();
                string rmc = parser.readPointAsRmc();
                while ((rmc.Length > 0))
                {
                    global::jp.mivalia.cr.model.CrCarInfo ci = parseCrCarInfo(rmc);
                    mgr.append(ci);
                    rmc = parser.readPointAsRmc();
                }
                mgr.close();
            }
            catch (global::System.Exception ex)
            {
                global::java.lang.Exception e = ByteCodeHelper.MapException<global::java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (e == null) throw;
                e.printStackTrace();
            }
        }
        
        /// <summary>
        /// Plain trim: only samples in [from, to) are copied, and the permission flag is copied
        /// unchanged.
        /// </summary>
        public static void trimByTime(string dp3xPath, string outPath, long timemsFrom, long timemsTo)
        {
            Dp3xManager.trimByTime(dp3xPath, outPath, timemsFrom, timemsTo, false, false);
        }
        
        /// <summary>
        /// Builds a name of the form time.lon.lat.hash from the first sample and an MD5 of the
        /// whole file. Only paths ending in .dp3x or .mivalia, all lower case or all upper case,
        /// are handled; any other path, or an I/O failure, gives an empty string.
        /// </summary>
        public static string getUploadFileNameBase(string path)
        {
            try
            {
                global::java.security.MessageDigest md = global::java.security.MessageDigest.getInstance("MD5");
                global::java.nio.ByteBuffer buf = global::java.nio.ByteBuffer.allocate(256);
                global::java.io.FileInputStream fis = new global::java.io.FileInputStream(path);
                global::java.io.BufferedInputStream bis = new global::java.io.BufferedInputStream(((global::java.io.InputStream)(fis)));
                while (true)
                {
                    int len = bis.read(buf.array());
                    if ((len <= 0))
                    {
                        break;
                    }
                    md.update(buf.array(), 0, len);
                    buf.clear();
                }
                bis.close();
                fis.close();
                byte[] digest = md.digest();
                global::java.lang.StringBuffer sb = new global::java.lang.StringBuffer();
                // Each digest byte becomes two lowercase hex digits, high nibble first, so the
                // 16-byte MD5 gives 32 characters.
                for (int idx = 0; (idx < digest.Length); idx++)
                {
                    sb.append(global::java.lang.Integer.toHexString(((digest[idx] >> 4) & 15)));
                    sb.append(global::java.lang.Integer.toHexString((digest[idx] & 15)));
                }
                string hash = sb.toString();
                if ((global::java.lang.String.instancehelper_matches(path, ".*\\.dp3x$") 
                            || global::java.lang.String.instancehelper_matches(path, ".*\\.DP3X$")))
                {
                    // The first origin supplies the time and coordinates; a file with no origin
                    // gives an empty string.
                    Dp3xManager mgr = new Dp3xManager(new global::java.io.File(path));
                    if ((mgr.orgAry == null))
                    {
                        return "";
                    }
                    if ((mgr.orgAry.size() == 0))
                    {
                        return "";
                    }
                    mgr.close();
                    return (global::java.lang.String.format("%d.%d.%d", new object[] {
                                                    global::java.lang.Long.valueOf(((FieldOrigine)(mgr.orgAry.get(0))).unixtimems), 
                                                    global::java.lang.Integer.valueOf(((FieldOrigine)(mgr.orgAry.get(0))).lonx128), 
                                                    global::java.lang.Integer.valueOf(((FieldOrigine)(mgr.orgAry.get(0))).laty128)}) 
                                + "." + hash);
                }
                if ((global::java.lang.String.instancehelper_matches(path, ".*\\.mivalia$") 
                            || global::java.lang.String.instancehelper_matches(path, ".*\\.MIVALIA$")))
                {
                    // For .mivalia only the first point is read, going through RMC text as
                    // convertDp3ToDp3x does.
                    global::jp.mivalia.qualator.gpsutils.Dp3BinParser parser = new global::jp.mivalia.qualator.gpsutils.Dp3BinParser(((global::java.io.InputStream)(new global::java.io.BufferedInputStream(((global::java.io.InputStream)(new global::java.io.FileInputStream(path)))))));
                    parser.parseHeader();
                    global::jp.mivalia.socket.RmcParser rmcParser = new global::jp.mivalia.socket.RmcParser();
                    rmcParser.appendMsg(parser.readPointAsRmc());
                    global::jp.mivalia.cr.model.CrCarInfo ci = rmcParser.getCrCarInfo();
                    parser.close();
                    if ((ci == null))
                    {
                        return "";
                    }
                    return (global::java.lang.String.format("%d.%d.%d", new object[] {
                                                    global::java.lang.Long.valueOf(ci.getUnixtime()), 
                                                    global::java.lang.Long.valueOf(ci.getLonX128()), 
                                                    global::java.lang.Long.valueOf(ci.getLatY128())}) 
                                + "." + hash);
                }
            }
            catch (global::java.security.NoSuchAlgorithmException e)
            {
                e.printStackTrace();
            }
            catch (global::java.io.IOException e)
            {
                e.printStackTrace();
            }
            return "";
        }
        
        /// <summary>
        /// Reads the last record in the file, one record back from the end. Returns null when that
        /// offset lies in no field's data area or the record doesn't fit.
        /// </summary>
        [Throws(new string[] {
                    "java.io.IOException"})]
        public virtual global::jp.mivalia.cr.model.CrCarInfo getCurrent()
        {
            lock (raf)
            {
                long pos = (raf.length() 
                            - ((long)(header.geteFieldSize())));
                raf.seek(pos);
                FieldOrigine forg = getFieldOrigine(pos);
                if ((forg == null))
                {
                    return null;
                }
                if (!_readCrCarInfo(cians, forg))
                {
                    return null;
                }
            }
            return cians;
        }
        
        /// <summary>
        /// Returns a sample at an exact time, interpolated between neighbouring records. The
        /// rounded lookup may land on a record after or before the requested time. The neighbour on
        /// the other side is then read into cians while cians2 keeps the first record, and
        /// CrCarInfo.intermidiate receives the earlier sample first.
        /// </summary>
        [Throws(new string[] {
                    "java.io.IOException"})]
        public virtual global::jp.mivalia.cr.model.CrCarInfo getIntermidi(long unixtimems)
        {
            long pos = getReadPositioin(unixtimems);
            FieldOrigine forg = getFieldOrigine(pos);
            global::jp.mivalia.cr.model.CrCarInfo found = GetCarInfoAtPosition(forg, pos);
            if ((found == null))
            {
                return null;
            }
            // Copied out because the neighbour read below overwrites cians.
            cians2.overwrite(found);
            if ((cians2.getUnixtime() == unixtimems))
            {
                return cians2;
            }
            if ((cians2.getUnixtime() > unixtimems))
            {
                // The found record is later, so read the one before it; getPrevPosition steps back
                // two records from posLastRead.
                GetCarInfoAtPosition(forg, getPrevPosition());
                global::jp.mivalia.cr.model.CrCarInfo.intermidiate(cians, cians2, unixtimems);
                return cians;
            }
            else
            {
                // The found record is earlier, so read the one after it, which starts at
                // posLastRead.
                GetCarInfoAtPosition(forg, getReadPosition());
                global::jp.mivalia.cr.model.CrCarInfo.intermidiate(cians2, cians, unixtimems);
                return cians2;
            }
        }
        
        /// <summary>
        /// Closes the handle, then removes the file if it still exists.
        /// </summary>
        [Throws(new string[] {
                    "java.io.IOException"})]
        public virtual void closeDelete()
        {
            this.raf.close();
            if (file.exists())
            {
                file.delete();
            }
        }
        
        /// <summary>
        /// Closes the handle, creates the target's parent directories if needed, renames the file
        /// and reopens it read-write at the new path. This method locks on the instance, whereas
        /// reads and appends lock on raf.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        [Throws(new string[] {
                    "java.io.IOException"})]
        public virtual void moveTo(global::java.io.File file)
        {
            raf.close();
            if ((file.getParentFile().exists() == false))
            {
                file.getParentFile().mkdirs();
            }
            this.file.renameTo(file);
            this.file = file;
            this.raf = new global::java.io.RandomAccessFile(file, "rw");
        }
    }
}
