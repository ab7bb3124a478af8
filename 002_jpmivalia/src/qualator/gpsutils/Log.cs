/*
 * Appends debug lines to debuglog.txt through one lazily created instance that keeps the file
 * open. If the file cannot be opened, every print call does nothing.
 */
using System;

namespace jp.mivalia.qualator.gpsutils
{
    using System.Runtime.CompilerServices;
    using IKVM.Attributes;
    using IKVM.Runtime;
    using java.io;


    #region Imports

    using DataOutputStream = java.io.DataOutputStream;
    using IOException = java.io.IOException;
    using FileNotFoundException = java.io.FileNotFoundException;

    #endregion

    public class Log : java.lang.Object
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 
         159, 152, 8, 199, 127, 11, 129
        })]
        private Log()
        {
            // A FileOutputStream opened with only a path replaces any earlier contents, so each
            // process starts the log empty.
            this.fos = null;
            try
            {
                // If the file cannot be opened, fos stays null and print writes nothing.
                this.fos = new FileOutputStream("debuglog.txt");
            }
            catch (FileNotFoundException)
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 
         159, 159, 106, 138, 156, 117, 127, 10, 129
        })]
        public static void print(String msg)
        {
            if (Log.instance == null)
                Log.instance = new Log();
            if (Log.instance.fos == null)
                return;
            // Each message gets a CRLF line ending and is flushed right away, so no line is left
            // in a buffer. Write errors are ignored.
            msg = java.lang.String.valueOf(msg) + "\r\n";
            try
            {
                Log.instance.fos.write(java.lang.String.instancehelper_getBytes(msg));
                Log.instance.fos.flush();
            }
            catch (IOException)
            {
            }
        }

        private FileOutputStream fos;
        private static Log instance;
    }
}
