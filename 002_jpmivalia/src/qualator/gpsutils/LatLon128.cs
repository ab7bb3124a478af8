/*
 * Holds a longitude and latitude pair as doubles, both initialised to zero.
 */
namespace jp.mivalia.qualator.gpsutils {

	public class LatLon128 : object {
		public double mLonX128;
		public double mLatY128;

		public LatLon128() {
			this.mLonX128 = 0.0;
			this.mLatY128 = 0.0;
		}
	}

}
