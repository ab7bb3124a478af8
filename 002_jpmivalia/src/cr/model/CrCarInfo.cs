/*
 * Holds one timestamped sample of position, speed and other readings, and converts it to and from
 * a comma-separated line. Every numeric field starts at -1 and every string starts empty, so any
 * value no input supplied stays at that marker. overwrite(string) reads the same layout that
 * toString writes, and overwrite(CrCarInfo) copies another sample. Each constructor resets all
 * fields before handing off to one of these. intermidiate blends a sample toward a later one at a
 * given time, and parseLineLap4Log reads a shorter five-value layout.
 */
namespace jp.mivalia.cr.model {

public class CrCarInfo : global::java.lang.Object {
    
    /// <summary>
    /// Each numeric field starts at -1, the UNDEF value, and each string starts empty. A reading
    /// that really is -1 cannot be told apart from an unset one.
    /// </summary>
    private long unixtime = -1L;
    
    private long lonX128 = -1L;
    
    private long latY128 = -1L;
    
    private float spdKmh = -1f;
    
    private float gx = -1f;
    
    private float gy = -1f;
    
    /// <summary>
    /// spodo and fuel are doubles, but overwrite(string) rounds them to float precision before
    /// storing them. Only the setters and overwrite(CrCarInfo) carry full double values.
    /// </summary>
    private double spodo = -1;
    
    private double fuel = -1;
    
    private float hv_accp = -1f;
    
    private short brake_flag = -1;
    
    private string shift_pos = "";
    
    private short sd_sw = -1;
    
    private float st_angle = -1f;
    
    private float ctrl_sp = -1f;
    
    private float yrs = -1f;
    
    private string tm = "";
    
    private float p_gx = -1f;
    
    private float p_gy = -1f;
    
    private float p_gz = -1f;
    
    private float p_ori_azi = -1f;
    
    private float p_ori_pitch = -1f;
    
    private float p_ori_roll = -1f;
    
    private float p_gyro_x = -1f;
    
    private float p_gyro_y = -1f;
    
    private float p_gyro_z = -1f;
    
    /// <summary>
    /// deg is filled only by parseLineLap4Log and setDeg. overwrite(CrCarInfo) does not copy it, so
    /// a copied sample keeps -1.
    /// </summary>
    private int deg = -1;
    
    /// <summary>
    /// height and the df_ fields are set only by their setters, the constructors and
    /// overwrite(CrCarInfo). The line parser, toString and intermidiate leave them out.
    /// </summary>
    private float height = -1f;
    private float df_turbo = -1f;
    private float df_oilpres = -1f;
    private float df_fuelpres = -1f;
    private float df_extemp = -1f;
    private float df_voltage = -1f;
    private float df_intaledeg = -1f;
    private float df_waterdeg = -1f;
    private float df_oildeg = -1f;
    private float df_rpm = -1f;
    
    private const long UNDEF = -1L;
    
    /// <summary>
    /// kind starts null and overwrite(CrCarInfo) does not copy it. setKind stores the caller's
    /// array itself, so later changes to that array show through getKind.
    /// </summary>
    private int[] kind;
    
    /// <summary>
    /// Parses a line over the current values in place, in the field order toString writes. The
    /// first value that fails to parse ends its block in the catch. Fields before it take new
    /// values, and fields after it keep what they held before the call, not -1.
    /// </summary>
    public virtual void overwrite(string line) {
        if (line == null)
            return;
        
        // Splits as Java String.split does, which drops trailing empty fields. A line ending in
        // commas can therefore count fewer than 15 fields and be ignored.
        string[] a = global::java.lang.String.instancehelper_split(line, ",");
        // With fewer than 15 fields nothing changes, not even the leading fields that are present.
        if (a.Length < 15)
            return;
        
        // i tracks the next field of the first block; the phone block below starts at its own
        // fixed column.
        int i = 0;
        try {
            unixtime = global::java.lang.Long.parseLong(a[i]);
            i++;
            lonX128 = global::java.lang.Long.parseLong(a[i]);
            i++;
            latY128 = global::java.lang.Long.parseLong(a[i]);
            i++;
            spdKmh = (float) global::java.lang.Double.parseDouble(a[i]);
            i++;
            gx = (float) global::java.lang.Double.parseDouble(a[i]);
            i++;
            gy = (float) global::java.lang.Double.parseDouble(a[i]);
            i++;
            spodo = (float) global::java.lang.Double.parseDouble(a[i]);
            i++;
            fuel = (float) global::java.lang.Double.parseDouble(a[i]);
            i++;
            hv_accp = (float) global::java.lang.Double.parseDouble(a[i]);
            i++;
            // brake_flag and sd_sw are narrowed to a signed byte, so values outside -128..127
            // wrap: a field of 200 is stored as -56.
            brake_flag = (sbyte) (int) global::java.lang.Long.parseLong(a[i]);
            i++;
            shift_pos = a[i];
            i++;
            sd_sw = (sbyte) (int) global::java.lang.Long.parseLong(a[i]);
            i++;
            st_angle = (float) global::java.lang.Double.parseDouble(a[i]);
            i++;
            ctrl_sp = (float) global::java.lang.Double.parseDouble(a[i]);
            i++;
            yrs = (float) global::java.lang.Double.parseDouble(a[i]);
            i++;
            // A 15-field line stops here and leaves tm unchanged; tm is read only from a 16th
            // field.
            if (a.Length > 15) {
                tm = a[i];
                i++;
            }
        }
        catch (global::java.lang.Exception) {
        }
        
        // It expects tm at index 15 and nine values at 16 to 24; more than 25 fields are ignored.
        // Like the first block, a bad value keeps the fields before it and drops the rest.
        if (a.Length > 24) {
            i = 16;
            try {
                p_gx = (float) global::java.lang.Double.parseDouble(a[i]);
                i++;
                p_gy = (float) global::java.lang.Double.parseDouble(a[i]);
                i++;
                p_gz = (float) global::java.lang.Double.parseDouble(a[i]);
                i++;
                p_ori_azi = (float) global::java.lang.Double.parseDouble(a[i]);
                i++;
                p_ori_pitch = (float) global::java.lang.Double.parseDouble(a[i]);
                i++;
                p_ori_roll = (float) global::java.lang.Double.parseDouble(a[i]);
                i++;
                p_gyro_x = (float) global::java.lang.Double.parseDouble(a[i]);
                i++;
                p_gyro_y = (float) global::java.lang.Double.parseDouble(a[i]);
                i++;
                p_gyro_z = (float) global::java.lang.Double.parseDouble(a[i]);
                i++;
            }
            catch (global::java.lang.Exception) {
            }
        }
    }
    
    /// <summary>
    /// Copies every field of ci except deg and kind. A null ci leaves this object unchanged, and
    /// strings are assigned by reference.
    /// </summary>
    public virtual void overwrite(global::jp.mivalia.cr.model.CrCarInfo ci) {
        if (ci == null)
            return;
        
        unixtime = ci.unixtime;
        lonX128 = ci.lonX128;
        latY128 = ci.latY128;
        spdKmh = ci.spdKmh;
        gx = ci.gx;
        gy = ci.gy;
        spodo = (double) ci.spodo;
        fuel = (double) ci.fuel;
        hv_accp = ci.hv_accp;
        brake_flag = ci.brake_flag;
        shift_pos = ci.shift_pos;
        sd_sw = ci.sd_sw;
        st_angle = ci.st_angle;
        ctrl_sp = ci.ctrl_sp;
        yrs = ci.yrs;
        tm = ci.tm;
        p_gx = ci.p_gx;
        p_gy = ci.p_gy;
        p_gz = ci.p_gz;
        p_ori_azi = ci.p_ori_azi;
        p_ori_pitch = ci.p_ori_pitch;
        p_ori_roll = ci.p_ori_roll;
        p_gyro_x = ci.p_gyro_x;
        p_gyro_y = ci.p_gyro_y;
        p_gyro_z = ci.p_gyro_z;
        height = ci.height;
        df_turbo = ci.df_turbo;
        df_oilpres = ci.df_oilpres;
        df_fuelpres = ci.df_fuelpres;
        df_extemp = ci.df_extemp;
        df_voltage = ci.df_voltage;
        df_intaledeg = ci.df_intaledeg;
        df_waterdeg = ci.df_waterdeg;
        df_oildeg = ci.df_oildeg;
        df_rpm = ci.df_rpm;
    }
    
    /// <summary>
    /// Sets every field to its unset marker; the other two constructors repeat this reset before
    /// filling in values.
    /// </summary>
    public CrCarInfo() {
        {
            unixtime = -1L;
            lonX128 = -1L;
            latY128 = -1L;
            spdKmh = -1f;
            deg = -1;
            gx = -1f;
            gy = -1f;
            kind = null;
            spodo = -1;
            fuel = -1;
            hv_accp = -1f;
            brake_flag = -1;
            shift_pos = "";
            sd_sw = -1;
            st_angle = -1f;
            ctrl_sp = -1f;
            yrs = -1f;
            tm = "";
            p_gx = -1f;
            p_gy = -1f;
            p_gz = -1f;
            p_ori_azi = -1f;
            p_ori_pitch = -1f;
            p_ori_roll = -1f;
            p_gyro_x = -1f;
            p_gyro_y = -1f;
            p_gyro_z = -1f;
            height = -1f; df_turbo = -1f; df_oilpres = -1f; df_fuelpres = -1f; df_extemp = -1f; df_voltage = -1f; df_intaledeg = -1f; df_waterdeg = -1f; df_oildeg = -1f; df_rpm = -1f;
            return;
        }
    }
    
    /// <summary>
    /// Writes the 25-field layout that overwrite(string) reads: the first 15 values, tm, then the
    /// nine values of the second block. Floats are rounded to one decimal place, except gx and gy
    /// at two. A parsed-back sample loses precision, so spdKmh 42.37 returns as 42.4. height, deg,
    /// kind and the df_ fields are not written.
    /// </summary>
    public override string toString() {
        global::java.lang.StringBuilder sb = new global::java.lang.StringBuilder();
        sb.append(global::java.lang.String.format("%d,%d,%d,%.1f", new object[] {
            global::java.lang.Long.valueOf(unixtime),
            global::java.lang.Long.valueOf(lonX128),
            global::java.lang.Long.valueOf(latY128),
            global::java.lang.Float.valueOf(spdKmh)}));
        sb.append(global::java.lang.String.format(",%.2f,%.2f,%.1f,%.1f,%.1f,%d,", new object[] {
            global::java.lang.Float.valueOf(gx),
            global::java.lang.Float.valueOf(gy),
            global::java.lang.Double.valueOf(spodo),
            global::java.lang.Double.valueOf(fuel),
            global::java.lang.Float.valueOf(hv_accp),
            global::java.lang.Short.valueOf(brake_flag)}));
        // shift_pos and tm are written as they are, so an empty value leaves an empty field
        // between two commas.
        sb.append(shift_pos);
        sb.append(global::java.lang.String.format(",%d,%.1f,%.1f,%.1f,", new object[] {
            global::java.lang.Short.valueOf(sd_sw),
            global::java.lang.Float.valueOf(st_angle),
            global::java.lang.Float.valueOf(ctrl_sp),
            global::java.lang.Float.valueOf(yrs)}));
        sb.append(tm);
        sb.append(global::java.lang.String.format(",%.1f,%.1f,%.1f", new object[] {
            global::java.lang.Float.valueOf(p_gx),
            global::java.lang.Float.valueOf(p_gy),
            global::java.lang.Float.valueOf(p_gz)}));
        sb.append(global::java.lang.String.format(",%.1f,%.1f,%.1f", new object[] {
            global::java.lang.Float.valueOf(p_ori_azi),
            global::java.lang.Float.valueOf(p_ori_pitch),
            global::java.lang.Float.valueOf(p_ori_roll)}));
        sb.append(global::java.lang.String.format(",%.1f,%.1f,%.1f", new object[] {
            global::java.lang.Float.valueOf(p_gyro_x),
            global::java.lang.Float.valueOf(p_gyro_y),
            global::java.lang.Float.valueOf(p_gyro_z)}));
        return sb.toString();
    }
    
    /// <summary>
    /// Resets every field, then parses line with overwrite(string). A null, short or partly bad
    /// line leaves the missing fields at -1 or empty rather than throwing.
    /// </summary>
    public CrCarInfo(string line) {
        {
            unixtime = -1L;
            lonX128 = -1L;
            latY128 = -1L;
            spdKmh = -1f;
            deg = -1;
            gx = -1f;
            gy = -1f;
            kind = null;
            spodo = -1;
            fuel = -1;
            hv_accp = -1f;
            brake_flag = -1;
            shift_pos = "";
            sd_sw = -1;
            st_angle = -1f;
            ctrl_sp = -1f;
            yrs = -1f;
            tm = "";
            p_gx = -1f;
            p_gy = -1f;
            p_gz = -1f;
            p_ori_azi = -1f;
            p_ori_pitch = -1f;
            p_ori_roll = -1f;
            p_gyro_x = -1f;
            p_gyro_y = -1f;
            p_gyro_z = -1f;
            height = -1f; df_turbo = -1f; df_oilpres = -1f; df_fuelpres = -1f; df_extemp = -1f; df_voltage = -1f; df_intaledeg = -1f; df_waterdeg = -1f; df_oildeg = -1f; df_rpm = -1f;
            this.overwrite(line);
            return;
        }
    }
    
    /// <summary>
    /// Builds a copy of ci with deg and kind left at -1 and null. A null ci gives an all-unset
    /// sample.
    /// </summary>
    public CrCarInfo(global::jp.mivalia.cr.model.CrCarInfo ci) {
        {
            unixtime = -1L;
            lonX128 = -1L;
            latY128 = -1L;
            spdKmh = -1f;
            deg = -1;
            gx = -1f;
            gy = -1f;
            kind = null;
            spodo = -1;
            fuel = -1;
            hv_accp = -1f;
            brake_flag = -1;
            shift_pos = "";
            sd_sw = -1;
            st_angle = -1f;
            ctrl_sp = -1f;
            yrs = -1f;
            tm = "";
            p_gx = -1f;
            p_gy = -1f;
            p_gz = -1f;
            p_ori_azi = -1f;
            p_ori_pitch = -1f;
            p_ori_roll = -1f;
            p_gyro_x = -1f;
            p_gyro_y = -1f;
            p_gyro_z = -1f;
            height = -1f; df_turbo = -1f; df_oilpres = -1f; df_fuelpres = -1f; df_extemp = -1f; df_voltage = -1f; df_intaledeg = -1f; df_waterdeg = -1f; df_oildeg = -1f; df_rpm = -1f;
            this.overwrite(ci);
            return;
        }
    }
    
    /// <summary>
    /// Moves val in place to the straight-line blend between itself and constLargerVal at
    /// unixtimems; constLargerVal is only read. The two unixtime values must differ, since rate
    /// divides by their gap. rate is not clamped, so a time outside the pair extrapolates. Unset -1
    /// readings are blended like real ones. brake_flag, shift_pos, sd_sw, tm, deg, height and the
    /// df_ fields keep val's values.
    /// </summary>
    public static void intermidiate(global::jp.mivalia.cr.model.CrCarInfo val, global::jp.mivalia.cr.model.CrCarInfo constLargerVal, long unixtimems) {
        // rate is worked out in float. Example: val.unixtime 1000, constLargerVal.unixtime 2000
        // and unixtimems 1250 give rate 0.25, so spdKmh values of 40 and 60 blend to 45.
        double rate = (float) (unixtimems - val.unixtime) / (float) (constLargerVal.unixtime - val.unixtime);
        // Blended by the same rate, unixtime ends at about unixtimems, within float rounding.
        val.unixtime = (long) (val.unixtime + (constLargerVal.unixtime - val.unixtime) * rate);
        val.lonX128 = (long) (val.lonX128 + (constLargerVal.lonX128 - val.lonX128) * rate);
        val.latY128 = (long) (val.latY128 + (constLargerVal.latY128 - val.latY128) * rate);
        val.spdKmh = (float) (val.spdKmh + (constLargerVal.spdKmh - val.spdKmh) * rate);
        val.gx = (float) (val.gx + (constLargerVal.gx - val.gx) * rate);
        val.gy = (float) (val.gy + (constLargerVal.gy - val.gy) * rate);
        val.spodo = (double) (val.spodo + (constLargerVal.spodo - val.spodo) * rate);
        val.fuel = (double) (val.fuel + (constLargerVal.fuel - val.fuel) * rate);
        val.hv_accp = (float) (val.hv_accp + (constLargerVal.hv_accp - val.hv_accp) * rate);
        val.st_angle = (float) (val.st_angle + (constLargerVal.st_angle - val.st_angle) * rate);
        val.ctrl_sp = (float) (val.ctrl_sp + (constLargerVal.ctrl_sp - val.ctrl_sp) * rate);
        val.yrs = (float) (val.yrs + (constLargerVal.yrs - val.yrs) * rate);
        val.p_gx = (float) (val.p_gx + (constLargerVal.p_gx - val.p_gx) * rate);
        val.p_gy = (float) (val.p_gy + (constLargerVal.p_gy - val.p_gy) * rate);
        val.p_gz = (float) (val.p_gz + (constLargerVal.p_gz - val.p_gz) * rate);
        val.p_ori_azi = (float) (val.p_ori_azi + (constLargerVal.p_ori_azi - val.p_ori_azi) * rate);
        val.p_ori_pitch = (float) (val.p_ori_pitch + (constLargerVal.p_ori_pitch - val.p_ori_pitch) * rate);
        val.p_ori_roll = (float) (val.p_ori_roll + (constLargerVal.p_ori_roll - val.p_ori_roll) * rate);
        val.p_gyro_x = (float) (val.p_gyro_x + (constLargerVal.p_gyro_x - val.p_gyro_x) * rate);
        val.p_gyro_y = (float) (val.p_gyro_y + (constLargerVal.p_gyro_y - val.p_gyro_y) * rate);
        val.p_gyro_z = (float) (val.p_gyro_z + (constLargerVal.p_gyro_z - val.p_gyro_z) * rate);
    }
    
    /// <summary>
    /// Reads a shorter line into a new sample. Columns 1 to 5 give unixtime, lonX128, latY128,
    /// spdKmh and deg; column 0 and any column past 5 are ignored.
    /// </summary>
    public static global::jp.mivalia.cr.model.CrCarInfo parseLineLap4Log(string line) {
        global::jp.mivalia.cr.model.CrCarInfo ci;
        ci = new global::jp.mivalia.cr.model.CrCarInfo();
        string[] a;
        a = global::java.lang.String.instancehelper_split(line, ",");
        // Fewer than six fields yields null rather than an unset sample.
        if (a.Length < 6)
            return null;
        
        try {
            ci.unixtime = global::java.lang.Long.parseLong(a[1]);
            ci.lonX128 = global::java.lang.Long.parseLong(a[2]);
            ci.latY128 = global::java.lang.Long.parseLong(a[3]);
            ci.spdKmh = (float) global::java.lang.Double.parseDouble(a[4]);
            // deg is parsed as a double and truncated toward zero, so "123.7" becomes 123 and
            // "-0.5" becomes 0.
            ci.deg = (int) global::java.lang.Double.parseDouble(a[5]);
        }
        catch (global::java.lang.Exception) {
        }
        // A bad value stops parsing, but the sample is still returned with that field and the ones
        // after it at -1. Those markers are the only sign of a partial parse.
        return ci;
    }
    
    public virtual long getLonX128() {
        return lonX128;
    }
    
    public virtual void setLonX128(long lonX128) {
        this.lonX128 = lonX128;
    }
    
    public virtual long getLatY128() {
        return latY128;
    }
    
    public virtual void setLatY128(long latY128) {
        this.latY128 = latY128;
    }
    
    public virtual float getSpdKmh() {
        return spdKmh;
    }
    
    public virtual void setSpdKmh(float spdKmh) {
        this.spdKmh = spdKmh;
    }
    
    public virtual float getGx() {
        return gx;
    }
    
    public virtual void setGx(float gx) {
        this.gx = gx;
    }
    
    public virtual float getGy() {
        return gy;
    }
    
    public virtual void setGy(float gy) {
        this.gy = gy;
    }
    
    public virtual int getDeg() {
        return deg;
    }
    
    public virtual void setDeg(int deg) {
        this.deg = deg;
    }
    
    /// <summary>
    /// Returns the -1 marker that the numeric fields start with.
    /// </summary>
    public virtual long getUNDEF() {
        return UNDEF;
    }
    
    public virtual long getUnixtime() {
        return unixtime;
    }
    
    public virtual void setUnixtime(long unixtime) {
        this.unixtime = unixtime;
    }
    
    public virtual int[] getKind() {
        return kind;
    }
    
    public virtual void setKind(int[] kind) {
        this.kind = kind;
    }
    
    public virtual double getSpodo() {
        return spodo;
    }
    
    public virtual void setSpodo(double spodo) {
        this.spodo = (double) spodo;
    }
    
    public virtual double getFuel() {
        return fuel;
    }
    
    public virtual void setFuel(double fuel) {
        this.fuel = (double) fuel;
    }
    
    public virtual float getHv_accp() {
        return hv_accp;
    }
    
    public virtual void setHv_accp(float hv_accp) {
        this.hv_accp = hv_accp;
    }
    
    public virtual short getBrake_flag() {
        return brake_flag;
    }
    
    /// <summary>
    /// The byte argument (0 to 255) is reinterpreted as signed, so 200 is stored as -56.
    /// </summary>
    public virtual void setBrake_flag(byte brake_flag) {
        int brake_flag_1;
        brake_flag_1 = (sbyte) brake_flag;
        this.brake_flag = (short) brake_flag_1;
    }
    
    public virtual string getShift_pos() {
        return shift_pos;
    }
    
    public virtual void setShift_pos(string shift_pos) {
        this.shift_pos = shift_pos;
    }
    
    public virtual short getSd_sw() {
        return sd_sw;
    }
    
    /// <summary>
    /// Uses the same signed reinterpretation as setBrake_flag, so 255 is stored as -1, the unset
    /// marker.
    /// </summary>
    public virtual void setSd_sw(byte sd_sw) {
        int sd_sw_1;
        sd_sw_1 = (sbyte) sd_sw;
        this.sd_sw = (short) sd_sw_1;
    }
    
    public virtual float getSt_angle() {
        return st_angle;
    }
    
    public virtual void setSt_angle(float st_angle) {
        this.st_angle = st_angle;
    }
    
    public virtual float getCtrl_sp() {
        return ctrl_sp;
    }
    
    public virtual void setCtrl_sp(float ctrl_sp) {
        this.ctrl_sp = ctrl_sp;
    }
    
    public virtual string getTm() {
        return tm;
    }
    
    public virtual void setTm(string tm) {
        this.tm = tm;
    }
    
    public virtual float getYrs() {
        return yrs;
    }
    
    public virtual void setYrs(float yrs) {
        this.yrs = yrs;
    }
    
    public virtual float getP_gx() {
        return p_gx;
    }
    
    public virtual void setP_gx(float p_gx) {
        this.p_gx = p_gx;
    }
    
    public virtual float getP_gy() {
        return p_gy;
    }
    
    public virtual void setP_gy(float p_gy) {
        this.p_gy = p_gy;
    }
    
    public virtual float getP_gz() {
        return p_gz;
    }
    
    public virtual void setP_gz(float p_gz) {
        this.p_gz = p_gz;
    }
    
    public virtual float getP_ori_azi() {
        return p_ori_azi;
    }
    
    public virtual void setP_ori_azi(float p_ori_azi) {
        this.p_ori_azi = p_ori_azi;
    }
    
    public virtual float getP_ori_pitch() {
        return p_ori_pitch;
    }
    
    public virtual void setP_ori_pitch(float p_ori_pitch) {
        this.p_ori_pitch = p_ori_pitch;
    }
    
    public virtual float getP_ori_roll() {
        return p_ori_roll;
    }
    
    public virtual void setP_ori_roll(float p_ori_roll) {
        this.p_ori_roll = p_ori_roll;
    }
    
    public virtual float getP_gyro_x() {
        return p_gyro_x;
    }
    
    public virtual void setP_gyro_x(float p_gyro_x) {
        this.p_gyro_x = p_gyro_x;
    }
    
    public virtual float getP_gyro_y() {
        return p_gyro_y;
    }
    
    public virtual void setP_gyro_y(float p_gyro_y) {
        this.p_gyro_y = p_gyro_y;
    }
    
    public virtual float getP_gyro_z() {
        return p_gyro_z;
    }
    
    public virtual void setP_gyro_z(float p_gyro_z) {
        this.p_gyro_z = p_gyro_z;
    }
    
    public virtual float getHeight() { return height; }
    public virtual void setHeight(float height) { this.height = height; }
    
    public virtual float getDf_turbo() { return df_turbo; }
    public virtual void setDf_turbo(float df_turbo) { this.df_turbo = df_turbo; }
    
    public virtual float getDf_oilpres() { return df_oilpres; }
    public virtual void setDf_oilpres(float df_oilpres) { this.df_oilpres = df_oilpres; }
    
    public virtual float getDf_fuelpres() { return df_fuelpres; }
    public virtual void setDf_fuelpres(float df_fuelpres) { this.df_fuelpres = df_fuelpres; }
    
    public virtual float getDf_extemp() { return df_extemp; }
    public virtual void setDf_extemp(float df_extemp) { this.df_extemp = df_extemp; }
    
    public virtual float getDf_voltage() { return df_voltage; }
    public virtual void setDf_voltage(float df_voltage) { this.df_voltage = df_voltage; }
    
    public virtual float getDf_intaledeg() { return df_intaledeg; }
    public virtual void setDf_intaledeg(float df_intaledeg) { this.df_intaledeg = df_intaledeg; }
    
    public virtual float getDf_waterdeg() { return df_waterdeg; }
    public virtual void setDf_waterdeg(float df_waterdeg) { this.df_waterdeg = df_waterdeg; }
    
    public virtual float getDf_oildeg() { return df_oildeg; }
    public virtual void setDf_oildeg(float df_oildeg) { this.df_oildeg = df_oildeg; }
    
    public virtual float getDf_rpm() { return df_rpm; }
    public virtual void setDf_rpm(float df_rpm) { this.df_rpm = df_rpm; }
}

}
