/*
 * Queues log files for sharing and works through them on a background Worker thread, and also
 * offers a direct upload call. setNewQueue adds existing paths to a synchronized list and starts a
 * Worker if none is set. The Worker walks the list and skips a path when the host is unreachable
 * or the server already has its file id. Otherwise it converts .mivalia logs to .dp3x and hands
 * each file to LaplaceAnalyzer to write a share result. At the end it clears the owner's worker
 * field. waitWorkerJoin lets a caller block until that thread ends.
 */
using System;
using System.Text;
using jp.mivalia.dp3x;

namespace jp.mivalia.qualator.gpsutils
{
	public class ShareInfoMgr : object
	{
		private java.util.List fileQueue;

		private ShareInfoMgr.Worker worker;

		private string userid;

		public const string BASE_HOST = "http://localhost/";

		public const string BASE_URI = "cgi-bin/sharelog/";

		/// <summary>
		/// Creates the single instance lazily on the first call; the constructor is private.
		/// </summary>
		public static ShareInfoMgr getInstance()
		{
			if (instance != null)
			{
				return instance;
			}
			instance = new ShareInfoMgr();
			return instance;
		}

		/// <summary>
		/// The HEAD request checks whether this log already sits on the server under a path built
		/// from the UTC year and week plus time, position and md5.
		/// </summary>
		public virtual void uploadZipedLogFile(string path, long unixtime, int lonx128, 
			int laty128, int lapx1000, int lapnum, string md5, string poi)
		{
			Dp3HttpClient client = new Dp3HttpClient();
			java.util.Calendar c = java.util.Calendar.getInstance(java.util.TimeZone.getTimeZone("UTC"));
			c.setTimeInMillis(unixtime);
			// Calendar field 1 is YEAR and field 3 is WEEK_OF_YEAR, so the folder name is a
			// four-digit year followed by a two-digit week.
			string y = java.lang.String.format("%04d%02d", new object[] { java.lang.Integer.valueOf(c.get(1)), java.lang.Integer.valueOf(c.get(3)) });
			string url = new StringBuilder("http://localhost/cgi-bin/sharelog/0/").Append(
                y).Append("/").Append(java.lang.String.format("%d.%d.%d.", new object[] { java.lang.Long.valueOf(unixtime), java.lang.Integer.valueOf(lonx128), java.lang.Integer.valueOf(laty128) }))
                .Append(md5).Append(".dp3x").ToString();
			client.head(url);
			int code = client.getStatusCode();
			java.util.HashMap prm = new java.util.HashMap();
			prm.put("id", this.userid);
			prm.put("unixtime", new StringBuilder().Append(unixtime).ToString());
			prm.put("lonx128", new StringBuilder().Append(lonx128).ToString());
			prm.put("laty128", new StringBuilder().Append(laty128).ToString());
			prm.put("lapx1000", new StringBuilder().Append(lapx1000).ToString());
			prm.put("lapnum", new StringBuilder().Append(lapnum).ToString());
			prm.put("md5", new StringBuilder().Append(md5).ToString());
			prm.put("poi", new StringBuilder().Append(poi).ToString());
 			// upkey is (lonx128 + laty128) / 3.73 truncated toward zero, e.g. 100 + 273 = 373
 			// gives 100.
 			prm.put("upkey", new StringBuilder().Append((int)((lonx128 + laty128) / 3.73)).ToString());
			// A status below 400, or exactly 500, sends only the parameters; any other status
			// uploads the file at path as a zip along with them.
			if (code < 400 || code == 500)
			{
				client.post("http://localhost/cgi-bin/sharelog/up.cgi", prm);
			}
			else
			{
				client.uploadFile(path, "zip", "http://localhost/cgi-bin/sharelog/up.cgi", prm);
			}
		}

		private ShareInfoMgr()
		{
			// Synchronized because setNewQueue adds to it from the caller's thread while the
			// Worker reads it.
			this.fileQueue = java.util.Collections.synchronizedList(new java.util.ArrayList());
			this.worker = null;
			this.userid = "";
		}

		private static ShareInfoMgr instance = null;

		public virtual void setUserId(string userid)
		{
			this.userid = userid;
		}

		public virtual void setNewQueue(string newfile)
		{
			java.io.File fd = new java.io.File(newfile);
			// Paths that don't exist are dropped without being queued.
			if (!fd.exists())
			{
				return;
			}
			fileQueue.add(newfile);
			// A running Worker will still reach the new entry, since its loop rereads the list
			// size on each pass.
			if (worker != null)
			{
				return;
			}
			worker = new ShareInfoMgr.Worker(this);
			worker.setPriority(java.lang.Thread.MIN_PRIORITY);
			worker.start();
		}

		/// <summary>
		/// Blocks until the current Worker ends; an interruption or any other Java exception is
		/// ignored.
		/// </summary>
		public virtual void waitWorkerJoin()
		{
			if (worker == null)
			{
				return;
			}
			try
			{
				worker.join();
			}
			catch (java.lang.Exception)
			{
			}
		}

		internal static java.util.List GetFileQueue(ShareInfoMgr mgr)
		{
			return mgr.fileQueue;
		}

		internal static void SetWorker(ShareInfoMgr mgr, ShareInfoMgr.Worker worker)
		{
			mgr.worker = worker;
		}

		internal static string GetUserId(ShareInfoMgr mgr)
		{
			return mgr.userid;
		}

		internal sealed class Worker : java.lang.Thread
		{
			internal ShareInfoMgr owner;

			internal Dp3HttpClient client;

			internal Worker(ShareInfoMgr owner)
			{
                this.owner = owner;
				this.client = new Dp3HttpClient();
			}

			public string getFileId(string fname)
			{
				return Dp3xManager.getUploadFileNameBase(fname);
			}

			/// <summary>
			/// Any status below 400 from a HEAD request on the base host counts as reachable.
			/// </summary>
			public bool isHostActive()
			{
				this.client.head(BASE_HOST);
				int code = this.client.getStatusCode();
				if (code < 400)
				{
					return true;
				}
				return false;
			}

			public bool isFileIdExistOnServer(string fid)
			{
				this.client.head("http://localhost/cgi-bin/sharelog/head/" + ShareInfoMgr.GetUserId(this.owner)
					 + "/" + fid);
				int code = this.client.getStatusCode();
				if (code < 400)
				{
					return true;
				}
				return false;
			}

			public string convertDp3ToDp3x(string fname)
			{
				// Matches a trailing .mivalia case-insensitively, so the .dp3x file is written
				// beside the original under the same base name.
				string xname = java.lang.String.instancehelper_replaceAll(fname, "(?i)\\.mivalia$", ".dp3x");
				Dp3xManager.convertDp3ToDp3x(fname, xname);
				return xname;
			}

			public void doAnalyzer(string dp3xname)
			{
				LaplaceAnalyzer analyzer = new LaplaceAnalyzer(dp3xname);
				analyzer.setIsColor(true);
				analyzer.splitDp3ByStopAndGo(20, 20);
				java.util.ArrayList list = new java.util.ArrayList();
				list.add(analyzer);
				LaplaceAnalyzer.writeResultToFileForShare(list);
			}

			public override void run()
			{
                // The queue is read by index, since setNewQueue may add a path while this loop
                // runs; each added path is taken in turn.
                java.util.List queue = ShareInfoMgr.GetFileQueue(this.owner);
				for (int i = 0; i < queue.size(); i++)
				{
                    string fname = (string)queue.get(i);
					string fid = this.getFileId(fname);
					if (!this.isHostActive())
					{
						// An unreachable host skips this path for the rest of the run instead of
						// waiting for the host.
						continue;
					}
					if (this.isFileIdExistOnServer(fid))
					{
						continue;
					}
					// Raw .mivalia logs are converted to a .dp3x file written alongside the original
					// before analysis.
					if (fname.EndsWith(".mivalia") || fname.EndsWith(".MIVALIA"))
					{
						fname = this.convertDp3ToDp3x(fname);
					}              
					this.doAnalyzer(fname);
				}
                ShareInfoMgr.SetWorker(this.owner, null);
			}
		}
	}
}
