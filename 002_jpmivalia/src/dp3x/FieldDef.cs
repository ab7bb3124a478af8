/*
 * Encodes and decodes single telemetry fields of a packed binary record, each FieldDef pairing a
 * numeric id with a declared width in bits. build writes the field's value from a CrCarInfo into a
 * java.nio.ByteBuffer, storing GPS longitude and latitude as 16-bit differences from an origin
 * record, and parse reads the same bytes back into a CrCarInfo, adding the origin back. buildUndef
 * writes a placeholder of the same width, while getValue and getLegend give an unscaled value and
 * a text label for the same id. Because build, buildUndef and parse advance the buffer by a width
 * fixed per id, fields must be read in exactly the order and set in which they were written, with
 * the same origin record. The static AF_ factories create the descriptors with their ids and bit
 * widths.
 */
using System;



using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;
using Runtime = global::IKVM.Runtime;
namespace jp.mivalia.dp3x
{
	/// <summary>
	/// Instances hold no measurement of their own; every method switches on id, so the behaviour is
	/// fixed by the id the instance was created with.
	/// </summary>
	public class FieldDef : Object
	{
		
		/// <summary>
		/// Both arguments are narrowed to short with unchecked casts, so ids above 32767 become
		/// negative: the padding id 65281 is stored as -255.
		/// </summary>
		public FieldDef(int id, int size)
		{
			this.id = 0;
			this.bitSize = 0;
			this.id = unchecked((short) id);
			this.bitSize = unchecked((short) size);
		}
		
		
		/// <summary>
		/// Writes the encoded bytes of this field from cur; org is read only for longitude and
		/// latitude. For every id with a case here the number of bytes written equals bitSize / 8
		/// as set by the matching AF_ factory; ids without a case write nothing and leave the
		/// buffer position unchanged.
		/// </summary>
		virtual public void  build(java.nio.ByteBuffer buf, jp.mivalia.cr.model.CrCarInfo cur, jp.mivalia.cr.model.CrCarInfo org)
		{
			switch (id)
			{
				
				
				// The difference cur minus org is narrowed to 16 bits, so it must lie in
				// -32768..32767 to read back unchanged; 0x7FFF is also the marker that buildUndef
				// writes and parse treats as undefined.
				case ID_BTGPS_LON: 
					buf.putShort((System.Int16) (cur.getLonX128() - org.getLonX128()));
					break;
				
				
				case ID_BTGPS_LAT: 
					buf.putShort((System.Int16) (cur.getLatY128() - org.getLatY128()));
					break;
				
				
				// Tenths of km/h, truncated toward zero: 63.47 km/h becomes 634, and parse turns
				// 634 back into 63.4.
				case ID_BTGPS_SPDKMH: 
					buf.putShort((short) (int) ((double) 10 * cur.getSpdKmh()));
					break;
				
				
				case ID_CAR_ACCL_PEDAL: 
					buf.put((byte) (int) cur.getHv_accp());
					break;
					
					// 0.25ｍ/s^2/LSB
				
				
				case ID_CAN_ACC_GX: 
					// One signed byte in steps of 0.245 m/s² through GToMPS2Byte, so only about
					// -3.2 G to +3.17 G fit.
					buf.put((byte) GToMPS2Byte(cur.getGx()));
					break;
				
				
				case ID_CAN_ACC_GY: 
					buf.put((byte) GToMPS2Byte(cur.getGy()));
					break;
				
				case ID_CAN_ODO: 
					// Odometer and fuel are truncated to int and written as 4 bytes each.
					buf.putInt((int) cur.getSpodo());
					break;
				
				case ID_CAN_FUEL: 
					buf.putInt((int) cur.getFuel());
					break;
				
				case ID_CAR_BRAKE_PEDAL: 
					buf.put((byte) cur.getBrake_flag());
					break;
				
				case ID_CAN_SHIFT_POS: 
					// The shift position is held as a string; Int32.TryParse leaves shift_pos at 0
					// when the text is not an integer, so "3" writes 3 while "D" or null writes 0.
					// Only values in -128..127 survive parse, which reads the byte as signed.
					int shift_pos = 0;

                        System.Int32.TryParse(cur.getShift_pos(), out shift_pos);
                    

					buf.put((byte) shift_pos);
					break;
				
				
				case ID_CAN_STEER_ANGLE: 
					// The steering angle is stored in whole units with the fraction dropped, as a
					// signed 16-bit value.
					buf.putShort((short) (int) cur.getSt_angle());
					break;
				
				
				case ID_CAN_CTRL_SPD: 
					buf.putShort((short) (int) ((double) 10 * cur.getCtrl_sp()));
					break;
				
				
				case ID_CAN_YAW: 
					// One step is 0.244 deg/s: 10 deg/s gives 40.98, truncated to 40, and parse
					// returns 40 * 0.244 = 9.76; the 16-bit range covers about ±7995 deg/s.
					buf.putShort((short) (int) (cur.getYrs() / 0.244f)); // 8000 / 2048 / 16
					break;
				
				
				case ID_SP_GX: 
					buf.put((byte) GToMPS2Byte(cur.getP_gx()));
					break;
				
				
				case ID_SP_GY: 
					buf.put((byte) GToMPS2Byte(cur.getP_gy()));
					break;
				
				
				case ID_SP_GZ: 
					buf.put((byte) GToMPS2Byte(cur.getP_gz()));
					break;
					
					// 度/2/LSB
				
				
				case ID_SP_DIR_AZI: 
                    // Azimuth is shifted by -180 and halved into a signed byte with truncation:
                    // 270 deg gives 45 and 0 deg gives -90 (byte 166), and parse restores 45*2+180
                    // = 270 and -90*2+180 = 0. Odd angles lose a degree, so 271 also reads back as
                    // 270.
                    buf.put((byte) (int) ((cur.getP_ori_azi() - 180f) / 2f));
					break;
				
				
				case ID_SP_DIR_PITCH: 
                    // Pitch is halved without an offset, so -45 deg is stored as -22 and reads
                    // back as -44.
                    buf.put((byte) (int) ((cur.getP_ori_pitch() + 0f) / 2f));
					break;
				
				
				case ID_SP_DIR_ROLL: 
                    // Roll is stored in whole degrees without scaling; parse reads the byte as
                    // signed, so only -128..127 reads back unchanged.
                    buf.put((byte) (int) (cur.getP_ori_roll() + 0f));
					break;
					
					// 0.244度/s/LSB
				
				
				case ID_SP_GYRO_X: 
					// Gyro rates use the same 0.244 deg/s step and 16-bit range as the yaw field.
					buf.putShort((short) (int) (cur.getP_gyro_x() / 0.244f)); // 8000 / 2048 / 16
					break;
				
				
				case ID_SP_GYRO_Y: 
					buf.putShort((short) (int) (cur.getP_gyro_y() / 0.244f)); // 8000 / 2048 / 16
					break;
				
				
				case ID_SP_GYRO_Z: 
					buf.putShort((short) (int) (cur.getP_gyro_z() / 0.244f)); // 8000 / 2048 / 16
					break;
				}
		}

		/// <summary>
		/// Returns the value from cur without the wire scaling or the origin difference, e.g. speed
		/// in km/h rather than tenths; longitude and latitude come back as the X128 values
		/// themselves. Ids without a case give 0.
		/// </summary>
		virtual public double getValue(jp.mivalia.cr.model.CrCarInfo cur)
		{
			switch (id)
			{
				
				
				case ID_BTGPS_LON: 
					return (double) cur.getLonX128();
				
				
				case ID_BTGPS_LAT: 
					return (double) cur.getLatY128();
				
				
				case ID_BTGPS_SPDKMH: 
					return (double) cur.getSpdKmh();
				
				
				case ID_CAR_ACCL_PEDAL: 
					return (double) cur.getHv_accp();
				
				
				case ID_CAN_ACC_GX: 
					return (double) cur.getGx();
				
				
				case ID_CAN_ACC_GY: 
					return (double) cur.getGy();
				
				case ID_CAN_ODO: 
					return (double) cur.getSpodo();
				
				case ID_CAN_FUEL: 
					return (double) cur.getFuel();
				
				case ID_CAR_BRAKE_PEDAL: 
					return (double) cur.getBrake_flag();
				
				case ID_CAN_SHIFT_POS: 
					// Parsed as in build, so non-numeric or null text gives 0.
					int shift_pos = 0;

                        System.Int32.TryParse(cur.getShift_pos(), out shift_pos);

					return (double) shift_pos;
				
				
				case ID_CAN_STEER_ANGLE: 
					return (double) cur.getSt_angle();
				
				
				case ID_CAN_CTRL_SPD: 
					return (double) cur.getCtrl_sp();
				
				
				case ID_CAN_YAW: 
					return (double) (cur.getYrs());
				
				
				case ID_SP_GX: 
					return (double) (cur.getP_gx());
				
				
				case ID_SP_GY: 
					return (double) cur.getP_gy();
				
				
				case ID_SP_GZ: 
					return (double) cur.getP_gz();
				
				
				case ID_SP_DIR_AZI: 
					return (double) cur.getP_ori_azi();
				
				
				case ID_SP_DIR_PITCH: 
					return (double) (cur.getP_ori_pitch());
				
				
				case ID_SP_DIR_ROLL: 
					return (double) (cur.getP_ori_roll() );
				
				
				case ID_SP_GYRO_X: 
					return (double) (cur.getP_gyro_x());
				
				
				case ID_SP_GYRO_Y: 
					return (double) (cur.getP_gyro_y());
				
				
				case ID_SP_GYRO_Z: 
					return (double) (cur.getP_gyro_z());
					
				}
			return 0;
		}
		
		/// <summary>
		/// Returns a text label with the unit in parentheses where one is given; ids without a case
		/// return a single space rather than an empty string.
		/// </summary>
		virtual public System.String getLegend()
		{
			switch (id)
			{
				
				
				case ID_BTGPS_LON: 
					return "BT GPS Longtitude(deg)";
				
				
				case ID_BTGPS_LAT: 
					return "BT GPS Latitude(deg)";
				
				
				case ID_BTGPS_SPDKMH: 
					return "BT GPS SPD(km/h)";
				
				
				case ID_CAR_ACCL_PEDAL: 
					return "ACCL PEDAL(%)";
				
				
				case ID_CAN_ACC_GX: 
					return "ACC GX(G)";
				
				
				case ID_CAN_ACC_GY: 
					return "ACC GY(G)";
				
				case ID_CAN_ODO: 
					return "ODO";
				
				case ID_CAN_FUEL: 
					return "FUEL";
				
				case ID_CAR_BRAKE_PEDAL: 
					return "BRAKE PEDAL";
				
				case ID_CAN_SHIFT_POS: 
					return "SHIFT POS";
				
				
				case ID_CAN_STEER_ANGLE: 
					return "STEER ANGLE(deg)";
				
				
				case ID_CAN_CTRL_SPD: 
					return "CTRL SPD(km/h)";
				
				
				case ID_CAN_YAW: 
					return "YAW(deg/sec)";
				
				
				case ID_SP_GX: 
					return "Phone GX(G)";
				
				
				case ID_SP_GY: 
					return "Phone GY(G)";
				
				
				case ID_SP_GZ: 
					return "Phone GZ(G)";
				
				
				case ID_SP_DIR_AZI: 
					return "Phone Azimuth / 方位(deg)";
				
				
				case ID_SP_DIR_PITCH: 
					return "Phone Pitch(deg)";
				
				
				case ID_SP_DIR_ROLL: 
					return "Phone Roll(deg)";
				
				
				case ID_SP_GYRO_X: 
					return "Phone Gyro X(deg/sec)";
				
				
				case ID_SP_GYRO_Y: 
					return "Phone Gyro Y(deg/sec)";
				
				
				case ID_SP_GYRO_Z: 
					return "Phone Gyro Z(deg/sec)";
				
				}
			return " ";
		}
		
		/// <summary>
		/// Writes a placeholder of the same byte width build would write for this id, so the fields
		/// after it stay at their offsets. Only longitude and latitude get the 0x7FFF marker that
		/// parse recognises; every other id gets zero bytes, which parse decodes as ordinary
		/// values, e.g. a zero azimuth byte reads as 0*2+180 = 180 deg.
		/// </summary>
		virtual public void  buildUndef(java.nio.ByteBuffer buf)
		{
			switch (id)
			{
				
				
				case ID_BTGPS_LON: 
					buf.putShort((System.Int16) 0x7FFF);
					break;
				
				
				case ID_BTGPS_LAT: 
					buf.putShort((System.Int16) 0x7FFF);
					break;
				
				
				case ID_BTGPS_SPDKMH: 
					buf.putShort((System.Int16) 0);
					break;
				
				
				case ID_CAR_ACCL_PEDAL: 
					buf.put((System.Byte) 0);
					break;
					
					// 0.25ｍ/s^2/LSB
				
				
				case ID_CAN_ACC_GX: 
					buf.put((System.Byte) 0);
					break;
				
				
				case ID_CAN_ACC_GY: 
					buf.put((System.Byte) 0);
					break;
				
				case ID_CAN_ODO: 
					buf.putInt((int) 0);
					break;
				
				case ID_CAN_FUEL: 
					buf.putInt((int) 0);
					break;
				
				case ID_CAR_BRAKE_PEDAL: 
					buf.put((System.Byte) 0);
					break;
				
				case ID_CAN_SHIFT_POS: 
					buf.put((System.Byte) 0);
					break;
				
				
				case ID_CAN_STEER_ANGLE: 
					buf.putShort((System.Int16) 0);
					break;
				
				
				case ID_CAN_CTRL_SPD: 
					buf.putShort((System.Int16) 0);
					break;
				
				
				case ID_CAN_YAW: 
					buf.putShort((System.Int16) 0);
					break;
				
				
				case ID_SP_GX: 
					buf.put((System.Byte) 0);
					break;
				
				
				case ID_SP_GY: 
					buf.put((System.Byte) 0);
					break;
				
				
				case ID_SP_GZ: 
					buf.put((System.Byte) 0);
					break;
					
					// 度/2/LSB
				
				
				case ID_SP_DIR_AZI: 
					buf.put((System.Byte) 0);
					break;
				
				
				case ID_SP_DIR_PITCH: 
					buf.put((System.Byte) 0);
					break;
				
				
				case ID_SP_DIR_ROLL: 
					buf.put((System.Byte) 0);
					break;
					
					// 0.244度/s/LSB
				
				
				case ID_SP_GYRO_X: 
					buf.putShort((System.Int16) 0);
					break;
				
				
				case ID_SP_GYRO_Y: 
					buf.putShort((System.Int16) 0);
					break;
				
				
				case ID_SP_GYRO_Z: 
					buf.putShort((System.Int16) 0);
					break;
				}
		}
		
		/// <summary>
		/// Reads this field's bytes and stores the decoded value in cur, reversing build; org must
		/// be the same origin record that was used when writing. Returns true only when a longitude
		/// or latitude field holds the 0x7FFF marker, and then leaves that coordinate in cur
		/// unchanged; otherwise returns false, including for ids without a case, which consume no
		/// bytes.
		/// </summary>
		virtual public bool parse(java.nio.ByteBuffer buf, jp.mivalia.cr.model.CrCarInfo cur, jp.mivalia.cr.model.CrCarInfo org)
		{
			switch (id)
			{
				
				case ID_BTGPS_LON: 
					// getShort gives a signed 16-bit value widened to int, so the marker compares
					// as 32767 and negative deltas are added to the origin with their sign.
					int _x = buf.getShort();
					if (_x == 0x7fff)
					{
						return true;
					}
					cur.setLonX128(_x + org.getLonX128());
					break;
				
				case ID_BTGPS_LAT: 
					_x = buf.getShort();
					if (_x == 0x7fff)
					{
						return true;
					}
					cur.setLatY128(_x + org.getLatY128());
					break;
				
				
				case ID_BTGPS_SPDKMH: 
					cur.setSpdKmh((float) (buf.getShort() / 10.0f));
					break;
				
				case ID_CAR_ACCL_PEDAL: 
					// The pedal byte is read back as signed, in -128..127.
					cur.setHv_accp((sbyte) buf.get());
					break;
					
					// 0.25ｍ/s^2/LSB
				
				
				case ID_CAN_ACC_GX: 
					// The byte from buf.get is reinterpreted as unsigned here and back to signed
					// inside MPS2ToGFloat, so the sign of the acceleration is kept.
					cur.setGx(MPS2ToGFloat((byte) buf.get()));
					break;
				
				
				case ID_CAN_ACC_GY: 
					cur.setGy(MPS2ToGFloat((byte) buf.get()));
					break;
				
				case ID_CAN_ODO: 
					cur.setSpodo(buf.getInt());
					break;
				
				case ID_CAN_FUEL: 
					cur.setFuel(buf.getInt());
					break;
				
				case ID_CAR_BRAKE_PEDAL: 
					// The brake byte is reinterpreted as unsigned, so it reads back in 0..255.
					cur.setBrake_flag((byte) buf.get());
					break;
				
				case ID_CAN_SHIFT_POS: 
					// The byte is read as signed and stored as its decimal text, so 3 becomes "3"
					// and 255 becomes "-1".
					cur.setShift_pos(new java.lang.StringBuilder().append((int) (sbyte) buf.get()).toString());
					break;
				
				
				case ID_CAN_STEER_ANGLE: 
					cur.setSt_angle(buf.getShort());
					break;
				
				
				case ID_CAN_CTRL_SPD: 
					cur.setCtrl_sp((float) (buf.getShort() / 10.0f));
					break;
				
				
				case ID_CAN_YAW: 
					// Reverses build's division: the stored count times 0.244 deg/s.
					cur.setYrs((float) (buf.getShort() * 0.244));
					// 8000 / 2048 / 16
					break;
				
				
				case ID_SP_GX: 
					cur.setP_gx(MPS2ToGFloat((byte) buf.get()));
					break;
				
				
				case ID_SP_GY: 
					cur.setP_gy(MPS2ToGFloat((byte) buf.get()));
					break;
				
				
				case ID_SP_GZ: 
					cur.setP_gz(MPS2ToGFloat((byte) buf.get()));
					break;
					
					// 度/2/LSB
				
				
				case ID_SP_DIR_AZI: 
					// Undoes build's offset and halving: a signed byte of -90 becomes -180+180 = 0
					// deg.
					cur.setP_ori_azi(((sbyte) buf.get() * 2 + 180));
					break;
				
				
				case ID_SP_DIR_PITCH: 
					cur.setP_ori_pitch(((sbyte) buf.get() * 2) + 0);
					break;
				
				
				case ID_SP_DIR_ROLL: 
					cur.setP_ori_roll(((sbyte) buf.get()) + 0);
					break;
					
					// 0.244度/s/LSB
				
				
				case ID_SP_GYRO_X: 
					cur.setP_gyro_x((float) (buf.getShort() * 0.244f));
					// 8000 / 2048 / 16
					break;
				
				
				case ID_SP_GYRO_Y: 
					cur.setP_gyro_y((float) (buf.getShort() * 0.244f));
					// 8000 / 2048 / 16
					break;
				
				
				case ID_SP_GYRO_Z: 
					cur.setP_gyro_z((float) (buf.getShort() * 0.244f));
					break;
					
				}
			return false;
		}
		/// <summary>
		/// Wire ids handled by the switches; 16 to 19 carry the BT GPS fields, 304 to 316 the phone
		/// sensors and 512 to 559 the car fields, as the legends label them.
		/// </summary>
		public const short ID_BTGPS_LON = (short) 16;
		
		
		public const short ID_BTGPS_LAT = (short) 17;
		
		
		public const short ID_BTGPS_SPDKMH = (short) 19;
		
		public const short ID_SP_GX = (short) 304;
		
		public const short ID_SP_GY = (short) 305;
		
		public const short ID_SP_GZ = (short) 306;
		
		// 度/2/LSB
		public const short ID_SP_DIR_AZI = (short) 314;
		
		public const short ID_SP_DIR_PITCH = (short) 315;
		
		public const short ID_SP_DIR_ROLL = (short) 316;
		
		// 0.244度/s/LSB
		public const short ID_SP_GYRO_X = (short) 310;
		
		public const short ID_SP_GYRO_Y = (short) 311;
		
		public const short ID_SP_GYRO_Z = (short) 312;
		
		public const short ID_CAR_ACCL_PEDAL = (short) 512;
		
		// 0.25ｍ/s^2/LSB
		public const short ID_CAN_ACC_GX = (short) 551;
		
		public const short ID_CAN_ACC_GY = (short) 552;
		public const short ID_CAN_ODO = (short) 544;
		public const short ID_CAN_FUEL = (short) 545;
		public const short ID_CAR_BRAKE_PEDAL = (short) 513;
		public const short ID_CAN_SHIFT_POS = (short) 515;
		
		public const short ID_CAN_STEER_ANGLE = (short) 516;
		
		public const short ID_CAN_CTRL_SPD = (short) 554;
		
		public const short ID_CAN_YAW = (short) 553; // 8000 / 2048 / 16
		
		/// <summary>
		/// Public and mutable; changing id after construction changes which case every method
		/// takes.
		/// </summary>
		public short id;
		/// <summary>
		/// Declared width in bits, set by the factories; none of the methods here read it, since
		/// the byte count comes from the switch on id.
		/// </summary>
		public short bitSize;
		
		/// <summary>
		/// Converts G to steps of 0.245 m/s² and keeps the low 8 bits of the truncated integer: 0.5
		/// G gives 9.80665*0.5/0.245 = 20.01, stored as 20, while -0.5 G gives -20, i.e. byte 236.
		/// Beyond about ±3.2 G the integer no longer fits a signed byte and wraps.
		/// </summary>
		public static byte GToMPS2Byte(float g)
		{
			
			return (byte) (sbyte) (int) (9.80665 * g / 0.245);
		}
		
		/// <summary>
		/// Reads the byte as signed before scaling back: 236 becomes -20, and -20*0.245/9.80665
		/// gives about -0.4997 G.
		/// </summary>
		public static float MPS2ToGFloat(byte mps)
		{
			int v = (sbyte) mps;
			return (float) (v * 0.245 / 9.80665);
		}

        /// <summary>
        /// Each factory returns a new instance; for the ids that have a case, the width given here
        /// matches the bytes that build writes.
        /// </summary>
        public static FieldDef AF_BTGPS_LON()
        {
            return new FieldDef(FieldDef.ID_BTGPS_LON, 16);
        }

        public static FieldDef AF_BTGPS_LAT()
        {
            return new FieldDef(FieldDef.ID_BTGPS_LAT, 16);
        }

        /// <summary>
        /// Id 18 has no case in build, buildUndef, parse, getValue or getLegend, so for it the
        /// first three read and write nothing, getValue gives 0 and getLegend gives a space; the
        /// same holds for every factory in this class that passes a literal id.
        /// </summary>
        public static FieldDef AF_BTGPS_LONLAT_H()
        {
            return new FieldDef(18, 8);
        }

        public static FieldDef AF_BTGPS_SPDKMH()
        {
            return new FieldDef(FieldDef.ID_BTGPS_SPDKMH, 16);
        }

        public static FieldDef AF_BTGPS_ELEV()
        {
            return new FieldDef(20, 16);
        }

        public static FieldDef AF_SP_LON()
        {
            return new FieldDef(272, 16);
        }

        public static FieldDef AF_SP_LAT()
        {
            return new FieldDef(273, 16);
        }

        public static FieldDef AF_SP_SPDKMH()
        {
            return new FieldDef(275, 16);
        }

        public static FieldDef AF_SP_ELEV()
        {
            return new FieldDef(276, 16);
        }

        public static FieldDef AF_SP_ACCURACY()
        {
            return new FieldDef(287, 8);
        }

        public static FieldDef AF_SP_ACC_GX()
        {
            return new FieldDef(FieldDef.ID_SP_GX, 8);
        }

        public static FieldDef AF_SP_ACC_GY()
        {
            return new FieldDef(FieldDef.ID_SP_GY, 8);
        }

        public static FieldDef AF_SP_ACC_GZ()
        {
            return new FieldDef(FieldDef.ID_SP_GZ, 8);
        }

        public static FieldDef AF_SP_MAG_X()
        {
            return new FieldDef(307, 8);
        }

        public static FieldDef AF_SP_MAG_Y()
        {
            return new FieldDef(308, 8);
        }

        public static FieldDef AF_SP_MAG_Z()
        {
            return new FieldDef(309, 8);
        }

        public static FieldDef AF_SP_GYRO_X()
        {
            return new FieldDef(FieldDef.ID_SP_GYRO_X, 16);
        }

        public static FieldDef AF_SP_GYRO_Y()
        {
            return new FieldDef(FieldDef.ID_SP_GYRO_Y, 16);
        }

        public static FieldDef AF_SP_GYRO_Z()
        {
            return new FieldDef(FieldDef.ID_SP_GYRO_Z, 16);
        }

        public static FieldDef AF_SP_LUX()
        {
            return new FieldDef(313, 8);
        }

        public static FieldDef AF_SP_DIR_AZI()
        {
            return new FieldDef(FieldDef.ID_SP_DIR_AZI, 8);
        }

        public static FieldDef AF_SP_DIR_PICTH()
        {
            return new FieldDef(FieldDef.ID_SP_DIR_PITCH, 8);
        }

        public static FieldDef AF_SP_DIR_ROLL()
        {
            return new FieldDef(FieldDef.ID_SP_DIR_ROLL, 8);
        }

        public static FieldDef AF_SP_MOISTURE()
        {
            return new FieldDef(317, 8);
        }

        public static FieldDef AF_SP_TEMPERATURE()
        {
            return new FieldDef(318, 8);
        }

        public static FieldDef AF_SP_APPULSE()
        {
            return new FieldDef(319, 8);
        }

        public static FieldDef AF_SP_RF_3G()
        {
            return new FieldDef(320, 8);
        }

        public static FieldDef AF_SP_RF_WIFI()
        {
            return new FieldDef(321, 8);
        }

        public static FieldDef AF_SP_CAM_CTRL()
        {
            return new FieldDef(336, 8);
        }

        public static FieldDef AF_CAR_ACCL_PEDAL()
        {
            return new FieldDef(FieldDef.ID_CAR_ACCL_PEDAL, 8);
        }

        public static FieldDef AF_CAR_BRAKE_PEDAL()
        {
            return new FieldDef(FieldDef.ID_CAR_BRAKE_PEDAL, 8);
        }

        public static FieldDef AF_CAN_BRAKE_PRESSER()
        {
            return new FieldDef(514, 16);
        }

        public static FieldDef AF_CAN_SHIFT_POS()
        {
            return new FieldDef(FieldDef.ID_CAN_SHIFT_POS, 8);
        }

        public static FieldDef AF_CAN_STEER_ANGLE()
        {
            return new FieldDef(FieldDef.ID_CAN_STEER_ANGLE, 16);
        }

        public static FieldDef AF_CAN_SIDEBRAKE()
        {
            return new FieldDef(517, 8);
        }

        public static FieldDef AF_CAN_ODO()
        {
            return new FieldDef(FieldDef.ID_CAN_ODO, 32);
        }

        public static FieldDef AF_CAN_FUEL()
        {
            return new FieldDef(FieldDef.ID_CAN_FUEL, 32);
        }

        public static FieldDef AF_CAN_SPD_PLUS()
        {
            return new FieldDef(546, 32);
        }

        public static FieldDef AF_CAN_ABS_FL()
        {
            return new FieldDef(547, 32);
        }

        public static FieldDef AF_CAN_ABS_FR()
        {
            return new FieldDef(548, 32);
        }

        public static FieldDef AF_CAN_ABS_RL()
        {
            return new FieldDef(549, 32);
        }

        public static FieldDef AF_CAN_ABS_RR()
        {
            return new FieldDef(550, 32);
        }

        public static FieldDef AF_CAN_ACC_GX()
        {
            return new FieldDef(FieldDef.ID_CAN_ACC_GX, 8);
        }

        public static FieldDef AF_CAN_ACC_GY()
        {
            return new FieldDef(FieldDef.ID_CAN_ACC_GY, 8);
        }

        public static FieldDef AF_CAN_YAW()
        {
            return new FieldDef(FieldDef.ID_CAN_YAW, 16);
        }

        public static FieldDef AF_CAN_CTRL_SPD()
        {
            return new FieldDef(FieldDef.ID_CAN_CTRL_SPD, 16);
        }

        public static FieldDef AF_CAN_TEMPERATURE_OUTSIDE()
        {
            return new FieldDef(555, 8);
        }

        public static FieldDef AF_CAN_TEMPERATURE_ENGINE_WATER()
        {
            return new FieldDef(556, 8);
        }

        public static FieldDef AF_CAN_TEMPERATURE_ENGINE_OIL()
        {
            return new FieldDef(557, 8);
        }

        public static FieldDef AF_CAN_ENGINE_RPM()
        {
            return new FieldDef(558, 8);
        }

        public static FieldDef AF_CAN_TEMPERATURE_ROAD()
        {
            return new FieldDef(559, 8);
        }

        /// <summary>
        /// The padding ids 65281 to 65295 are narrowed by the constructor to -255 to -241, with
        /// widths rising from 8 to 120 bits in 8-bit steps, one byte per id step.
        /// </summary>
        public static FieldDef AF_PADDING1()
        {
            return new FieldDef(65281, 8);
        }

        public static FieldDef AF_PADDING2()
        {
            return new FieldDef(65282, 16);
        }

        public static FieldDef AF_PADDING3()
        {
            return new FieldDef(65283, 24);
        }

        public static FieldDef AF_PADDING4()
        {
            return new FieldDef(65284, 32);
        }

        public static FieldDef AF_PADDING5()
        {
            return new FieldDef(65285, 40);
        }

        public static FieldDef AF_PADDING6()
        {
            return new FieldDef(65286, 48);
        }

        public static FieldDef AF_PADDING7()
        {
            return new FieldDef(65287, 56);
        }

        public static FieldDef AF_PADDING8()
        {
            return new FieldDef(65288, 64);
        }

        public static FieldDef AF_PADDING9()
        {
            return new FieldDef(65289, 72);
        }

        public static FieldDef AF_PADDINGA()
        {
            return new FieldDef(65290, 80);
        }

        public static FieldDef AF_PADDINGB()
        {
            return new FieldDef(65291, 88);
        }

        public static FieldDef AF_PADDINGC()
        {
            return new FieldDef(65292, 96);
        }

        public static FieldDef AF_PADDINGD()
        {
            return new FieldDef(65293, 104);
        }

        public static FieldDef AF_PADDINGE()
        {
            return new FieldDef(65294, 112);
        }

        public static FieldDef AF_PADDINGF()
        {
            return new FieldDef(65295, 120);
        }
	}
}
