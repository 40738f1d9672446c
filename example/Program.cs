// The library's short example: prints the wagon numbers recognized in a video of binary PPM frames.
// Usage: mono Example.exe VIDEO [SETTINGS.ini]
using System;
using System.Runtime.InteropServices;
using System.Text;
using RailwayDispLibrary;

/// <summary>
/// Reads a video, runs the engine over it and prints each recognized number, then the wagon
/// summary; if any engine call fails, prints the engine's error text instead.
/// </summary>
static class Program {
    /// <summary>
    /// Appends a terminating zero and narrows each ASCII byte to sbyte; callers pass element 0 by
    /// ref so the engine gets a pointer to the first character.
    /// </summary>
    static sbyte[] Text(string s) { return Array.ConvertAll(Encoding.ASCII.GetBytes(s + "\0"), b => (sbyte)b); }

    static int Main(string[] args) {
        var engine = new RailwayDispExClass();
        try {
            // The optional settings file is loaded before the video is opened.
            if (args.Length > 1) engine.LoadSettingsFromFile(ref Text(args[1])[0]);
            engine.OpenStream(ref Text(args[0])[0], 0, IntPtr.Zero);
            engine.Start();
            engine.WaitForCompletion();
            var gru = new _GETRECUNIQ();
            engine.GetRecUniq(ref gru);
            var wagon = gru.unionRecResult;
            var camera = Marshal.PtrToStructure<_CAMERA_REC_RESULT>(wagon.bestFrameCamera);
            uint type;
            IntPtr data;
            // Drains the event queue: type 0 means it is empty, and type 1 carries a recognized
            // number as an ANSI string.
            for (engine.QueryEvent(out type, out data); type != 0; engine.QueryEvent(out type, out data))
                if (type == 1) Console.WriteLine("recognized " + Marshal.PtrToStringAnsi(data));
            Console.WriteLine("wagon {0}: {1}, accuracy {2}, frames {3} to {4}", wagon.wagonID, Marshal.PtrToStringAnsi(wagon.sNumber), wagon.accuracy, camera.begFrame, camera.endFrame);
            return 0;
        } catch (COMException) {
            var message = new sbyte[1024];
            // A failing call throws COMException; its reason is copied into 1024 bytes and cut at
            // the first zero.
            engine.GetLastError(ref message[0]);
            Console.Error.WriteLine(new string(Array.ConvertAll(message, b => (char)b)).Split('\0')[0]);
            return 1;
        }
    }
}
