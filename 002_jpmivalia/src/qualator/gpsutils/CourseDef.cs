/*
 * Turns course data held by the CourseInfoMgr singleton into plain arrays keyed by a poi string:
 * config parameter sets, boundary line segments and course polylines. Configs and segments are
 * copied straight from CourseInfoMgr's maps. Polylines use the byte offsets in its course index to
 * read point pairs from the file l4j.dat. The polyline result lives in a static field that
 * getCourseLine resets on each call and dispose clears.
 */
using java.io;
using java.nio;

namespace jp.mivalia.qualator.gpsutils
{
	public class CourseDef : object
	{
		/// <summary>
		/// Positions within the six-element array built by getCourseConfig.
		/// </summary>
		public const int CFG_GAMP = 0;

		public const int CFG_WIDTH = 1;

		public const int CFG_HEIGHT = 2;

		public const int CFG_OFSX = 3;

		public const int CFG_OFSY = 4;

		public const int CFG_ROT = 5;

		public virtual double[] getCourseConfig(string poi)
		{
			return this.getCourseConfig(poi, 0);
		}

		/// <summary>
		/// Reads four bytes and decodes them as a big-endian int, which is ByteBuffer's default
		/// order.
		/// </summary>
		protected internal virtual int readInt(FileInputStream fis)
		{
			byte[] bufForl4j = new byte[4];
			fis.read(bufForl4j, 0, 4);
			ByteBuffer bb = ByteBuffer.allocate(4);
			bb.put(bufForl4j);
			return bb.getInt(0);
		}

		public virtual double[] getCourseConfig(string poi, int index)
		{
			CourseInfoMgr cim = CourseInfoMgr.getInstance();
			CourseInfoMgr.CfgPoi cp = (CourseInfoMgr.CfgPoi)cim.cfgPoiMap.get(poi);
			// Null is returned both for an unknown poi and for an index past the last config.
			if (cp == null)
			{
				return null;
			}
			if (index >= cp.Infos.size())
			{
				return null;
			}
			CourseInfoMgr.CfgPoiInfo cpi = (CourseInfoMgr.CfgPoiInfo)cp.Infos.get(index);
			double[] ret = new double[6];
			ret[CFG_GAMP] = cpi.Amplitude;
			ret[CFG_WIDTH] = cpi.width;
			ret[CFG_HEIGHT] = cpi.height;
			ret[CFG_OFSX] = cpi.OffsetX;
			ret[CFG_OFSY] = cpi.OffsetY;
			ret[CFG_ROT] = cpi.rotate;
			return ret;
		}

		/// <summary>
		/// Shared by all instances; getCourseLine replaces it and dispose drops it.
		/// </summary>
		private static int[][][] course = null;

		public virtual int[][][] getCourseLine(string poi)
		{
			course = null;
			int[] dataindex = null;
			CourseInfoMgr cim = CourseInfoMgr.getInstance();
			CourseInfoMgr.CourseIndex ci = (CourseInfoMgr.CourseIndex)cim.courseIndexMap.get(poi);
			if (ci == null)
			{
				return null;
			}
			if (ci.Indices.size() == 0)
			{
				return null;
			}
			dataindex = new int[ci.Indices.size()];
			for (int i = 0; i < ci.Indices.size(); i++)
			{
				dataindex[i] = ((java.lang.Integer)ci.Indices.get(i)).intValue();
			}
			// N offsets bound N-1 segments, e.g. offsets [16, 40, 60] give two segments of 24 and
			// 20 bytes.
			int len = dataindex.Length - 1;
			FileInputStream fis = null;
			try
			{
				fis = new FileInputStream("l4j.dat");
				course = new int[len][][];
				for (int i = 0; i < len; i++)
				{
					int start = dataindex[i];
					int end = dataindex[i + 1];
					// Each point takes 8 bytes (two ints), so the example segments hold 3 and 2
					// points.
					int cin = (end - start) / 8;
					course[i] = new int[cin][];
					for (int k = 0; k < cin; k++)
					{
						course[i][k] = new int[2];
					}
				}
				// After this skip the stream sits at the first segment, and the reads then advance
				// it in offset order.
				fis.skip(dataindex[0]);
				for (int i = 0; i < len; i++)
				{
					int start = dataindex[i];
					int end = dataindex[i + 1];
					int j = 0;
					for (int m = start; m + 8 <= end; m += 8)
					{
						course[i][j][0] = readInt(fis);
						course[i][j][1] = readInt(fis);
						j++;
					}
					// Drops bytes that don't fill a whole point, such as the 4 trailing bytes of
					// the 20-byte segment, so the next segment starts at its own offset.
					fis.skip((end - start) % 8);
				}
			}
			catch (FileNotFoundException)
			{
			}
			catch (IOException)
			{
			}
			finally
			{
				if (fis != null)
				{
					fis.close();
				}
			}
			// If the file is missing, course is still null; after a later read error, the arrays
			// come back with unread points left at 0.
			return course;
		}

		public virtual void dispose()
		{
			course = null;
		}

		public virtual int getCourseConfigNum(string poi)
		{
			CourseInfoMgr cim = CourseInfoMgr.getInstance();
			CourseInfoMgr.CfgPoi cp = (CourseInfoMgr.CfgPoi)cim.cfgPoiMap.get(poi);
			if (cp == null)
			{
				// An unknown poi counts as one config, whereas getCourseConfig returns null for
				// it.
				return 1;
			}
			return cp.Infos.size();
		}

		public virtual double[][] getCoursePec(string poi)
		{
			CourseInfoMgr cim = CourseInfoMgr.getInstance();
			CourseInfoMgr.PecPoi cp = (CourseInfoMgr.PecPoi)cim.pecPoiMap.get(poi);
			if (cp == null)
			{
				return null;
			}
			if (cp.Lines.size() == 0)
			{
				return null;
			}
			double[][] ret = new double[cp.Lines.size()][];
			for (int i = 0; i < cp.Lines.size(); i++)
			{
				ret[i] = new double[4];
				ret[i][0] = ((CourseInfoMgr.PecPoiLine)cp.Lines.get(i)).x1;
				ret[i][1] = ((CourseInfoMgr.PecPoiLine)cp.Lines.get(i)).y1;
				ret[i][2] = ((CourseInfoMgr.PecPoiLine)cp.Lines.get(i)).x2;
				ret[i][3] = ((CourseInfoMgr.PecPoiLine)cp.Lines.get(i)).y2;
			}
			return ret;
		}
	}
}
