using System;
using System.IO;
using QuavoZa;

namespace PlatformWindows
{
    /// <summary>
    /// The desktop host of 005's shared code: messages to the console and the debugger, bytes to a file.
    /// </summary>
    public class PlatformWin : IPlatform
    {
        public static void prepare()
        {
            Platform.setPlatform(new PlatformWin());
        }

        public void console(string msg)
        {
            Console.WriteLine(msg);
            System.Diagnostics.Debug.WriteLine(msg);
        }

        public void saveBin(string path, byte[] bytes)
        {
            File.WriteAllBytes(path, bytes);
        }
    }
}
