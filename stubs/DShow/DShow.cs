// STAND-IN for the DirectShow wrapper library (namespaces DShow and DShow.Device): only the types and
// members that StarTrek's DirectShowCapture calls. The objects behind them are in Camera.cs.
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DShow
{
    public static class Clsid
    {
        public static readonly Guid FilterGraph = new Guid("e436ebb3-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid CaptureGraphBuilder2 = new Guid("BF87B6E1-8C27-11d0-B3F0-00AA003761C5");
        public static readonly Guid SampleGrabber = new Guid("C1F400A0-3F08-11d3-9F0B-006008039E37");
    }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
        public static readonly Guid Preview = new Guid("fb6c4282-0353-11d1-905f-0000c0cc16ba");
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
        public static readonly Guid Interleaved = new Guid("73766169-0000-0010-8000-00AA00389B71");
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
    }

    public static class MediaSubType
    {
        public static readonly Guid NONE = new Guid("e436eb8e-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid I420 = new Guid("30323449-0000-0010-8000-00AA00389B71");
        public static readonly Guid IYUV = new Guid("56555949-0000-0010-8000-00AA00389B71");
        public static readonly Guid YUYV = new Guid("56595559-0000-0010-8000-00AA00389B71");
        public static readonly Guid DVSD = new Guid("64737664-0000-0010-8000-00AA00389B71");
        public static readonly Guid RGB1 = new Guid("e436eb78-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid RGB4 = new Guid("e436eb79-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid RGB8 = new Guid("e436eb7a-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid RGB565 = new Guid("e436eb7b-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid RGB555 = new Guid("e436eb7c-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid RGB24 = new Guid("e436eb7d-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid RGB32 = new Guid("e436eb7e-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid Avi = new Guid("e436eb88-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid Asf = new Guid("3DB80F90-9412-11d1-ADED-0000F8754B99");
    }

    public static class DsHlp
    {
        public const int OATRUE = -1;
        public const int OAFALSE = 0;
    }

    public enum PinDirection { Input, Output }

    public enum DsEvCode { None = 0, Complete = 1 }

    [StructLayout(LayoutKind.Sequential)]
    public struct DsRECT { public int Left, Top, Right, Bottom; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public DsRECT SrcRect;
        public DsRECT TagRect;
        public int BitRate;
        public int BitErrorRate;
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        [MarshalAs(UnmanagedType.Bool)] public bool fixedSizeSamples;
        [MarshalAs(UnmanagedType.Bool)] public bool temporalCompression;
        public int sampleSize;
        public Guid formatType;
        public IntPtr unkPtr;
        public int formatSize;
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class FilterInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string achName;
        public IntPtr pUnk;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DsCAUUID
    {
        public int cElems;
        public IntPtr pElems;
    }

    [ComImport, Guid("56a8689a-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaSample { }

    [ComImport, Guid("56a86891-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPin
    {
        [PreserveSig] int Disconnect();
        [PreserveSig] int ConnectedTo(out IPin ppPin);
    }

    [ComImport, Guid("56a86895-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBaseFilter
    {
        [PreserveSig] int GetClassID(out Guid pClassID);
        [PreserveSig] int Stop();
        [PreserveSig] int FindPin([MarshalAs(UnmanagedType.LPWStr)] string Id, out IPin ppPin);
        [PreserveSig] int QueryFilterInfo([Out, MarshalAs(UnmanagedType.LPStruct)] FilterInfo pInfo);
    }

    [ComImport, Guid("56a86893-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumFilters
    {
        [PreserveSig] int Next(int cFilters, out IBaseFilter ppFilter, out int pcFetched);
    }

    [ComImport, Guid("56a868a9-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGraphBuilder
    {
        [PreserveSig] int AddFilter(IBaseFilter pFilter, [MarshalAs(UnmanagedType.LPWStr)] string pName);
        [PreserveSig] int EnumFilters(out IEnumFilters ppEnum);
    }

    [ComImport, Guid("56a868b1-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaControl
    {
        [PreserveSig] int Run();
        [PreserveSig] int Stop();
        [PreserveSig] int StopWhenReady();
    }

    [ComImport, Guid("56a868b4-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVideoWindow
    {
        [PreserveSig] int put_WindowStyle(int windowStyle);
        [PreserveSig] int put_Visible(int visible);
        [PreserveSig] int put_Owner(IntPtr owner);
        [PreserveSig] int SetWindowPosition(int left, int top, int width, int height);
    }

    [ComImport, Guid("56a868c0-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaEventEx
    {
        [PreserveSig] int GetEvent(out DsEvCode lEventCode, out int lParam1, out int lParam2, int msTimeout);
        [PreserveSig] int FreeEventParams(DsEvCode lEventCode, int lParam1, int lParam2);
        [PreserveSig] int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData);
    }

    [ComImport, Guid("93E5A4E0-2D50-11d2-ABFA-00A0C9C6E38D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICaptureGraphBuilder2
    {
        [PreserveSig] int SetFiltergraph(IGraphBuilder pfg);
        [PreserveSig] int FindInterface(ref Guid pCategory, ref Guid pType, IBaseFilter pf, ref Guid riid,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppint);
        [PreserveSig] int RenderStream(ref Guid pCategory, ref Guid pType, IBaseFilter pSource,
            IBaseFilter pfCompressor, IBaseFilter pfRenderer);
        [PreserveSig] int FindPin(IBaseFilter pSource, PinDirection pindir, ref Guid pCategory, ref Guid pType,
            [MarshalAs(UnmanagedType.Bool)] bool fUnconnected, int num, out IPin ppPin);
    }

    [ComImport, Guid("0579154A-2B53-4994-B0D0-E773148EFF85"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISampleGrabberCB
    {
        [PreserveSig] int SampleCB(double SampleTime, IMediaSample pSample);
        [PreserveSig] int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    [ComImport, Guid("6B652FFF-11FE-4fce-92AD-0266B5D7C78F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISampleGrabber
    {
        [PreserveSig] int SetOneShot([MarshalAs(UnmanagedType.Bool)] bool OneShot);
        [PreserveSig] int SetMediaType([In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);
        [PreserveSig] int GetConnectedMediaType([Out, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);
        [PreserveSig] int SetBufferSamples([MarshalAs(UnmanagedType.Bool)] bool BufferThem);
        [PreserveSig] int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
    }

    [ComImport, Guid("B196B28B-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISpecifyPropertyPages
    {
        [PreserveSig] int GetPages(out DsCAUUID pPages);
    }

    [ComImport, Guid("C6E13340-30AC-11d0-A18C-00A0C9118956"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMStreamConfig
    {
        [PreserveSig] int SetFormat([In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);
        [PreserveSig] int GetFormat([Out, MarshalAs(UnmanagedType.LPStruct)] out AMMediaType pmt);
    }

    public static class DsUtils
    {
        /// <summary>Registers the stand-in's object factory with the C library; true once it is there.</summary>
        public static bool IsCorrectDirectXVersion()
        {
            return Factory.Register();
        }

        /// <summary>
        /// Only the format block is freed. unkPtr is neither released nor cleared, which the
        /// library's FreeAMMediaType does.
        /// </summary>
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType.formatPtr != IntPtr.Zero) Marshal.FreeCoTaskMem(mediaType.formatPtr);
            mediaType.formatPtr = IntPtr.Zero;
            mediaType.formatSize = 0;
        }

        /// <summary>
        /// Finds the num-th pin of a direction (the stand-in filters name their pins In0, Out0, Out1); a filter
        /// without it gives null and success, so that a caller can go on through the graph.
        /// </summary>
        public static int GetPin(IBaseFilter filter, PinDirection dirrequired, int num, out IPin ppPin)
        {
            IPin pin;
            ppPin = filter.FindPin((dirrequired == PinDirection.Input ? "In" : "Out") + num, out pin) == 0 ? pin : null;
            return 0;
        }

        public static bool ShowTunerPinDialog(ICaptureGraphBuilder2 bld, IBaseFilter flt, IntPtr hwnd, string title)
        {
            return ShowPages(bld, flt, hwnd, title, new Guid("211A8766-03AC-11d1-8D13-00AA00BD8339")); // IAMTVTuner
        }

        public static bool ShowCrossbarDialog(ICaptureGraphBuilder2 bld, IBaseFilter flt, IntPtr hwnd, string title)
        {
            return ShowPages(bld, flt, hwnd, title, new Guid("C6E13380-30AC-11d0-A18C-00A0C9118956")); // IAMCrossbar
        }

        static bool ShowPages(ICaptureGraphBuilder2 bld, IBaseFilter flt, IntPtr hwnd, string title, Guid iid)
        {
            object o;
            Guid cat = PinCategory.Capture;
            Guid med = MediaType.Video;
            if (bld == null || bld.FindInterface(ref cat, ref med, flt, ref iid, out o) != 0) return false;
            ISpecifyPropertyPages spec = o as ISpecifyPropertyPages;
            if (spec == null) return false;
            DsCAUUID pages;
            if (spec.GetPages(out pages) != 0) return false;
            try { return PropertyFrame.Show(hwnd, title, o, pages) == 0; }
            finally { Marshal.FreeCoTaskMem(pages.pElems); }
        }
    }
}

namespace DShow.Device
{
    public class DsDevice : IDisposable
    {
        public string Name;
        public IMoniker Mon;

        /// <summary>
        /// Only the reference is dropped. The library's DsDevice also releases the moniker's COM
        /// object with Marshal.ReleaseComObject.
        /// </summary>
        public void Dispose()
        {
            Mon = null;
        }
    }

    public static class DsDev
    {
        /// <summary>Lists the devices of a category: the one simulated camera for video input, none otherwise.</summary>
        public static bool GetDevicesOfCat(Guid cat, out ArrayList devs)
        {
            devs = new ArrayList();
            if (cat == DShow.FilterCategory.VideoInputDevice)
            {
                devs.Add(new DsDevice { Name = DShow.SimCamera.FriendlyName, Mon = new DShow.SimMoniker() });
            }
            return devs.Count > 0;
        }
    }
}
