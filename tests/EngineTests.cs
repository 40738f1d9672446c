/*
 * Tests the engine with xUnit facts, mostly on small synthetic videos packed in memory. Helpers
 * build zero-terminated sbyte text, turn one-digit frame strings into marked pixels and longer
 * ones into raw bytes, and read back a frame image, the recognized number and the per-camera
 * results of GetRecUniq. Each fact creates its own engines, drives them through the class and, by
 * casting, the older RailwayDispInterfaceCOM, and checks results, frame positions, queued events
 * or the COMException a failing call throws.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using RailwayDispLibrary;
using Xunit;

public class EngineTests {
    /// <summary>
    /// They differ only in the last digit; recognition scores Valid at accuracy 1 and WrongCheck at
    /// 0.5.
    /// </summary>
    const string Valid = "56781230", WrongCheck = "56781234";

    static sbyte[] Text(string s) { return Array.ConvertAll(Encoding.ASCII.GetBytes(s + "\0"), b => (sbyte)b); }

    /// <summary>
    /// Keeps text up to the first zero, or the whole array if there is none.
    /// </summary>
    static string Read(sbyte[] text) { return new string(Array.ConvertAll(text, b => (char)b)).Split('\0')[0]; }

    // A frame a string: its bytes, or for one digit d a column of pixels at x = d in rows 1 and 2.
    static RailwayDispExClass Open(int w, int h, params string[] frames) {
        // Frames sit back to back, w * h pixels of 3 bytes each, all zero to start.
        var data = new byte[w * h * 3 * frames.Length];
        // For digit d in frame i, (i * w * h + w + d) * 3 is the first byte of pixel (d, 1): with
        // w = 6, d = 1, i = 0 that is byte 21, and byte 39 for row 2. Longer strings are copied
        // from the frame's start; an empty one leaves the frame blank.
        for (int i = 0; i < frames.Length; i++)
            if (frames[i].Length == 1) data[(i * w * h + w + frames[i][0] - '0') * 3] = data[(i * w * h + 2 * w + frames[i][0] - '0') * 3] = 9;
            else Encoding.ASCII.GetBytes(frames[i]).CopyTo(data, i * w * h * 3);
        var engine = new RailwayDispExClass();
        // Height goes before width, both cast to short.
        engine.OpenMemoryStream(ref data[0], (short)h, (short)w, (uint)frames.Length, 0, IntPtr.Zero);
        return engine;
    }

    static byte[] Image(RailwayDispExClass engine) {
        // Images over 4096 bytes make the call throw; size receives the bytes written and the
        // array is trimmed to it.
        var buffer = new byte[4096];
        uint size = 0;
        engine.GetFrameImage(ref buffer[0], (uint)buffer.Length, 90, ref size, 0);
        Array.Resize(ref buffer, (int)size);
        return buffer;
    }

    static string Number(RailwayDispExClass engine) {
        var text = new sbyte[16];
        // type starts at -1 and is prefixed to the text, so a recognized number reads as "1" plus
        // its digits and no number as "0".
        short type = -1;
        engine.GetRecNumberStr(ref text[0], ref type);
        return type + Read(text);
    }

    static _CAMERA_REC_RESULT[] Cameras(RailwayDispExClass engine, out _UNION_REC_RESULT union) {
        var gru = new _GETRECUNIQ();
        engine.GetRecUniq(ref gru);
        union = gru.unionRecResult;
        // The camera results form an unmanaged array; element i is read at i times the marshaled
        // structure size.
        var cameras = new _CAMERA_REC_RESULT[gru.cameraRecResultsSize];
        for (int i = 0; i < cameras.Length; i++)
            cameras[i] = Marshal.PtrToStructure<_CAMERA_REC_RESULT>(gru.cameraRecResults + i * Marshal.SizeOf<_CAMERA_REC_RESULT>());
        return cameras;
    }

    [Fact]
    public void CreatesTheEngineBothWaysAndReachesTheOlderInterface() {
        RailwayDispEx coclass = new RailwayDispEx();
        var engine = new RailwayDispExClass();
        short id = 5, read = 0;
        ((RailwayDispInterfaceCOM)engine).SetWagonID(ref id);
        engine.GetWagonID(ref read);
        // The separate coclass keeps its own ID, so this sets id to 0 while read holds the 5 set
        // through the older interface.
        coclass.GetWagonID(ref id);
        Assert.Equal(new[] { 5, 0 }, new int[] { read, id });
    }

    [Fact]
    public void SettingsComeBackWholeAndLoadFromAFileAgainAfterItChanged() {
        var engine = new RailwayDispExClass();
        var set = new _Settings { BlockWidthSize = 7, BlockAR = 1.5f, BMatchThreshold = 42, BoardImageFileName = new sbyte[256] };
        engine.LoadSettings(ref set);
        var ini = Path.GetTempFileName();
        File.WriteAllText(ini, "[Engine]\nFrameHeight=480\nAccur_Thresh=0.75\nBoardImageFileName=board.png\n");
        // A file changes only the keys it names; the block values set above survive.
        engine.LoadSettingsFromFile(ref Text(ini)[0]);
        engine.GetCurrentSettings(ref set);
        Assert.Equal(new object[] { (short)7, 1.5f, (short)42, (short)480, 0.75f, "board.png" },
            new object[] { set.BlockWidthSize, set.BlockAR, set.BMatchThreshold, set.FrameHeight, set.Accur_Thresh, Read(set.BoardImageFileName) });
        // LoadCurrentSettings rereads the last loaded file, here rewritten with CRLF and no
        // section header.
        File.WriteAllText(ini, "FrameHeight=240\r\n");
        engine.LoadCurrentSettings();
        engine.GetCurrentSettings(ref set);
        Assert.Equal(240, set.FrameHeight);
    }

    [Fact]
    public void AFailedCallThrowsAndTellsWhyUnlessErrorsAreSilenced() {
        var engine = new RailwayDispExClass();
        // With no file loaded yet, rereading fails.
        Assert.Throws<COMException>(() => engine.LoadCurrentSettings());
        var missing = Path.Combine(Path.GetTempPath(), "missing.ini");
        Assert.Throws<COMException>(() => engine.LoadSettingsFromFile(ref Text(missing)[0]));
        var message = new sbyte[1024];
        engine.GetLastError(ref message[0]);
        Assert.Contains(missing, Read(message));
        // After SetErrorMode(1) the same failing load returns without throwing.
        engine.SetErrorMode(1);
        engine.LoadSettingsFromFile(ref Text(missing)[0]);
    }

    [Fact]
    public void AVideoFileOpensAndStepsWithinItsFrames() {
        var engine = new RailwayDispExClass();
        var older = (RailwayDispInterfaceCOM)engine;
        var video = Path.GetTempFileName();
        // A binary PPM header for 4 by 2 pixels plus 4 * 2 * 3 = 24 zero bytes; three copies make
        // three frames.
        var frame = "P6\n4 2\n255\n" + new string('\0', 24);
        File.WriteAllText(video, frame + frame + frame);
        engine.OpenStream(ref Text(video)[0], 0, IntPtr.Zero);
        short height = 0, width = 0, channels = 0;
        uint current = 0, two = 2;
        engine.GetSourceFrameInfo(ref height, ref width, ref channels);
        older.IncCurrFrame();
        // QueryFrame moves from frame 1 to 2, the last, so incrementing throws; the decrement
        // leaves frame 1.
        older.QueryFrame();
        Assert.Throws<COMException>(() => older.IncCurrFrame());
        older.DecCurrFrame();
        engine.GetCurrentFrame(ref current);
        Assert.Equal(new[] { 2, 4, 3, 1 }, new int[] { height, width, channels, (int)current });
        // RewindF returns to frame 0, below which decrementing throws; SetCurrentFrame jumps to
        // the last frame.
        older.RewindF();
        Assert.Throws<COMException>(() => older.DecCurrFrame());
        older.SetCurrentFrame(ref two);
        Assert.Throws<COMException>(() => older.IncCurrFrame());
    }

    [Fact]
    public void AnalysisFindsTheBoardZoneTheSignalAndTheSpeed() {
        // Frame 0 marks column 1, frame 1 column 4, each in rows 1 and 2; frame 2 is blank.
        var engine = Open(6, 4, "1", "4", "");
        engine.SetProcessMode(10, 0, IntPtr.Zero);
        engine.AnalyseFrame(0);
        ((RailwayDispInterfaceCOM)engine).Next();
        short x = 0, y = 0, width = 0, height = 0;
        float ratio = 0, speed = 0;
        int signal = 0, noSignal = 0;
        engine.GetFindedBoardZone(ref x, ref y, ref width, ref height, ref ratio);
        engine.GetTrainSpeed(ref speed);
        engine.IsSignalDetected(ref signal, ref noSignal);
        // The zone is frame 1's mark at (4, 1), 1 wide and 2 high, so ratio 1 / 2; the mark moved
        // 3 columns and the speed read is 30.
        Assert.Equal(new object[] { 4, 1, 1, 2, 0.5f, 30f, 1, 0 }, new object[] { (int)x, (int)y, (int)width, (int)height, ratio, speed, signal, noSignal });
        ((RailwayDispInterfaceCOM)engine).Next();
        engine.IsSignalDetected(ref signal, ref noSignal);
        Assert.Equal(new[] { 0, 1 }, new[] { signal, noSignal });
    }

    [Fact]
    public void FramesComeOutAsImagesFilesAndVideo() {
        var engine = Open(2, 3, "1", "0");
        var image = Image(engine);
        // A binary PPM whose 11-byte header gives width 2, height 3.
        Assert.Equal("P6\n2 3\n255\n", Encoding.ASCII.GetString(image, 0, 11));
        var small = new byte[10];
        uint needed = 0;
        // The too-small buffer throws but still reports the full size needed.
        Assert.Throws<COMException>(() => engine.GetFrameImage(ref small[0], 10, 90, ref needed, 0));
        Assert.Equal((uint)image.Length, needed);
        var still = Path.GetTempFileName();
        engine.SaveFrame(ref Text(still)[0], 0);
        Assert.Equal(image, File.ReadAllBytes(still));
        engine.CreateVideoWriter(ref Text(still)[0], ref Text("MJPG")[0], 25, 3, 2, 90, 0, out IntPtr writer);
        engine.WriteFrame(writer);
        // PushFrameMem moves to frame 1, so the video gets frames 0 and 1.
        engine.PushFrameMem();
        engine.WriteFrame(writer);
        engine.ReleaseVideoWriter(writer);
        var reread = new RailwayDispExClass();
        reread.OpenStream(ref Text(still)[0], 0, IntPtr.Zero);
        reread.PushFrameMem();
        // One PushFrameMem on the reopened video reaches its second frame, matching the engine's
        // current frame rather than the first.
        Assert.Equal(Image(engine), Image(reread));
        Assert.NotEqual(image, Image(reread));
    }

    [Fact]
    public void NumbersAreRecognizedWithTheirCheckDigitAccuracy() {
        // Frame 0 is 48 bytes: two junk characters, the number, a trailing 9.
        var engine = Open(8, 2, "x " + Valid + "9", WrongCheck, "");
        var older = (RailwayDispInterfaceCOM)engine;
        uint number = 0;
        float valid = 0, wrong = 0;
        engine.RecognizeFrame();
        older.GetRecNumber(ref number);
        engine.GetRecAccuracy(ref valid);
        Assert.Equal("1" + Valid, Number(engine));
        // Next reaches frame 1 and its accuracy is read without another RecognizeFrame.
        older.Next();
        engine.GetRecAccuracy(ref wrong);
        Assert.Equal(new object[] { 56781230u, 1f, 0.5f }, new object[] { number, valid, wrong });
        // Every other setting is zero; at threshold 0.6 WrongCheck's 0.5 on frame 1 is rejected
        // and blank frame 2 gives nothing.
        var set = new _Settings { Accur_Thresh = 0.6f, BoardImageFileName = new sbyte[256] };
        engine.LoadSettings(ref set);
        engine.RecognizeFrame();
        Assert.Equal("0", Number(engine));
        older.Next();
        Assert.Equal("0", Number(engine));
    }

    [Fact]
    public void ANewWagonMovesTheIdOnAndForgetsTheResults() {
        var engine = Open(8, 1, Valid);
        var older = (RailwayDispInterfaceCOM)engine;
        short id = 7;
        older.SetWagonID(ref id);
        engine.RecognizeFrame();
        // The ID moves from 7 to 8 and the camera's count and wagon's number are cleared.
        older.NewWagonHandler();
        var camera = Cameras(engine, out var union)[0];
        Assert.Equal(new object[] { (short)8, (short)0, "" }, new object[] { union.wagonID, camera.numberCount, Marshal.PtrToStringAnsi(union.sNumber) });
    }

    [Fact]
    public void GetRecUniqGathersTheWagonAndTheNearestListedNumber() {
        var engine = Open(8, 1, "", Valid, Valid, "");
        var older = (RailwayDispInterfaceCOM)engine;
        // Entries are split here by a comma with a space and by a semicolon.
        older.SetWagonNumberList(ref Text("56781999, 56789123;11111111")[0]);
        // PushFrameMem moves to frame 1, whose image is kept to compare with the best frame.
        engine.PushFrameMem();
        var best = Image(engine);
        engine.RecognizeFrame();
        // Frames 1 to 3 are processed, giving a run from 1 to 2 with two sightings, best on frame
        // 1.
        older.Next();
        older.Next();
        var camera = Cameras(engine, out var union)[0];
        var image = new byte[camera.imgLen];
        Marshal.Copy(camera.imgBuf, image, 0, image.Length);
        var digits = new float[8];
        Marshal.Copy(union.digsAcc, digits, 0, 8);
        var listed = Marshal.PtrToStructure<_ResListNumber>(union.ListNumber);
        var bestCamera = Marshal.PtrToStructure<_CAMERA_REC_RESULT>(union.bestFrameCamera);
        Assert.Equal(new object[] { Valid, 1, 2, 2, 1, best, 1f, "56789123", 4, 2, Valid },
            new object[] { Marshal.PtrToStringAnsi(camera.sNumber), camera.begFrame, camera.endFrame, (int)camera.numberCount, camera.bestNumberFrame, image,
                digits[7], Read(listed.ListNumber), (int)listed.DiffDist, (int)listed.LevDistance, Marshal.PtrToStringAnsi(bestCamera.sNumber) });
        older.ClearWagonNumberList();
        Cameras(engine, out union);
        // With the list cleared, ListNumber is a null pointer.
        Assert.Equal(IntPtr.Zero, union.ListNumber);
    }

    [Fact]
    public void ASlaveCameraShowsInTheMastersResultsUntilDeleted() {
        var master = Open(8, 1, WrongCheck, Valid);
        var older = (RailwayDispInterfaceCOM)master;
        var slave = Open(8, 1, Valid);
        master.AddSlave(slave);
        master.RecognizeFrame();
        var cameras = Cameras(master, out var union);
        // Master frame 0 holds WrongCheck and the slave's Valid, so the wagon number and accuracy
        // 1 come from camera index 1.
        Assert.Equal(new object[] { 2, 1, Valid, 1f }, new object[] { cameras.Length, cameras[1].cameraIndex, Marshal.PtrToStringAnsi(union.sNumber), union.accuracy });
        older.Next();
        Cameras(master, out union);
        // After Next the master sees Valid too, yet the best frame stays with the slave.
        Assert.Equal(1, Marshal.PtrToStructure<_CAMERA_REC_RESULT>(union.bestFrameCamera).cameraIndex);
        master.DeleteSlave(slave);
        Assert.Single(Cameras(master, out union));
        // Deleting a slave no longer attached throws.
        Assert.Throws<COMException>(() => master.DeleteSlave(slave));
        older.AddSlave((RailwayDispInterfaceCOM)slave);
        // A slave added through the older interface is removed by ClearSlaveList.
        older.ClearSlaveList();
        Assert.Single(Cameras(master, out union));
    }

    [Fact]
    public void ARunPushesEachNewNumberThenItsEndAndStopEndsItEarly() {
        var engine = Open(8, 1, Valid, Valid, "", WrongCheck);
        engine.Start();
        engine.WaitForCompletion();
        var seen = "";
        for (uint type = 1; type != 0; ) {
            engine.QueryEvent(out type, out IntPtr data);
            seen += type + (type == 1 ? Marshal.PtrToStringAnsi(data) : "") + " ";
        }
        // Two consecutive Valid frames yield one type 1 event, WrongCheck after the blank frame
        // another; type 2 ends the run and 0 marks the empty queue.
        Assert.Equal("1" + Valid + " 1" + WrongCheck + " 2 0 ", seen);
        // Splitting 399 spaces gives 400 empty strings: 400 blank frames, numbered 0 to 399.
        var longRun = Open(200, 200, new string(' ', 399).Split(' '));
        uint frame = 0;
        longRun.Start();
        longRun.Stop();
        longRun.GetCurrentFrame(ref frame);
        // Stopping straight after Start leaves the current frame short of the last; a second run
        // reaches 399.
        Assert.True(frame < 399);
        longRun.Start();
        longRun.WaitForCompletion();
        longRun.GetCurrentFrame(ref frame);
        Assert.Equal(399u, frame);
    }

    [Fact]
    public void PushedEventsComeBackOldestFirstThenNone() {
        var engine = new RailwayDispExClass();
        engine.PushEvent(7, new IntPtr(1234));
        engine.PushEvent(8, IntPtr.Zero);
        engine.QueryEvent(out uint type, out IntPtr data);
        engine.QueryEvent(out uint second, out IntPtr empty);
        engine.QueryEvent(out uint none, out empty);
        // Events come back in push order with their data pointers; an empty queue gives type 0 and
        // a zero pointer.
        Assert.Equal(new object[] { 7u, new IntPtr(1234), 8u, 0u, IntPtr.Zero }, new object[] { type, data, second, none, empty });
    }

    [Fact]
    public void AWindowShownClosesOnce() {
        var engine = new RailwayDispExClass();
        uint hWnd = 0;
        engine.ShowWindow(ref Text("view")[0], 10, 20);
        ((RailwayDispInterfaceCOM)engine).ShowWindowOwn(IntPtr.Zero, ref Text("own")[0], 0);
        engine.ShowWindowOwn(ref hWnd, ref Text("own2")[0], 0);
        engine.CloseWindow(ref Text("view")[0]);
        engine.CloseWindow(ref Text("own")[0]);
        // Windows are closed by name, so closing view a second time throws.
        Assert.Throws<COMException>(() => engine.CloseWindow(ref Text("view")[0]));
    }
}
