/*
 * Models one command exchanged with a logger over NMEA-style sentences: the text to send, how to
 * spot the reply that accepts or rejects it, and optional status, progress and "sticky" hooks that
 * subclasses override. A caller gets the framed sentence from getSendCmdMsg, then passes incoming
 * lines to isAck and isNak. The static helpers frame outgoing text with a '$' prefix, a '*' and a
 * two-digit XOR checksum, and check or strip that framing on incoming text.
 */
using System;

namespace TellaVia
{
	/// <summary>
	/// LoggerCmd.
	/// </summary>
	public class LoggerCmd
	{
		private const string TAG = "LoggerCmd";
		
		/// <summary>
		/// Bare command text without '$', '*' or checksum; an empty value means nothing is sent.
		/// </summary>
		protected string send="";
		/// <summary>
		/// Substring that marks an accepting reply; an empty value makes every line count as an
		/// accept.
		/// </summary>
		protected string ack="";
		/// <summary>
		/// Substring that marks a rejecting reply; an empty value means no line is ever a reject.
		/// </summary>
		protected string nak="";
		protected string info="";
		public LoggerCmd (string send,string ack,string nak,string info)
		{
			this.send = send;
			this.ack = ack;
			this.nak = nak;
			this.info = info;
		}
		public LoggerCmd(){
		}
		
		
		/// <summary>
		/// Returns "" when there is no command text, so no empty "$*\r\n" frame is built.
		/// </summary>
		public virtual string getSendCmdMsg(){
			if(send.Length==0){
				return "";
			}
			return getCheckSumedCmd(send);
		}
		
		public virtual bool isAck(string nmea){
			if(ack.Length==0){
				return true;
			}
			if(nmea.Contains(ack)){
				UtilSingleton.d(TAG,"ACK "+info+":"+nmea);
				return true;
			}
			return false;
		}
		
		public virtual bool isNak(string nmea){
			if(nak.Length==0){
				return false;
			}
			if(nmea.Contains(nak)){
				UtilSingleton.d(TAG,"NAK "+info+nmea);
				return true;
			}
			return false;
		}
		public virtual bool isSticky(){
			return false;
		}
		public virtual string getStatus(){
			return "";
		}
		public virtual int  getProgress(){
			return 0;
		}

		/// <summary>
		/// For "AB" this gives "$AB*03\r\n", because 'A' (0x41) XOR 'B' (0x42) is 0x03.
		/// </summary>
		public static string getCheckSumedCmd(string cmd){
			return ("$"+cmd+"*"+getCheckSum0x00String(cmd)+"\r\n");
		}
		/// <summary>
		/// Returns "" for empty input, since getPtyByte reads the first character without a length
		/// check.
		/// </summary>
		public static string getCheckSum0x00String(string cmd){
			char[] ary = cmd.ToCharArray();
			if(ary.Length==0){
				return "";
			}
			
			byte val = getPtyByte(ary);
			
			// Pads to two hex digits: a checksum of 3 gives "03", not "3".
			if(val<16){
				return ("0"+string.Format("{0:X}",val));
			}
			return (string.Format("{0:X}",val));
		}
		/// <summary>
		/// XORs every character, each cast to a byte, so only the low 8 bits of each char count.
		/// </summary>
		private static byte getPtyByte(char[] ary){
			byte val = 0x00;
			val = (byte)ary[0];
			for(int i=1;i<ary.Length;i++){
				val ^= (byte)ary[i];
			}
			return val;
		}
		/// <summary>
		/// Any exception, such as a line with no '*', a bad hex suffix or an empty body, is
		/// swallowed and ends in false.
		/// </summary>
		public static bool checkPty(string nmea){
			string trimmed = nmea;
			string[] str;
			trimmed = trimmed.TrimStart(new Char[]{'$'});
			// Strips '\n' before '\r' so a "\r\n" ending is fully removed.
			trimmed = trimmed.TrimEnd(new Char[]{'\n'});
			trimmed = trimmed.TrimEnd(new Char[]{'\r'});
			str = trimmed.Split(new Char[]{'*'});

			try{
				char[] ary = str[0].ToCharArray();
				byte pty = getPtyByte(ary);

				byte in_pty = Convert.ToByte(str[1],16);
				if(pty == in_pty) {
					return true;
				}
			}
			catch(Exception )
			{
			}
			return false;
		}

		/// <summary>
		/// Returns the text between a leading '$' and the first '*', or the whole trimmed line if
		/// there is no '*'.
		/// </summary>
		public static string getMessageBody(string nmea){
			string trimmed = nmea;
			string[] str;
			trimmed = trimmed.TrimStart(new Char[]{'$'});
			trimmed = trimmed.TrimEnd(new Char[]{'\n'});
			trimmed = trimmed.TrimEnd(new Char[]{'\r'});
			str = trimmed.Split(new Char[]{'*'});
			if(str.Length==0){
				return "";
			}
			return str[0];
		}

	}
}
