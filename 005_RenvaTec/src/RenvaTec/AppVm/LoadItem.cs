/*
 * Loads one log into a row table and derives timing windows from it. The constructor picks a
 * parser from the name, meaning the text before any '!': a .mivalia or .f3 file, or the live feed
 * named LAPTIMER_DATA. The parsed table is kept in inner. Laps and sectors come from
 * CrossInfoHelper crossings. For live timing, call prepareLaptimer first, then addAsLive, whose
 * first call builds the crossing helper and column indices. After each sample, call
 * getRuntimeForLaptimer or getRuntimeForStartFinishtimer; these keep the last counted crossing
 * time in preCross between calls.
 */
using QuavoZa;
using RenvaTec.Data;
using RenvaTec.Data.Binary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace RenvaTec.AppVm
{
	public class LoadItem
	{
		public string filename { get; set; }
		public double from { get; set; }
		public double to { get; set; }
		public Scope defaultScope;
		public InnerDataList inner { get; set; }
		public LiveData live;

		private int _getRecentScopeIdxProgTime = -1;
		private static Regex ptnMivalia = new Regex(@"\.mivalia$", RegexOptions.IgnoreCase);
		private static Regex ptnF3 = new Regex(@"\.f3$", RegexOptions.IgnoreCase);

		public LoadItem(string filename, byte[] ary, double fromUnixtimeMs = 0, double duratiomMs = double.MaxValue)
		{
			// Only the part before the first '!' is kept, so isEqual compares against the bare
			// name. The full string still goes to loadFile.
			this.filename = filename.Split('!')[0];
			this.from = fromUnixtimeMs;
			// Holds the duration argument, not an end time, and isEqual compares it as given.
			this.to = duratiomMs;

			loadFile(filename, ary, fromUnixtimeMs, duratiomMs);

			defaultScope = new Scope(inner, null);
		}

		private void loadFile(string file, byte[] ary, double fromUnixtimeMs = 0, double durationMs = double.MaxValue)
		{
			var pureName = file.Split('!')[0];
			IBinary bin = null;

			if (ptnMivalia.IsMatch(pureName)) {
				bin = new Dp3Binary();
			}
			if (ptnF3.IsMatch(pureName)) {
				bin = new F3Binary();
			}
			if (pureName.CompareTo("LAPTIMER_DATA") == 0) {
				live = new LiveData();
				bin = live;
			}

			// Any other name, such as data.csv, ends here with NotImplementedException.
			if (bin == null) {
				throw new NotImplementedException("file ext, is not impl. " + pureName);
			}

			// A null array means the file is read here; the live feed has no file.
			if (ary == null && bin != live) ary = System.IO.File.ReadAllBytes(pureName);
			bin.parse(ary, fromUnixtimeMs, durationMs);
			// inner is filled only after parse, and the constructor builds defaultScope from it.
			inner = bin.innr;
		}

		/// <summary>
		/// Builds one Scope per crossing window that CrossInfoHelper finds in the whole table,
		/// passing isSameStartAndGoal through to it.
		/// </summary>
		public List<Scope> getLaptimeScopeList(List<string> dvpInnerList, bool isSameStartAndGoal = true)
		{
			var scopeList = new List<Scope>();

			var cih = new CrossInfoHelper(inner, dvpInnerList);
			var fromToInfoList = cih.getAllCrossFromToInfoList(isSameStartAndGoal);
			foreach (var fti in fromToInfoList) {
				var scope = new Scope(inner, fti);
				scopeList.Add(scope);
			}

			return scopeList;
		}

		public Scope getRecentScope(float durationMs, Scope lastScope = null)
		{
			// The progtime column index is looked up once and cached for later calls.
			if (this._getRecentScopeIdxProgTime == -1) {
				this._getRecentScopeIdxProgTime = this.inner.getIndex("progtime[ms]");
			}

			float startTimeMs = 0;
			float endTimeMs = 0;
			if (this.inner.data.Count > 0) {
				startTimeMs = this.inner.data[0][this._getRecentScopeIdxProgTime];
				endTimeMs = this.inner.data[this.inner.data.Count - 1][this._getRecentScopeIdxProgTime];
			}

			// With a previous scope, the window runs from that scope's end to the last row, and
			// durationMs is not used.
			if (lastScope != null) {
				startTimeMs = lastScope.fromToInfo.toTimeMs;
				return new Scope(inner, new FromToInfo(startTimeMs, endTimeMs, inner));
			}

			// Otherwise the window covers the last durationMs. A last progtime of 90000 with
			// durationMs 30000 gives 60000..90000. If the last progtime is not above durationMs,
			// the start stays at the first row's value.
			if (endTimeMs > durationMs) {
				startTimeMs = endTimeMs - durationMs;
			}

			var fti = new FromToInfo(startTimeMs, endTimeMs, inner);

			return new Scope(this.inner, fti);
		}


		CrossInfoHelper crossInfoHelper;
		List<string> dvpInnerList;
		bool isSameStartAndGoal = true;
		public List<float> splitProgTimeMsList = new List<float>();

		/// <summary>
		/// Only stores the inputs. The helper that uses dvpInnerList is built on the first
		/// addAsLive call, so this must run before it.
		/// </summary>
		public void prepareLaptimer(List<string> dvpInnerList, bool isSameStartAndGoal = true)
		{
			this.dvpInnerList = dvpInnerList;
			this.isSameStartAndGoal = isSameStartAndGoal;

		}

		/// <summary>
		/// Time of the last counted crossing. It stays NaN until the first one, and getCurrentLap
		/// reports lap 0 while it is NaN.
		/// </summary>
		float preCross = float.NaN;
		float preRuntime;
		int idxLiveProgTimeMs = -1;
		int idxLiveRuntimeMs = -1;

		/// <summary>
		/// Needs crossInfoHelper, so addAsLive must have run at least once. Each new crossing after
		/// the first closes a lap from preCross to it and may replace bestScope.
		/// </summary>
		public float getRuntimeForLaptimer(List<Scope> scopeList, ref Scope bestScope)
		{
			//　クロスチェックを設定する。
			float newCross = crossInfoHelper.getLastCrossInfoForLaptimer();

			if (!float.IsNaN(newCross)) {
				if (!float.IsNaN(preCross)) {
					var scope = new Scope(inner, preCross, newCross);
					scopeList.Add(scope);


					var orderedScopeList = scopeList
						.Where(lap => lap.getTripTimeMs() > 0)
						.OrderBy(lap => (lap.getTripTimeMs()));

					// Takes the fastest lap with a positive time. A lap with no sector info is
					// passed over for the second fastest, which is null if there is none.
					var selectableBest = orderedScopeList.ElementAtOrDefault(0);
					if (selectableBest != null && selectableBest.fromToInfo.subInfo.Count == 0) {
						selectableBest = orderedScopeList.ElementAtOrDefault(1);
					}

					// bestScope changes only to a strictly faster lap, and is then cleared and
					// re-prepared against the live table.
					if (bestScope == null && selectableBest != null && selectableBest.getTripTimeMs() > 0) {
						bestScope = selectableBest;
					}
					else if (bestScope != null && selectableBest != null && bestScope.getTripTimeMs() > selectableBest.getTripTimeMs()) {
						bestScope = selectableBest;
					}
					if (bestScope != null) {
						bestScope.clearRuntime();
						bestScope.prepareProgTimeMsByLive(this.inner);
					}
				}
				preCross = newCross;
			}

			if (bestScope != null && scopeList.Count > 0) {
				int lastIdx = this.inner.data.Count - 1;
				float bestStartProgMs = bestScope.getProgTimeMsByLive(this.inner);

				if (!float.IsNaN(bestStartProgMs)) { // スタートprogtimeが記載されているのであれば
					// Gives elapsed time in the current lap minus the best lap's live value. For
					// example, progtime 125000, preCross 100000 and 20000 from bestScope give
					// 5000. If that value is NaN, the previous result is written again into the
					// newest row's Runtime column.
					preRuntime = this.inner.data[lastIdx][this.idxLiveProgTimeMs] - preCross - bestStartProgMs;
				}
				this.inner.data[lastIdx][this.idxLiveRuntimeMs] = preRuntime;
			}

			return preRuntime;
		}


		/// <summary>
		/// Works like getRuntimeForLaptimer, except a lap closes only when the helper's
		/// preCrossPecId equals maxPedId. Also, preCross moves only on a crossing whose
		/// preCrossPecId is 0.
		/// </summary>
		public float getRuntimeForStartFinishtimer(List<Scope> scopeList, ref Scope bestScope)
		{
			//　クロスチェックを設定する。
			float newCross = float.NaN;

			newCross = crossInfoHelper.getLastCrossInfoForStartFinishtimer();

			if (!float.IsNaN(newCross)) {
				int preCrossPecId = crossInfoHelper.preCrossPecId;

				if (!float.IsNaN(preCross) && preCrossPecId == crossInfoHelper.maxPedId) {
					var scope = new Scope(inner, preCross, newCross);
					scopeList.Add(scope);

					var orderedScopeList = scopeList
						.Where(lap => lap.getTripTimeMs() > 0)
						.OrderBy(lap => (lap.getTripTimeMs()));

					var selectableBest = orderedScopeList.ElementAtOrDefault(0);
					if (selectableBest != null && selectableBest.fromToInfo.subInfo.Count == 0) {
						selectableBest = orderedScopeList.ElementAtOrDefault(1);
					}

					if (bestScope == null && selectableBest != null && selectableBest.getTripTimeMs() > 0) {
						bestScope = selectableBest;
					}
					else if (bestScope != null && selectableBest != null && bestScope.getTripTimeMs() > selectableBest.getTripTimeMs()) {
						bestScope = selectableBest;
					}
					if (bestScope != null) {
						bestScope.clearRuntime();
						bestScope.prepareProgTimeMsByLive(this.inner);
					}
				}

				// splitProgTimeMsList holds the crossing times since the last one with
				// preCrossPecId 0, that one included. Ids 0, 1, 2 leave three entries, and the
				// next 0 starts the list over.
				if (preCrossPecId == 0) { // ゴールまで来たら消す
					splitProgTimeMsList.Clear();
					preCross = newCross;
				}
				splitProgTimeMsList.Add(newCross);
			}

			if (bestScope != null && scopeList.Count > 0) {
				int lastIdx = this.inner.data.Count - 1;
				float bestStartProgMs = bestScope.getProgTimeMsByLive(this.inner);

				if (!float.IsNaN(bestStartProgMs)) { // スタートprogtimeが記載されているのであれば
					preRuntime = this.inner.data[lastIdx][this.idxLiveProgTimeMs] - preCross - bestStartProgMs;
				}
				this.inner.data[lastIdx][this.idxLiveRuntimeMs] = preRuntime;
			}

			return preRuntime;
		}

		/// <summary>
		/// Returns the lap in progress: 0 before any crossing, otherwise completed laps plus one.
		/// Two stored scopes give 3.
		/// </summary>
		public int getCurrentLap(List<Scope> scopeList)
		{
			if (float.IsNaN(preCross)) {
				return 0;
			}
			else {
				return scopeList.Count + 1;

			}
		}

		bool isPrepared = false;

		/// <summary>
		/// Requires an item built from LAPTIMER_DATA, since live is used directly. Returns the
		/// non-null byte arrays from live.prepare (first call only) and live.append, so the list
		/// holds zero to two entries.
		/// </summary>
		public List<byte[]> addAsLive(double unixtimeMs, double lonxDeg, double latyDeg, double spdKmh,
			double height = double.NaN, double direction = double.NaN, double gx = double.NaN, double gy = double.NaN, double gz = double.NaN,
			double yaw = double.NaN, double roll = double.NaN, double pitch = double.NaN)
		{
			var ret = new List<byte[]>();

			if (!isPrepared) {
				isPrepared = true;
				byte[] c = live.prepare(unixtimeMs, lonxDeg, latyDeg, spdKmh, height, direction, gx, gy, gz, yaw, roll, pitch);
				if (c != null) {
					ret.Add(c);
				}


				// 1秒ほど経ったら。。と思ったが、現地で時間差で始めると結果が異なるので
				// 常に知識を持つこととしてみる
				crossInfoHelper = new CrossInfoHelper(inner, dvpInnerList);
				crossInfoHelper.prepareLaptimer();

				// Column indices are resolved once here, and both runtime methods read and write
				// the newest row through them.
				this.idxLiveProgTimeMs = inner.getIndex("progtime[ms]");
				this.idxLiveRuntimeMs = inner.getIndex("Runtime[ms]");
			}

			// データが更新される。
			var c2 = live.append(unixtimeMs, lonxDeg, latyDeg, spdKmh, height, direction, gx, gy, gz, yaw, roll, pitch);
			if (c2 != null) {
				ret.Add(c2);
			}

			return ret;
		}

		/// <summary>
		/// 各区間のもっとも早いスコープ
		/// </summary>
		/// <param name="listScope"></param>
		/// <param name="sectorSize"></param>
		/// <returns></returns>
		public Scope getBestBestScope(List<Scope> listScope, int sectorSize)
		{
			var subInfoList = new List<FromToInfo>();

			// Each sector takes the scope with the smallest time for it; scopes without that
			// sector sort last. A sector no scope has is skipped, so the result can hold fewer
			// than sectorSize parts; with none at all it is an empty 0..0 scope.
			for (var i = 0; i < sectorSize; i += 1) {
				// OrderBy is stable, so on a tie the earlier scope in listScope wins. For example,
				// sector times [30, 40] and [32, 38] with sectorSize 2 take sector 0 from the
				// first scope and sector 1 from the second.
				var bestScope = listScope.OrderBy(s => (i < s.fromToInfo.subInfo.Count) ? s.fromToInfo.subInfo[i].tripTimeMs : float.MaxValue)
					.FirstOrDefault();

				if (bestScope != null && i < bestScope.fromToInfo.subInfo.Count) {
					subInfoList.Add(bestScope.fromToInfo.subInfo[i]);
				}
			}


			var bni = subInfoList.Count == 0 ? new FromToInfo(0, 0, inner) : new FromToInfo(subInfoList);

			return new Scope(inner, bni);
		}

		/// <summary>
		/// Requires an exact match on bare name, from and to. The default to of -1 does not equal
		/// the constructor's default of double.MaxValue, so pass the values used at load.
		/// </summary>
		public bool isEqual(string filename, double from = 0, double to = -1) {

			if (this.filename.CompareTo(filename) != 0) {
				return false;
			}
			if (this.from != from) {
				return false;
			}
			if (this.to != to) {
				return false;
			}
			return true;
		}
	}
}
