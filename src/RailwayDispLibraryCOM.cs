/*
 * Declares the managed view of a native COM engine: two vtable interfaces, a creatable class, and
 * the structs their methods read and fill. A caller creates the object with new RailwayDispEx(),
 * which yields a RailwayDispExClass, and each call then crosses into native code through an
 * interface slot fixed by declaration order. Strings and byte buffers go as a ref to the first
 * array element, so only an address crosses and any length must travel as a separate argument. The
 * structs are sequential with Pack=4 and must match the native layout byte for byte. The class has
 * no managed fields, so any state kept between calls lives in the native object.
 */
namespace RailwayDispLibrary {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Calls through a ComImport IUnknown interface use the vtable slot given by declaration order,
    /// after QueryInterface, AddRef and Release in slots 0 to 2. Here AddSlave is slot 3,
    /// AnalyseFrame slot 4 and CloseStream slot 7, while in IRailwayDispEx CloseStream is slot 5,
    /// so the two interfaces cannot stand in for each other. Inserting, removing or reordering a
    /// member shifts every later slot. Casting an object to this type makes the runtime call
    /// QueryInterface with this GUID, and a refusal surfaces as InvalidCastException.
    /// </summary>
    [GuidAttribute("9B76DDB2-68C0-44A5-A1DC-C1DDDD3082D6")]
    [ComImport]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface RailwayDispInterfaceCOM {

        /// <summary>
        /// The slave is marshaled as a pointer to this same interface, so the object passed in must
        /// answer QueryInterface for this GUID; DeleteSlave takes the same type.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void AddSlave([In] [MarshalAs(UnmanagedType.Interface)] RailwayDispInterfaceCOM slavePtr);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void AnalyseFrame([In] uint mode);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void ClearSlaveList();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void ClearWagonNumberList();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void CloseStream();

        /// <summary>
        /// Pass ref arr[0] of an sbyte array: only the address of that element crosses, no length
        /// goes with it, and the array is pinned just for the call. Every ref sbyte parameter in
        /// this file works the same way.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void CloseWindow([In] ref sbyte name);

        /// <summary>
        /// Height comes before width here, as in OpenMemoryStream, and both are short, so neither
        /// can exceed 32767. The IntPtr written to writerID is the value WriteFrame and
        /// ReleaseVideoWriter take.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void CreateVideoWriter([In] ref sbyte fileName, [In] ref sbyte fourcc, [In] double fps, [In] short height, [In] short width, [In] int quality, [In] short mode, out IntPtr writerID);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void DecCurrFrame();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void DeleteSlave([In] [MarshalAs(UnmanagedType.Interface)] RailwayDispInterfaceCOM slavePtr);

        /// <summary>
        /// uint is blittable, so the marshaler passes the caller's variable by address; whatever
        /// the native side stores there is what the caller reads after the call.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetCurrentFrame([In] [Out] ref uint currFrame);

        /// <summary>
        /// _Settings holds a ByValArray field and so is not blittable: the marshaler copies the
        /// whole struct into a native buffer, makes the call, then copies it back because of [In]
        /// and [Out].
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetCurrentSettings([In] [Out] ref _Settings set);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetFindedBoardZone([In] [Out] ref short x, [In] [Out] ref short y, [In] [Out] ref short width, [In] [Out] ref short height, [In] [Out] ref float ratio);

        /// <summary>
        /// bufferSize is the only length the native side receives, since ref buffer[0] carries
        /// none; pass (uint)buffer.Length for the same array. compSize is both sent and written
        /// back through the caller's variable.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetFrameImage([In] [Out] ref byte buffer, [In] uint bufferSize, [In] short quality, [In] [Out] ref uint compSize, [In] uint mode);

        /// <summary>
        /// No buffer length is passed, so nothing in this call tells the native side how large
        /// errMsg is; the caller's array must be large enough for any message written into it.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetLastError([In] [Out] ref sbyte errMsg);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetRecAccuracy([In] [Out] ref float accuracy);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetRecNumber([In] [Out] ref uint recNumber);

        /// <summary>
        /// Both the number buffer and type are written back in place; like GetLastError, the
        /// buffer's size does not travel with the call.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetRecNumberStr([In] [Out] ref sbyte sNumber, [In] [Out] ref short type);

        /// <summary>
        /// _GETRECUNIQ and the struct nested in it contain only numbers and IntPtr fields, so it is
        /// blittable and passed by address; the pointers inside come back as raw addresses, and the
        /// memory they point to is not copied.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetRecUniq([In] [Out] ref _GETRECUNIQ gru);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetSourceFrameInfo([In] [Out] ref short height, [In] [Out] ref short width, [In] [Out] ref short channels);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetTrainSpeed([In] [Out] ref float speedV);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetWagonID([In] [Out] ref short wagonID);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void IncCurrFrame();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void IsSignalDetected([In] [Out] ref int checkResult, [In] [Out] ref int noSignalFrames);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void LoadCurrentSettings();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void LoadSettings([In] ref _Settings set);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void LoadSettingsFromFile([In] ref sbyte iniFileName);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void NewWagonHandler();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void Next();

        /// <summary>
        /// The array is pinned only while this call runs. If the native side keeps reading the
        /// buffer after it returns, the caller must keep it pinned itself, for example with a
        /// pinned GCHandle. maxLength is the only size information sent for it.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void OpenMemoryStream([In] ref byte buffer, [In] short height, [In] short width, [In] uint maxLength, [In] uint mode, [In] IntPtr boardInputsCfg);

        /// <summary>
        /// boardInputsCfg is a raw pointer passed as is; the marshaler neither reads nor copies
        /// what it points to.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void OpenStream([In] ref sbyte fileName, [In] uint mode, [In] IntPtr boardInputsCfg);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void QueryFrame();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void RecognizeFrame();

        /// <summary>
        /// Takes the same IntPtr that CreateVideoWriter wrote to writerID.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void ReleaseVideoWriter([In] IntPtr writerID);


        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void RewindF();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void SaveFrame([In] ref sbyte fileName, [In] short mode);

        /// <summary>
        /// [In] ref passes the address of value as input; unlike GetCurrentFrame, it is not
        /// declared to come back.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void SetCurrentFrame([In] ref uint value);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void SetErrorMode([In] uint errMode);

        /// <summary>
        /// fps is float here but double in CreateVideoWriter, so a double variable needs an
        /// explicit cast for this call; scanParams is passed as a bare address.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void SetProcessMode([In] float fps, [In] uint mode, [In] IntPtr scanParams);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void SetWagonID([In] ref short val);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void SetWagonNumberList([In] ref sbyte numberList);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void ShowWindow([In] ref sbyte name, [In] short x, [In] short y);

        /// <summary>
        /// The window handle goes by value as an IntPtr here, while IRailwayDispEx.ShowWindowOwn
        /// takes it as the address of a uint.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void ShowWindowOwn([In] IntPtr hWnd, [In] ref sbyte name, [In] uint mode);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void WriteFrame([In] IntPtr writerID);
    }

    /// <summary>
    /// Fields sit at offsets 0, 4, 6 and 8 with no padding, so the struct is 16 bytes, the same
    /// field layout as the Windows GUID structure; Data4 is an inline block of eight bytes, not a
    /// pointer.
    /// </summary>
    [StructLayoutAttribute(LayoutKind.Sequential, Pack=4)]
    public struct __MIDL___MIDL_itf_RailwayDispInterfaceCOM2_0005_0001 {
        
        /// unsigned long
        public uint Data1;
        
        /// unsigned short
        public ushort Data2;
        
        /// unsigned short
        public ushort Data3;
        
        /// unsigned char[8]
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst=8, ArraySubType=(UnmanagedType)80)]
        public byte[] Data4;
    }

    /// <summary>
    /// Field order and types must stay as they are, since the native side reads this block by
    /// offset. With Pack=4, FrameWidth is at 0, FrameHeight at 2 and BlockWidthSize at 4, then two
    /// padding bytes put BlockAR at 8 and MinDigitWidth at 12. BoardImageFileName is 256 sbytes
    /// inline at the end; when the struct comes back from native code, the marshaler allocates that
    /// array with exactly 256 elements.
    /// </summary>
    [StructLayoutAttribute(LayoutKind.Sequential, Pack=4)]
    public struct _Settings {
        
        /// short
        public short FrameWidth;
        
        /// short
        public short FrameHeight;
        
        /// short
        public short BlockWidthSize;
        
        /// float
        public float BlockAR;
        
        /// short
        public short MinDigitWidth;
        
        /// short
        public short MaxDigitWidth;
        
        /// short
        public short MinDigitHeight;
        
        /// short
        public short MaxDigitHeight;
        
        /// short
        public short CropLeftX;
        
        /// short
        public short CropTopY;
        
        /// short
        public short CropWidth;
        
        /// short
        public short CropHeight;
        
        /// short
        public short ResizeWidth;
        
        /// short
        public short ResizeHeight;
        
        /// short
        public short NetTemplateSize;
        
        /// float
        public float Accur_Thresh;
        
        /// float
        public float RotateAngle;
        
        /// float
        public float fx;
        
        /// float
        public float fy;
        
        /// float
        public float cx;
        
        /// float
        public float cy;
        
        /// short
        public short c_width;
        
        /// short
        public short c_height;
        
        /// float
        public float k1;
        
        /// float
        public float k2;
        
        /// float
        public float p1;
        
        /// float
        public float p2;
        
        /// short
        public short MLeftX;
        
        /// short
        public short MTopY;
        
        /// short
        public short MWidth;
        
        /// short
        public short MHeight;
        
        /// short
        public short BLeftX;
        
        /// short
        public short BTopY;
        
        /// short
        public short BWidth;
        
        /// short
        public short BHeight;
        
        /// short
        public short BColWidth;
        
        /// short
        public short BMatchThreshold;

        /// char[256]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256, ArraySubType = (UnmanagedType)80)]
        public sbyte[] BoardImageFileName;
    }

    /// <summary>
    /// ComConversionLoss marks that the import could not express some of the native type's
    /// information, which is why the pointer fields below are plain IntPtr. Pack=4 caps pointer
    /// alignment at 4, so on a 64-bit process sNumber takes bytes 0 to 7 and accuracy starts at 8,
    /// against 4 on a 32-bit process.
    /// </summary>
    [ComConversionLoss()]
    [StructLayoutAttribute(LayoutKind.Sequential, Pack=4)]
    public struct _CAMERA_REC_RESULT {
        
        /// <summary>
        /// The marshaler copies only this address; reading the data behind it takes Marshal calls
        /// on the IntPtr.
        /// </summary>
        [ComConversionLoss()]
        public System.IntPtr sNumber;
        
        /// float
        public float accuracy;
        
        /// short
        public short typeOfRecord;
        
        /// int
        public int begFrame;
        
        /// int
        public int endFrame;
        
        /// short
        public short numberCount;
        
        /// <summary>
        /// The pointer carries no length of its own; bufSize and imgLen are the size fields the
        /// struct holds beside it.
        /// </summary>
        [ComConversionLoss()]
        public System.IntPtr imgBuf;
        
        /// unsigned int
        public uint bufSize;
        
        /// unsigned int
        public uint imgLen;
        
        /// int
        public int bestNumberFrame;

        /// int
        public int cameraIndex;
    }

    /// <summary>
    /// wagonID takes bytes 0 and 1, then two padding bytes put sNumber at offset 4 on both 32-bit
    /// and 64-bit processes, because Pack=4 limits its alignment. typeOfRecord then starts at 8 on
    /// 32-bit and at 12 on 64-bit, so the struct's size depends on the process bitness.
    /// </summary>
    [ComConversionLoss()]
    [StructLayoutAttribute(LayoutKind.Sequential, Pack=4)]
    public struct _UNION_REC_RESULT {
        
        /// short
        public short wagonID;
        
        /// <summary>
        /// Only the address is copied; the native data behind it stays where it is.
        /// </summary>
        [ComConversionLoss()]
        public System.IntPtr sNumber;
        
        /// short
        public short typeOfRecord;
        
        /// float
        public float accuracy;

        /// <summary>
        /// digsAcc, ListNumber and bestFrameCamera are raw addresses with no count field beside
        /// them in this struct.
        /// </summary>
        [ComConversionLoss()]
        public System.IntPtr digsAcc;
        
        [ComConversionLoss()]
        public System.IntPtr ListNumber;
        
        /// int
        public int wagonDir;
        
        [ComConversionLoss()]
        public System.IntPtr bestFrameCamera;
    }

    /// <summary>
    /// Layout under Pack=4: ListNumber fills bytes 0 to 8, one padding byte puts DiffDist at 10 and
    /// LevDistance at 12, and two more put type at 16, for 20 bytes in all. The array makes the
    /// struct non-blittable, so reading one from an IntPtr needs Marshal.PtrToStructure.
    /// </summary>
    [StructLayoutAttribute(LayoutKind.Sequential, Pack=4)]
    public struct _ResListNumber {
        
        /// char[9]
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst=9, ArraySubType=(UnmanagedType)80)]
        public sbyte[] ListNumber;
        
        /// unsigned short
        public ushort DiffDist;
        
        /// unsigned short
        public ushort LevDistance;
        
        /// unsigned int
        public uint type;

    }

    /// <summary>
    /// unionRecResult is embedded inline, not pointed to, so its fields are part of this struct's
    /// layout and come back with it from GetRecUniq.
    /// </summary>
    [ComConversionLoss()]
    [StructLayoutAttribute(LayoutKind.Sequential, Pack=4)]
    public struct _GETRECUNIQ {
        
        /// <summary>
        /// The address carries no length; cameraRecResultsSize is the count the struct keeps beside
        /// it.
        /// </summary>
        [ComConversionLoss()]
        public System.IntPtr cameraRecResults;
        
        /// unsigned int
        public uint cameraRecResultsSize;
        
        /// _UNION_REC_RESULT
        public _UNION_REC_RESULT unionRecResult;
        
        /// unsigned int
        public uint mode;
    }

    /// <summary>
    /// A ComImport class: new creates the native object through COM, and each extern InternalCall
    /// method is routed to that object through the interface it implements, so the class holds no
    /// logic. The ComSourceInterfaces string lists interface names separated by a null character
    /// and ends the list with a second one.
    /// </summary>
    [ComImportAttribute()]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [GuidAttribute("BC72B1BF-53A5-4AE9-AAFC-D31E78B619EF")]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FCanCreate)]
    [ComSourceInterfaces("RailwayDispLibrary.IRailwayDispExEvents\0\0")]
    public class RailwayDispExClass : IRailwayDispEx, RailwayDispEx, IRailwayDispExEvents_Event {
        
        /// <summary>
        /// RailwayDispEx has the same GUID as IRailwayDispEx, so the slave is passed as a pointer
        /// to that interface, not to RailwayDispInterfaceCOM.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void AddSlave([In] [MarshalAs(UnmanagedType.Interface)] RailwayDispEx slavePtr);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void AnalyseFrame([In] uint mode);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void CloseStream();
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void CloseWindow([In] ref sbyte name);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void CreateVideoWriter([In] ref sbyte fileName, [In] ref sbyte fourcc, [In] double fps, [In] short height, [In] short width, [In] int quality, [In] short mode, out IntPtr writerID);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void DeleteSlave([In] [MarshalAs(UnmanagedType.Interface)] RailwayDispEx slavePtr);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void GetCurrentFrame([In] [Out] ref uint currFrame);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void GetCurrentSettings([In] [Out] ref _Settings set);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void GetFindedBoardZone([In] [Out] ref short x, [In] [Out] ref short y, [In] [Out] ref short width, [In] [Out] ref short height, [In] [Out] ref float ratio);
        
        /// <summary>
        /// Same buffer rule as GetFrameImage in RailwayDispInterfaceCOM: pass ref buffer[0]
        /// together with that array's real length.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void GetFrameImage([In] [Out] ref byte buffer, [In] uint bufferSize, [In] short quality, [In] [Out] ref uint compSize, [In] uint mode);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void GetLastError([In] [Out] ref sbyte errMsg);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void GetRecAccuracy([In] [Out] ref float accuracy);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void GetRecNumberStr([In] [Out] ref sbyte sNumber, [In] [Out] ref short type);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void GetRecUniq([In] [Out] ref _GETRECUNIQ gru);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void GetSourceFrameInfo([In] [Out] ref short height, [In] [Out] ref short width, [In] [Out] ref short channels);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void GetTrainSpeed([In] [Out] ref float speedV);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void GetWagonID([In] [Out] ref short wagonID);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void IsSignalDetected([In] [Out] ref int checkResult, [In] [Out] ref int noSignalFrames);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void LoadCurrentSettings();
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void LoadSettings([In] ref _Settings set);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void LoadSettingsFromFile([In] ref sbyte iniFileName);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void OpenMemoryStream([In] ref byte buffer, [In] short height, [In] short width, [In] uint maxLength, [In] uint mode, [In] IntPtr boardInputsCfg);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void OpenStream([In] ref sbyte fileName, [In] uint mode, [In] IntPtr boardInputsCfg);
        
        /// <summary>
        /// eventValue is sent as a bare address; whatever it points to stays in the caller's memory
        /// and is not copied.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void PushEvent([In] uint eventType, [In] IntPtr eventValue);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void PushFrameMem();
        
        /// <summary>
        /// Both values are written by the native side; eventData comes back as a raw address that
        /// the marshaler does not follow.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void QueryEvent(out uint eventType, out IntPtr eventData);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void RecognizeFrame();
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void ReleaseVideoWriter([In] IntPtr writerID);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void SaveFrame([In] ref sbyte fileName, [In] short mode);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void SetErrorMode([In] uint errMode);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void SetProcessMode([In] float fps, [In] uint mode, [In] IntPtr scanParams);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void ShowWindow([In] ref sbyte name, [In] short x, [In] short y);
        
        /// <summary>
        /// The handle crosses as the address of a 32-bit uint variable, not by value, so a handle
        /// held in an IntPtr must first be stored in a uint local that is then passed by ref.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void ShowWindowOwn([In] ref uint hWnd, [In] ref sbyte name, [In] uint mode);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void Start();
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void Stop();
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void WaitForCompletion();
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern void WriteFrame([In] IntPtr writerID);
    }

    /// <summary>
    /// The engine's own interface: the members of RailwayDispExClass in the class's order, which is
    /// the vtable order.
    /// </summary>
    [GuidAttribute("1FDB7A3E-0289-4A1A-9A2C-6D5135E0A87F")]
    [ComImport]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IRailwayDispEx {

        /// <summary>
        /// IRailwayDispEx has 37 methods, which fill vtable slots 3 to 39, from AddSlave at 3 to
        /// WriteFrame at 39.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void AddSlave([In] [MarshalAs(UnmanagedType.Interface)] RailwayDispEx slavePtr);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void AnalyseFrame([In] uint mode);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void CloseStream();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void CloseWindow([In] ref sbyte name);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void CreateVideoWriter([In] ref sbyte fileName, [In] ref sbyte fourcc, [In] double fps, [In] short height, [In] short width, [In] int quality, [In] short mode, out IntPtr writerID);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void DeleteSlave([In] [MarshalAs(UnmanagedType.Interface)] RailwayDispEx slavePtr);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetCurrentFrame([In] [Out] ref uint currFrame);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetCurrentSettings([In] [Out] ref _Settings set);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetFindedBoardZone([In] [Out] ref short x, [In] [Out] ref short y, [In] [Out] ref short width, [In] [Out] ref short height, [In] [Out] ref float ratio);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetFrameImage([In] [Out] ref byte buffer, [In] uint bufferSize, [In] short quality, [In] [Out] ref uint compSize, [In] uint mode);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetLastError([In] [Out] ref sbyte errMsg);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetRecAccuracy([In] [Out] ref float accuracy);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetRecNumberStr([In] [Out] ref sbyte sNumber, [In] [Out] ref short type);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetRecUniq([In] [Out] ref _GETRECUNIQ gru);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetSourceFrameInfo([In] [Out] ref short height, [In] [Out] ref short width, [In] [Out] ref short channels);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetTrainSpeed([In] [Out] ref float speedV);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void GetWagonID([In] [Out] ref short wagonID);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void IsSignalDetected([In] [Out] ref int checkResult, [In] [Out] ref int noSignalFrames);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void LoadCurrentSettings();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void LoadSettings([In] ref _Settings set);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void LoadSettingsFromFile([In] ref sbyte iniFileName);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void OpenMemoryStream([In] ref byte buffer, [In] short height, [In] short width, [In] uint maxLength, [In] uint mode, [In] IntPtr boardInputsCfg);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void OpenStream([In] ref sbyte fileName, [In] uint mode, [In] IntPtr boardInputsCfg);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void PushEvent([In] uint eventType, [In] IntPtr eventValue);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void PushFrameMem();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void QueryEvent(out uint eventType, out IntPtr eventData);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void RecognizeFrame();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void ReleaseVideoWriter([In] IntPtr writerID);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void SaveFrame([In] ref sbyte fileName, [In] short mode);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void SetErrorMode([In] uint errMode);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void SetProcessMode([In] float fps, [In] uint mode, [In] IntPtr scanParams);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void ShowWindow([In] ref sbyte name, [In] short x, [In] short y);

        /// <summary>
        /// Unlike the IntPtr parameter in RailwayDispInterfaceCOM, the handle here is a ref uint,
        /// so the native side gets a pointer to a 32-bit value.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void ShowWindowOwn([In] ref uint hWnd, [In] ref sbyte name, [In] uint mode);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void Start();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void Stop();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void WaitForCompletion();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void WriteFrame([In] IntPtr writerID);
    }

    /// <summary>
    /// The coclass interface: new RailwayDispEx() creates a RailwayDispExClass.
    /// </summary>
    [GuidAttribute("1FDB7A3E-0289-4A1A-9A2C-6D5135E0A87F")]
    [ComImport]
    [CoClass(typeof(RailwayDispExClass))]
    public interface RailwayDispEx : IRailwayDispEx, IRailwayDispExEvents_Event {
    }

    /// <summary>
    /// The engine declares no events; these two only make the declarations whole.
    /// </summary>
    public interface IRailwayDispExEvents {
    }

    /// <summary>
    /// Both RailwayDispExClass and RailwayDispEx list this interface as a base, so it must exist
    /// for them to compile; being empty, it gives neither of them any members.
    /// </summary>
    public interface IRailwayDispExEvents_Event {
    }
}
