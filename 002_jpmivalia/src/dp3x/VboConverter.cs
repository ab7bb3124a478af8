using System;
using System.Globalization;

namespace jp.mivalia.dp3x {

	using CrCarInfo = jp.mivalia.cr.model.CrCarInfo;

	/// <summary>
	/// Reads a Racelogic VBO text log: the date from "File created on dd/mm/yyyy", the names of the
	/// columns from [column names], one sample a line under [data]. Columns by name: time (UTC
	/// hhmmss.ss), lat and long (minutes, long positive west), velocity (km/h), heading (degrees),
	/// height (m).
	/// </summary>
	public class VboConverter : java.lang.Object {
		private java.util.ArrayList samples = new java.util.ArrayList();
		private int index;
		private long nextTime;

		public virtual void parse(string path) {
			samples = new java.util.ArrayList();
			index = 0;
			nextTime = -1;
			DateTime day = System.IO.File.GetLastWriteTimeUtc(path).Date;
			string[] names = new string[0];
			string section = "";
			long lastTime = -1;
			foreach (string raw in System.IO.File.ReadAllLines(path)) {
				string line = raw.Trim();
				if (line.StartsWith("[")) {
					section = line.ToLowerInvariant();
					continue;
				}
				if (line.Length == 0)
					continue;
				if (section == "") {
					day = DbnConverter.headerDay(line, day);
				} else if (section == "[column names]") {
					names = line.ToLowerInvariant().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				} else if (section == "[data]") {
					string[] v = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
					CrCarInfo ci = new CrCarInfo();
					for (int i = 0; i < names.Length && i < v.Length; i++) {
						double x;
						if (!double.TryParse(v[i], NumberStyles.Float, CultureInfo.InvariantCulture, out x))
							continue;
						switch (names[i]) {
							case "time":
								long t = (long)x / 10000 * 3600000L + (long)x / 100 % 100 * 60000L + (long)Math.Round(x % 100 * 1000.0);
								ci.setUnixtime(DbnConverter.unixtime(ref day, ref lastTime, t));
								break;
							case "lat": ci.setLatY128((long)Math.Round(x / 60.0 * 460800.0)); break;
							case "long": ci.setLonX128((long)Math.Round(-x / 60.0 * 460800.0)); break;
							case "velocity": ci.setSpdKmh((float)x); break;
							case "heading": ci.setDeg((int)x); break;
							case "height": ci.setHeight((float)x); break;
						}
					}
					samples.add(ci);
				}
			}
		}

		/// <summary>
		/// The log resampled to 200 ms, from the first multiple of 200 ms at or after the first
		/// sample, interpolated between the samples around each time; null past the last sample.
		/// </summary>
		public virtual CrCarInfo getCrCarInfo5Hz() {
			if (samples.size() == 0)
				return null;
			if (nextTime < 0)
				nextTime = (((CrCarInfo)samples.get(0)).getUnixtime() + 199L) / 200L * 200L;
			while (index + 1 < samples.size() && ((CrCarInfo)samples.get(index + 1)).getUnixtime() <= nextTime)
				index++;
			CrCarInfo a = (CrCarInfo)samples.get(index);
			CrCarInfo ci = new CrCarInfo(a);
			if (a.getUnixtime() != nextTime) {
				if (index + 1 >= samples.size())
					return null;
				CrCarInfo.intermidiate(ci, (CrCarInfo)samples.get(index + 1), nextTime);
				ci.setUnixtime(nextTime);
			}
			nextTime += 200L;
			return ci;
		}

		public virtual void dispose() {
			samples.clear();
			index = 0;
		}
	}
}
