/*
 * Loads course data once into maps keyed by course name. getInstance creates the object and fills
 * pecPoiMap and cfgPoiMap through readPoiDat, which PecSelector also calls. For each course, ";cp"
 * lines set the centre and the other matching lines become Pec lines, converted to signed metres
 * from that centre. A java.lang.Exception while reading is printed and ends the loop, so the maps
 * keep only the courses read before it.
 */
using System;
using System.Collections.Generic;

namespace jp.mivalia.qualator.gpsutils
{
	/// <summary>
	/// poi.dat（カレントディレクトリ）から作るコース情報。判定線はコース中心(;cp)からのメートル座標、
	/// 表示設定はコース毎に既定値1件（倍率1、幅・高さは判定線の広がり、オフセット・回転なし）。
	/// コース外形の索引(l4j.dat)は持たないので courseIndexMap は空です。
	/// </summary>
	public class CourseInfoMgr : java.lang.Object
	{
		private static CourseInfoMgr m_instance = null;

		public java.util.HashMap cfgPoiMap = new java.util.HashMap();
		public java.util.HashMap courseIndexMap = new java.util.HashMap();
		public java.util.HashMap pecPoiMap = new java.util.HashMap();

		public class CfgPoi : java.lang.Object
		{
			public java.util.ArrayList Infos = new java.util.ArrayList();
		}

		public class CfgPoiInfo : java.lang.Object
		{
			public double Amplitude = 1, width = 0, height = 0, OffsetX = 0, OffsetY = 0, rotate = 0;
		}

		public class CourseIndex : java.lang.Object
		{
			public java.util.ArrayList Indices = new java.util.ArrayList();
		}

		public class PecPoi : java.lang.Object
		{
			public java.util.ArrayList Lines = new java.util.ArrayList();
		}

		public class PecPoiLine : java.lang.Object
		{
			public double x1, y1, x2, y2;
		}

		public static CourseInfoMgr getInstance()
		{
			if (m_instance == null)
			{
				m_instance = new CourseInfoMgr();
				// loadPoiDat runs only when the instance is first created; later calls reuse the
				// same maps.
				m_instance.loadPoiDat();
			}
			return m_instance;
		}

		/// <summary>
		/// poi.dat（カレントディレクトリ）の各コース（*.dvp）について、コース名（.dvpを除く）と全行を渡します。
		/// </summary>
		internal static void readPoiDat(Action<string, List<string>> readCourse)
		{
			try
			{
				java.io.FileInputStream fis = new java.io.FileInputStream("poi.dat");
				java.util.zip.ZipInputStream zip = new java.util.zip.ZipInputStream(fis);
				java.util.zip.ZipEntry entry;
				// getNextEntry positions the zip stream at the entry's data, so the reader built
				// on it reaches end of stream at the end of that entry.
				while ((entry = zip.getNextEntry()) != null)
				{
					string name = entry.getName();
					if (!name.EndsWith(".dvp", StringComparison.Ordinal))
					{
						continue;
					}
					List<string> lines = new List<string>();
					// A new reader is made for each entry over the shared zip stream. It is not
					// closed here, because closing it would also close the zip stream.
					java.io.BufferedReader dvp = new java.io.BufferedReader(new java.io.InputStreamReader(zip));
					string data;
					while ((data = dvp.readLine()) != null)
					{
						lines.Add(data);
					}
					// The name minus ".dvp", path kept: "dir/abc.dvp" gives "dir/abc".
					readCourse(name.Substring(0, name.Length - 4), lines);
				}
				zip.close();
				fis.close();
			}
			catch (java.lang.Exception e)
			{
				e.printStackTrace();
			}
		}

		private void loadPoiDat()
		{
			readPoiDat((poi, lines) =>
			{
				double cpX = 0, cpY = 0;
				java.util.ArrayList pecs = new java.util.ArrayList();
				foreach (string data in lines)
				{
					string[] strs = java.lang.String.instancehelper_split(data, ",");
					// Lines with fewer than three fields are skipped, whether they are centre
					// lines or Pec lines.
					if (strs.Length < 3)
					{
						continue;
					}
					if (java.lang.String.instancehelper_matches(strs[0], "^;cp"))
					{
						// Degrees times 128*3600 give the 1/128 arc-second scale of the Pec fields
						// compared with it; 35.0 gives 16128000. A later ";cp" line overrides an
						// earlier one, and without one the centre stays at 0,0.
						cpX = java.lang.Double.parseDouble(strs[1]) * 128 * 3600;
						cpY = java.lang.Double.parseDouble(strs[2]) * 128 * 3600;
					}
					if (java.lang.String.instancehelper_matches(strs[0], "^-{0,1}[0-9]"))
					{
						pecs.add(new Pec(data, true));
					}
				}
				PecPoi pp = new PecPoi();
				double maxX = 0, maxY = 0;
				for (int i = 0; i < pecs.size(); i++)
				{
					Pec pec = (Pec)pecs.get(i);
					PecPoiLine line = new PecPoiLine();
					// Each endpoint is split into an east offset (longitude moved, latitude held
					// at the centre) and a north offset (latitude moved, longitude held).
					line.x1 = toMeter(cpX, cpY, pec.mLonX1_128, cpY);
					line.y1 = toMeter(cpX, cpY, cpX, pec.mLatY1_128);
					line.x2 = toMeter(cpX, cpY, pec.mLonX2_128, cpY);
					line.y2 = toMeter(cpX, cpY, cpX, pec.mLatY2_128);
					// Tracks the farthest absolute offset, so the width spans both sides of the
					// centre: endpoints at x=-30 and 45 give width 90.
					maxX = Math.Max(maxX, Math.Max(Math.Abs(line.x1), Math.Abs(line.x2)));
					maxY = Math.Max(maxY, Math.Max(Math.Abs(line.y1), Math.Abs(line.y2)));
					pp.Lines.add(line);
				}
				// put replaces an earlier course with the same name.
				pecPoiMap.put(poi, pp);
				CfgPoiInfo cpi = new CfgPoiInfo();
				cpi.width = 2 * maxX;
				cpi.height = 2 * maxY;
				CfgPoi cp = new CfgPoi();
				cp.Infos.add(cpi);
				cfgPoiMap.put(poi, cp);
			});
		}

		/// <summary>
		/// 中心からの東向き・北向きの符号付き距離(m)
		/// </summary>
		private static double toMeter(double cpX, double cpY, double x, double y)
		{
			double len = FLSingleton.getLineLength128(cpX, cpY, x, y);
			// Uses the length from FLSingleton.getLineLength128 and makes it negative when the
			// point lies west or south of the centre. Because loadPoiDat holds one coordinate at
			// the centre, this gives a signed east or north distance.
			return (x < cpX || y < cpY) ? -len : len;
		}
	}
}
