/*
 * Represents a timed stretch of a recording between two times in ms. It is either a leaf segment
 * or an aggregate of sub-segments, such as one lap built by CrossInfoHelper. Time and distance are
 * computed on first read and cached, with NaN marking a value not yet computed. Aggregates sum
 * their children, and leaves interpolate the Distance[m] column at both times.
 */
using System.Collections.Generic;

using System.Linq;



using RenvaTec.Data;



namespace RenvaTec.AppVm {
	/// <summary>

	/// FromからToの情報

	/// </summary>

	public class FromToInfo {

		public QuavoZa.InnerDataList inner;

		public float fromTimeMs { get; private set; } = float.NaN;

		public float toTimeMs { get; private set; } = float.NaN;

		/// <summary>
		/// A result that is itself NaN is not cached and is recomputed on every read.
		/// </summary>
		float _fromDistanceMetric = float.NaN;

		public float fromDistanceMetric {

			get {

				if (float.IsNaN(this._fromDistanceMetric)) {

					var idx = inner.getIndex("Distance[m]");

					this._fromDistanceMetric = inner.getInterMidiValue(this.fromTimeMs, idx);

				}

				return this._fromDistanceMetric;

			}

			private set { }

		}

		float _toDistanceMetric = float.NaN;

		public float toDistanceMetric {

			get {

				if (float.IsNaN(this._toDistanceMetric)) {

					var idx = inner.getIndex("Distance[m]");

					this._toDistanceMetric = inner.getInterMidiValue(this.toTimeMs, idx);

				}

				return this._toDistanceMetric;

			}

			private set { }

		}



		float _tripTimeMs = float.NaN;

		public float tripTimeMs {

			get {

				if (float.IsNaN(this._tripTimeMs)) {

					this._tripTimeMs =  getTripTimeMs();

				}

				return this._tripTimeMs;

			}

			private set {

				this._tripTimeMs = value;

			}

		}

		float _tripDistanceMetric = float.NaN;

		public float tripDistanceMetric {

			get {

				if (float.IsNaN(this._tripDistanceMetric)) {

					this._tripDistanceMetric = getTripDitanceMetric();

				}

				return this._tripDistanceMetric;

			}

			private set { }

		}

		public List<FromToInfo> subInfo = new List<FromToInfo>();



		/// <summary>
		/// Leaf constructor: the trip time is stored directly as to - from.
		/// </summary>
		public FromToInfo(float from, float to, QuavoZa.InnerDataList inner, Scope sc = null) {

			this.fromTimeMs = from;

			this.toTimeMs = to;

			this.tripTimeMs = to - from;

			this.inner = inner;

			this.scope = sc;

		}

		/// <summary>
		/// Passes the scope down to every sub-segment, since the aggregate constructor leaves scope
		/// null.
		/// </summary>
		public void setScope(Scope sc) {

			this.scope = sc;

			foreach (var sub in this.subInfo) {

				sub.setScope(sc);

			}

		}

		public Scope scope {

			get;private set;

		}



		/// <summary>
		/// Aggregate constructor; the list must not be empty. Example: children of 4000 and 6000 ms
		/// that start at 1000 give a toTimeMs of 11000.
		/// </summary>
		public FromToInfo(List<FromToInfo> list) {

			this.subInfo = list;

			this.fromTimeMs = list[0].fromTimeMs;

			this.inner = list[0].inner;

			// tripTimeMs is still NaN here, so reading it sums the children through getTripTimeMs.
			this.toTimeMs = this.fromTimeMs + this.tripTimeMs;

		}

		private float getTripDitanceMetric() {

			if (subInfo.Count == 0) {

				var idx = inner.getIndex("Distance[m]");

				return inner.getInterMidiValue(this.toTimeMs, idx, scope)

					- inner.getInterMidiValue(this.fromTimeMs, idx, scope);

			}

			var retDis = 0f;

			foreach (var sub in subInfo) {

				retDis += sub.getTripDitanceMetric();

			}

			return retDis;

		}



		private float getTripTimeMs() {

			if (subInfo.Count == 0) {

				return toTimeMs - fromTimeMs;

			}

			var retTimeMs = 0f;

			foreach (var sub in subInfo) {

				retTimeMs += sub.getTripTimeMs();

			}

			return retTimeMs;

		}

	}

}
