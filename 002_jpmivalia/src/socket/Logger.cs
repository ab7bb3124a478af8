/*
 * Process-wide logger that prefixes each message with epoch milliseconds and a level tag. It
 * prints the message when its level is at or above consoleLevel, and appends it to a file when its
 * level is at or above logLevel. Levels run from TRACE 0 to OFF 5. The file opens lazily on the
 * first message bound for it, so setLogfileName must be called before then.
 */
namespace jp.mivalia.socket {

using System;
using System.Runtime.CompilerServices;

public class Logger : java.lang.Object {

	static Logger()
	{
		{
			global::jp.mivalia.socket.Logger.TRACE = 0;
			global::jp.mivalia.socket.Logger.DEBUG = 1;
			global::jp.mivalia.socket.Logger.INFO = 2;
			global::jp.mivalia.socket.Logger.WARN = 3;
			global::jp.mivalia.socket.Logger.ERROR = 4;
			global::jp.mivalia.socket.Logger.OFF = 5;
			// MSG is indexed by level, so write only accepts levels 0–5.
			global::jp.mivalia.socket.Logger.MSG = new global::System.String[] {" [TRACE]\t", " [DEBUG]\t", " [INFO]\t", " [WARN]\t", " [ERROR]\t", " [OFF]\t"};
		}
		global::jp.mivalia.socket.Logger.instance = null;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public static Logger getLogger()
	{
		// Created lazily on first call, by one caller at a time.
		if (global::jp.mivalia.socket.Logger.instance == null)
		{
			{
				global::jp.mivalia.socket.Logger.instance = new global::jp.mivalia.socket.Logger();
			}
		}
		return global::jp.mivalia.socket.Logger.instance;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void debug(string val)
	{
		write(global::jp.mivalia.socket.Logger.DEBUG, val);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void trace(string val)
	{
		write(global::jp.mivalia.socket.Logger.TRACE, val);
	}

	private Logger()
	{
		{
			// With these defaults TRACE goes nowhere, DEBUG only to the console, and INFO and
			// above to both.
			this.consoleLevel = global::jp.mivalia.socket.Logger.DEBUG;
			this.logLevel = global::jp.mivalia.socket.Logger.INFO;
			this.pw = null;
			this.logFileName = "";
		}
	}

	/// <summary>
	/// Synchronized on the instance, so one message is formatted and written at a time.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
	private void write(int level, string message)
	{
		{
			string s = new java.lang.StringBuilder(java.lang.String.valueOf(java.lang.System.currentTimeMillis())).append(global::jp.mivalia.socket.Logger.MSG[level]).append(message).toString();
			if (level >= consoleLevel)
			{
				{
					global::java.lang.System.@out.println(s);
				}
			}
			// Setting logLevel to OFF (5) keeps every message out of the file, because the highest
			// level used, ERROR, is 4.
			if (level < logLevel)
			{
				{
					return;
				}
			}
			if (pw == null)
			{
				{
					// Checked again on every file-bound message, so setting a name later starts
					// file output from then on.
					if (global::java.lang.String.instancehelper_length(logFileName) == 0)
					{
						{
							global::java.lang.System.@out.println("[ERROR] No logfile defined.");
							return;
						}
					}
					try
					{
						{
							// Opens in append mode and keeps the writer for the rest of the run,
							// so a later setLogfileName does not switch files; each line is
							// flushed at once.
							this.pw = new global::java.io.PrintWriter(new global::java.io.FileOutputStream(new global::java.io.File(logFileName), true));
						}
					}
					catch (global::java.io.FileNotFoundException e)
					{
						{
							global::java.lang.System.@out.println("[ERROR] FileNotFoundException.");
							global::java.lang.Throwable.instancehelper_printStackTrace(e);
							return;
						}
					}
				}
			}
			pw.println(s);
			pw.flush();
		}
	}

	/// <summary>
	/// Takes effect only while no file has been opened.
	/// </summary>
	public virtual void setLogfileName(string logFileName)
	{
		{
			this.logFileName = logFileName;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void info(string val)
	{
		write(global::jp.mivalia.socket.Logger.INFO, val);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void warn(string val)
	{
		write(global::jp.mivalia.socket.Logger.WARN, val);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void error(string val)
	{
		write(global::jp.mivalia.socket.Logger.ERROR, val);
	}

	public virtual void setConsoleLevel(int consoleLevel)
	{
		{
			this.consoleLevel = consoleLevel;
		}
	}

	public virtual void setLogLevel(int logLevel)
	{
		{
			this.logLevel = logLevel;
		}
	}

	// Fields
	private static global::jp.mivalia.socket.Logger instance;
	public static int TRACE;
	public static int DEBUG;
	public static int INFO;
	public static int WARN;
	public static int ERROR;
	public static int OFF;
	private static global::System.String[] MSG;
	private int consoleLevel;
	private int logLevel;
	private global::java.io.PrintWriter pw;
	private global::System.String logFileName;
}
}
