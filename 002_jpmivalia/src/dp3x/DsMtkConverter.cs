using System;

namespace jp.mivalia.dp3x {

	using CrCarInfo = jp.mivalia.cr.model.CrCarInfo;

	/// <summary>
	/// Reads a raw binary MTK log (.bin/.binx, the logger's flash dump byte for byte) record by
	/// record, with the field layout MtkToDp3Converter decodes from the hex dump: the format word
	/// is bytes 2-5 of the sector header, records start at 0x200, each followed by 2 more bytes;
	/// after 7 bytes AA or 8 bytes FF of filler the bytes are skipped up to BBBBBBBB.
	/// </summary>
	public class DsMtkConverter : java.lang.Object {
		// Byte widths of the fields 0..18: UTC, VALID, LAT, LON, HEIGHT, SPEED, TRACK, DSTA, DAGE,
		// PDOP, HDOP, VDOP, NSAT, SID, ELE, AZI, SNR, RCR, MS.
		private static readonly int[] FIELD_SIZE = { 4, 2, 8, 8, 4, 4, 4, 2, 4, 2, 2, 2, 2, 4, 2, 2, 2, 2, 2 };

		private byte[] data = new byte[0];
		private int pos;
		private int[] width = new int[FIELD_SIZE.Length];
		private int nodeSize;
		private bool isFiller;

		public virtual void prepare(string path) {
			data = System.IO.File.ReadAllBytes(path);
			pos = 0x200;
			isFiller = false;
			uint fmt = data.Length >= 6 ? BitConverter.ToUInt32(data, 2) : 0;
			nodeSize = 0;
			for (int i = 0; i < FIELD_SIZE.Length; i++) {
				width[i] = (fmt & (1u << i)) != 0 ? FIELD_SIZE[i] : 0;
				nodeSize += width[i];
			}
		}

		private static bool endsWith(byte[] buf, int len, byte b, int count) {
			if (len < count)
				return false;
			for (int i = len - count; i < len; i++)
				if (buf[i] != b)
					return false;
			return true;
		}

		/// <summary>
		/// The next record as a sample (UTC ms, 1/128" position, km/h, height, heading), or null
		/// at the end of the file.
		/// </summary>
		public virtual CrCarInfo getCrCarInfo() {
			if (nodeSize == 0)
				return null;
			byte[] node = new byte[nodeSize + 2];
			int len = 0, bb = 0;
			while (pos < data.Length) {
				if (isFiller) {
					bb = data[pos++] == 0xBB ? bb + 1 : 0;
					if (bb == 4)
						isFiller = false;
					continue;
				}
				node[len++] = data[pos++];
				if (endsWith(node, len, 0xAA, 7) || endsWith(node, len, 0xFF, 8)) {
					isFiller = true;
					len = 0;
					continue;
				}
				if (len == nodeSize + 2)
					return decode(node);
			}
			return null;
		}

		private CrCarInfo decode(byte[] node) {
			int[] at = new int[FIELD_SIZE.Length];
			for (int i = 1; i < at.Length; i++)
				at[i] = at[i - 1] + width[i - 1];
			CrCarInfo ci = new CrCarInfo();
			long ms = width[18] > 0 ? BitConverter.ToUInt16(node, at[18]) : 0;
			ci.setUnixtime((width[0] > 0 ? BitConverter.ToInt32(node, at[0]) : 0) * 1000L + ms);
			if (width[2] > 0)
				ci.setLatY128((long)Math.Round(BitConverter.ToDouble(node, at[2]) * 460800.0));
			if (width[3] > 0)
				ci.setLonX128((long)Math.Round(BitConverter.ToDouble(node, at[3]) * 460800.0));
			if (width[4] > 0)
				ci.setHeight(BitConverter.ToSingle(node, at[4]));
			if (width[5] > 0)
				ci.setSpdKmh(BitConverter.ToSingle(node, at[5]));
			if (width[6] > 0)
				ci.setDeg((int)BitConverter.ToSingle(node, at[6]));
			return ci;
		}

		public virtual void close() {
			data = new byte[0];
			pos = 0;
		}
	}
}
