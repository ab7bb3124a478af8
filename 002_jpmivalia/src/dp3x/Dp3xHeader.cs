/*
 * Builds and reads a little-endian binary header that lists hardware IDs and field definitions
 * ahead of log records. A header is either filled from the constructor defaults plus the set and
 * append methods and then serialized by getHeaderBytes, or read back from a stream by parseHeader.
 * parseHeader reads the fields in the same order that getHeaderBytes writes them. The append and
 * init methods keep hwIdNum and fieldIdNum equal to their list sizes, and getHeaderSize relies on
 * those counts.
 */
using System.Text;

namespace jp.mivalia.dp3x {

	using BufferedInputStream = java.io.BufferedInputStream;
	using IOException = java.io.IOException;
	using InputStream = java.io.InputStream;
	using ByteBuffer = java.nio.ByteBuffer;
	using ByteOrder = java.nio.ByteOrder;
	using ArrayList = java.util.ArrayList;
	using Logger = jp.mivalia.socket.Logger;

	public class Dp3xHeader : object {
		/// <summary>
		/// Holds FieldDef entries, each a field id and its width in bits. getFieldIdAry returns
		/// this list itself, so adding to it directly leaves fieldIdNum unchanged.
		/// </summary>
		protected internal ArrayList fieldIdAry;
		/// <summary>
		/// Holds one 12-byte array per hardware ID; appendHwId pads or cuts each entry to that
		/// length.
		/// </summary>
		protected internal ArrayList hwIdAry;
		protected internal short interval;
		private Logger log;
		private ByteBuffer buffer;
		protected internal short id;
		protected internal short hwIdNum;
		protected internal short fieldIdNum;
		protected internal int logOrigine;
		protected internal byte fileAttrFlg;
		protected internal byte permissionFlg;
		/// <summary>
		/// Each hardware ID takes exactly this many bytes in the header, and both getHeaderSize and
		/// parseHeader use it.
		/// </summary>
		protected internal const int HW_ID_BYTESIZE = 12;
		/// <summary>
		/// The three attribute values are distinct single bits, so they can be combined with OR in
		/// fileAttrFlg.
		/// </summary>
		public const byte ATTR_LOCATION_CORRECTED = 1;
		public const byte ATTR_FILE_DIGSPICE = 16;
		public const byte ATTR_FILE_DRIFTBOX = 32;
		public const byte PERMISSION_OPEN_LOCK = 1;
		/// <summary>
		/// Caches the record size computed by geteFieldSize; -1 means it has not been computed yet.
		/// </summary>
		private int _geteFieldSize = -1;

		/// <summary>
		/// Starts an empty header with no hardware IDs or fields, an interval of 200 and both flags
		/// clear; buffer stays null until getHeaderBytes runs.
		/// </summary>
		public Dp3xHeader() {
			this.log = Logger.getLogger();
			this.id = (short) 0x0202;
			this.interval = (short) 200;
			this.hwIdNum = (short) 0;
			this.hwIdAry = new ArrayList();
			this.fieldIdNum = (short) 0;
			this.fieldIdAry = new ArrayList();
			this.logOrigine = 0;
			this.fileAttrFlg = (byte) 0;
			this.permissionFlg = (byte) 0;
			this.buffer = null;
		}

		/// <summary>
		/// fileAttrFlgを取得する
		/// </summary>
		/// <returns> fileAttrFlg </returns>
		public virtual byte getFileAttrFlg() {
			return this.fileAttrFlg;
		}

		/// <summary>
		/// fileAttrFlgを設定する
		/// </summary>
		/// <param name="flg"> fileAttrFlg </param>
		public virtual void setFileAttrFlg(byte flg) {
			int i = flg;
			this.fileAttrFlg = (byte) i;
		}

		/// <summary>
		/// ヘッダバイト列を取得する
		/// </summary>
		/// <returns> ヘッダバイト列 </returns>
		public virtual byte[] getHeaderBytes() {
			// The buffer is sized from hwIdNum and fieldIdNum but filled from the lists, so the
			// counts must equal the list sizes, as the append and init methods keep them.
			int size = this.getHeaderSize();
			this.log.trace("getHeaderSize:" + size);
			this.buffer = ByteBuffer.allocate(size);
			this.buffer.order(ByteOrder.LITTLE_ENDIAN);
			this.buffer.putShort(this.id);
			this.buffer.putShort(this.interval);
			this.buffer.putShort(this.hwIdNum);
			for (int i = 0; i < this.hwIdAry.size(); i++) {
				this.buffer.put((byte[]) this.hwIdAry.get(i));
			}
			this.buffer.putShort(this.fieldIdNum);
			for (int j = 0; j < this.fieldIdAry.size(); j++) {
				this.buffer.putShort(((FieldDef) this.fieldIdAry.get(j)).id);
				this.buffer.putShort(((FieldDef) this.fieldIdAry.get(j)).bitSize);
			}
			// The log origin is set to the header size, so log data sits directly after the
			// header; this replaces any value given to setLogOrigineAddress.
			this.logOrigine = size;
			this.buffer.putInt(this.logOrigine);
			this.buffer.put(this.fileAttrFlg);
			this.buffer.put(this.permissionFlg);
			return this.buffer.array();
		}

		/// <summary>
		/// ヘッダサイズを返す
		/// </summary>
		/// <returns> ヘッダサイズ </returns>
		public virtual int getHeaderSize() {
			// id, interval and hwIdNum take 2 bytes each, then come fieldIdNum (2 bytes), 4 bytes
			// per field, the 4-byte origin and two flag bytes. Example: one hardware ID and three
			// fields give 6 + 12 = 18, then 18 + 2 + 12 = 32, then 32 + 6 = 38.
			int i = 6 + HW_ID_BYTESIZE * this.hwIdNum;
			this.log.trace("header dfradr:" + i);
			int j = i + 2 + 4 * this.fieldIdNum;
			this.log.trace("header dorgadr:" + java.lang.String.format("0x%04x", new object[] {java.lang.Integer.valueOf(j)}));
			return j + 4 + 2;
		}

		/// <summary>
		/// ハードウェアIDリストを取得する
		/// </summary>
		/// <returns> ハードウェアIDリスト </returns>
		public virtual ArrayList getHwIdAry() {
			return this.hwIdAry;
		}

		/// <summary>
		/// 権限フラグを取得する
		/// </summary>
		/// <returns> 権限フラグ </returns>
		public virtual byte getPermissionFlg() {
			return this.permissionFlg;
		}

		/// <summary>
		/// 権限フラグを設定する
		/// </summary>
		/// <param name="flg"> 権限フラグ </param>
		public virtual void setPermissionFlg(byte flg) {
			int i = flg;
			this.permissionFlg = (byte) i;
		}

		/// <summary>
		/// フィールド1レコードのバイト数を返す
		/// </summary>
		/// <returns> byteSize </returns>
		public virtual int geteFieldSize() {
			// The size is computed once and then cached, so fields appended or cleared after the
			// first call are not reflected; complete the field list before calling this or
			// prepareFieldByteBuffer.
			if (this._geteFieldSize != -1) {
				return this._geteFieldSize;
			}
			int i = 0;
			for (int j = 0; j < this.fieldIdAry.size(); j++) {
				// Integer division drops partial bytes: fields of 16, 32 and 8 bits give 2 + 4 + 1
				// = 7, and a 12-bit field counts as 1 byte.
				i += ((FieldDef) this.fieldIdAry.get(j)).bitSize / 8;
			}
			this._geteFieldSize = i;
			return i;
		}

		/// <summary>
		/// ヘッダ情報を設定する
		/// </summary>
		/// <param name="is"> 入力ストリーム </param>
		public virtual void parseHeader(InputStream @is) {
			this.log.trace("parseHeader start");
			// The wrapper reads ahead in blocks, so the underlying stream can be advanced past the
			// header when this returns.
			BufferedInputStream bufferedInputStream = new BufferedInputStream(@is);
			ByteBuffer byteBuf = ByteBuffer.allocate(1);
			ByteBuffer shortBuf = ByteBuffer.allocate(2);
			ByteBuffer intBuf = ByteBuffer.allocate(4);
			shortBuf.order(ByteOrder.LITTLE_ENDIAN);
			intBuf.order(ByteOrder.LITTLE_ENDIAN);
			// An IOException at any step is printed, not rethrown, leaving the values read so far
			// set and the rest at their previous values.
			try {
				this.id = this.readShort(shortBuf, bufferedInputStream);
				this.log.trace("id:" + java.lang.String.format("0x%04x", new object[] {java.lang.Short.valueOf(this.id)}));
				this.interval = this.readShort(shortBuf, bufferedInputStream);
				this.log.trace("interval:" + ((int) this.interval));
				this.hwIdNum = this.readShort(shortBuf, bufferedInputStream);
				this.log.trace("hwIdNum:" + ((int) this.hwIdNum));
				// Parsed IDs and fields are appended to the existing lists without clearing them,
				// while the counts are replaced by the values read.
				for (int i = 0; i < this.hwIdNum; i++) {
					byte[] b = new byte[Dp3xHeader.HW_ID_BYTESIZE];
					// The count returned by read is not checked, so a short read leaves the
					// remaining bytes of the ID as zero.
					bufferedInputStream.read(b, 0, Dp3xHeader.HW_ID_BYTESIZE);
					this.hwIdAry.add(b);
					this.log.trace(" hwid:" + Encoding.Default.GetString(b));
				}
				this.fieldIdNum = this.readShort(shortBuf, bufferedInputStream);
				this.log.trace("fieldIdNum:" + ((int) this.fieldIdNum));
				for (int j = 0; j < this.fieldIdNum; j++) {
					FieldDef fieldDef = new FieldDef(0, 0);
					fieldDef.id = this.readShort(shortBuf, bufferedInputStream);
					fieldDef.bitSize = this.readShort(shortBuf, bufferedInputStream);
					this.fieldIdAry.add(fieldDef);
					this.log.trace(" FieldDef:" + java.lang.String.format("0x%04x", new object[] {java.lang.Short.valueOf(fieldDef.id)}) + " / " + ((int) fieldDef.bitSize));
				}
				this.logOrigine = this.readInt(intBuf, bufferedInputStream);
				byteBuf.rewind();
				bufferedInputStream.read(byteBuf.array(), 0, 1);
				this.fileAttrFlg = byteBuf.get();
				byteBuf.rewind();
				bufferedInputStream.read(byteBuf.array(), 0, 1);
				this.permissionFlg = byteBuf.get();
			} catch (IOException e) {
				e.printStackTrace();
			}
			this.log.trace("parseHeader return");
		}

		/// <summary>
		/// ログ原点アドレスを返す
		/// </summary>
		/// <returns> ログ原点アドレス </returns>
		public virtual int getLogOrigineAddress() {
			return this.logOrigine;
		}

		/// <summary>
		/// ハードウェアIDを追加する
		/// </summary>
		/// <param name="data"> ハードウェアID </param>
		public virtual void appendHwId(byte[] data) {
			// The ID is always stored as 12 bytes: a 5-byte input is copied and followed by 7 zero
			// bytes, and bytes past the 12th are dropped.
			byte[] b = new byte[HW_ID_BYTESIZE];
			for (int j = 0; j < HW_ID_BYTESIZE && j < data.Length; j++) {
				b[j] = data[j];
			}
			this.hwIdAry.add(b);
			this.hwIdNum = (short) this.hwIdAry.size();
		}

		/// <summary>
		/// フィールドIDを追加する
		/// </summary>
		/// <param name="fielddef"> フィールド定義 </param>
		public virtual void appendFieldId(FieldDef fielddef) {
			this.fieldIdAry.add(fielddef);
			this.fieldIdNum = (short) this.fieldIdAry.size();
		}

		/// <summary>
		/// 入力ストリームからshort型の値を取得する
		/// </summary>
		/// <param name="buffer"> ByteBuffer </param>
		/// <param name="is"> BufferedInputStream </param>
		/// <returns> 値 </returns>
		/// <exception cref="IOException"> 入力例外 </exception>
		private short readShort(ByteBuffer buffer, BufferedInputStream @is) {
			// The shared buffer is rewound and its backing array filled directly, so getShort
			// reads the two new bytes from position 0 in the little-endian order set by
			// parseHeader.
			buffer.rewind();
			@is.read(buffer.array(), 0, 2);
			return buffer.getShort();
		}

		/// <summary>
		/// 入力ストリームからint型の値を取得する
		/// </summary>
		/// <param name="buffer"> ByteBuffer </param>
		/// <param name="is"> BufferedInputStream </param>
		/// <returns> 値 </returns>
		/// <exception cref="IOException"> 入力例外 </exception>
		private int readInt(ByteBuffer buffer, BufferedInputStream @is) {
			buffer.rewind();
			@is.read(buffer.array(), 0, 4);
			return buffer.getInt();
		}

		/// <summary>
		/// フィールドIDのリストを返す
		/// </summary>
		/// <returns> フィールドID </returns>
		public virtual ArrayList getFieldIdAry() {
			return this.fieldIdAry;
		}

		/// <summary>
		/// インターバルを設定する
		/// </summary>
		/// <param name="intervalMs"> インターバル（ms） </param>
		public virtual void setInterval(short intervalMs) {
			int i = intervalMs;
			this.interval = (short) i;
		}

		/// <summary>
		/// ハードウェアIDリストを全クリアする
		/// </summary>
		public virtual void initHwId() {
			this.hwIdAry.clear();
			this.hwIdNum = (short) this.hwIdAry.size();
		}

		/// <summary>
		/// フィールドリストを全クリアする
		/// </summary>
		public virtual void initFieldId() {
			this.fieldIdAry.clear();
			this.fieldIdNum = (short) this.fieldIdAry.size();
		}

		/// <summary>
		/// フィールドリストからバッファを準備する
		/// </summary>
		/// <returns> フィールドバッファ </returns>
		public virtual ByteBuffer prepareFieldByteBuffer() {
			// Records use the same little-endian order as the header, and the size is the cached
			// result of geteFieldSize.
			ByteBuffer buffer = ByteBuffer.allocate(this.geteFieldSize());
			buffer.order(ByteOrder.LITTLE_ENDIAN);
			return buffer;
		}

		/// <summary>
		/// ログの原点アドレスを設定する
		/// </summary>
		/// <param name="adr"> ログ原点アドレス </param>
		public virtual void setLogOrigineAddress(int adr) {
			this.logOrigine = adr;
		}

		/// <summary>
		/// バージョンIDを返す
		/// </summary>
		/// <returns> バージョンID </returns>
		public virtual short getVersionId() {
			return this.id;
		}
	}

}
