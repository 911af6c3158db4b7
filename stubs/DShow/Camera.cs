// STAND-IN for the DirectShow runtime and a video camera: the filter graph, the capture graph builder,
// the sample grabber and a simulated camera that draws the sky of Sky.cs. Objects reach the program
// through CoCreateInstance of the C stand-in (stubs/native), which calls Factory back. The classes
// implement "twin" interfaces: same GUID and method order as the public ones in DShow.cs, with
// IntPtr where Mono cannot marshal a structure or an object back into a managed COM object.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Windows.Forms;

namespace DShow
{
    static class HR
    {
        public const int S_OK = 0, S_FALSE = 1;
        public const int E_NOINTERFACE = unchecked((int)0x80004002);
        public const int E_FAIL = unchecked((int)0x80004005);
        public const int E_INVALIDMEDIATYPE = unchecked((int)0x80040200);
    }

    /// <summary>Creates the stand-in objects for the C library's CoCreateInstance.</summary>
    static class Factory
    {
        static readonly Guid WrapClsid = new Guid("5d8a3c1e-7f2b-4c6a-9e41-53a7b2c0d917");
        delegate int CreateFn(ref Guid clsid, out IntPtr unk);
        delegate int FrameFn(IntPtr owner, int x, int y, IntPtr caption, int objects, IntPtr units, int pages, IntPtr pageids);
        static CreateFn create;
        static FrameFn frame;
        static object pending;
        static readonly object wrapLock = new object();

        [DllImport("ole32.dll")]
        static extern void StubRegister(CreateFn create, FrameFn frame);

        public static bool Register()
        {
            if (create != null) return true;
            try
            {
                create = Create;
                frame = Frame;
                StubRegister(create, frame);
                return true;
            }
            catch (Exception)
            {
                create = null;
                return false;
            }
        }

        static int Create(ref Guid clsid, out IntPtr unk)
        {
            object o = null;
            if (clsid == Clsid.FilterGraph) o = new FilterGraph();
            else if (clsid == Clsid.CaptureGraphBuilder2) o = new CaptureGraphBuilder();
            else if (clsid == Clsid.SampleGrabber) o = new SampleGrabber();
            else if (clsid == WrapClsid) o = pending;
            unk = o == null ? IntPtr.Zero : Marshal.GetIUnknownForObject(o);
            return o == null ? unchecked((int)0x80040154) : HR.S_OK;
        }

        /// <summary>An object handed out to the program comes as a COM object (an RCW behind the proxy).</summary>
        public static object Wrap(object o)
        {
            lock (wrapLock)
            {
                pending = o;
                try { return Activator.CreateInstance(Type.GetTypeFromCLSID(WrapClsid)); }
                finally { pending = null; }
            }
        }

        /// <summary>The interface pointer for an out parameter.</summary>
        public static IntPtr Out(object o)
        {
            return o == null ? IntPtr.Zero : Marshal.GetIUnknownForObject(Wrap(o));
        }

        static int Frame(IntPtr owner, int x, int y, IntPtr caption, int objects, IntPtr units, int pages, IntPtr pageids)
        {
            object o = objects > 0 ? Marshal.GetObjectForIUnknown(Marshal.ReadIntPtr(units)) : null;
            return PropertyFrame.Show(owner, Marshal.PtrToStringUni(caption), o,
                new DsCAUUID { cElems = pages, pElems = pageids });
        }
    }

    /// <summary>The modal window of the stand-in's OleCreatePropertyFrame: what it was handed and the camera's format.</summary>
    static class PropertyFrame
    {
        /// <summary>
        /// This stub shows a text summary of the object, its page GUIDs and the camera format;
        /// OleCreatePropertyFrame instead hosts the property pages themselves, so nothing can be
        /// changed here.
        /// </summary>
        public static int Show(IntPtr owner, string caption, object o, DsCAUUID pages)
        {
            SimCamera cam = SimCamera.Current;
            var text = new System.Text.StringBuilder();
            string name = o == null ? "none" : o.GetType().Name;
            var filter = o as IBaseFilter;
            if (filter != null)
            {
                var info = new FilterInfo();
                Guid id;
                filter.QueryFilterInfo(info);
                filter.GetClassID(out id);
                name = info.achName + " {" + id + "}";
            }
            text.AppendLine("Object: " + name);
            for (int i = 0; i < pages.cElems; i++)
            {
                byte[] g = new byte[16];
                Marshal.Copy(pages.pElems + 16 * i, g, 0, 16);
                text.AppendLine("Page " + (i + 1) + ": " + new Guid(g));
            }
            if (cam != null) text.AppendLine("Format: RGB24 " + cam.Width + "x" + cam.Height + " " + cam.FrameRate + " fps");
            using (var f = new Form())
            {
                f.Text = string.IsNullOrEmpty(caption) ? SimCamera.FriendlyName : caption;
                f.FormBorderStyle = FormBorderStyle.FixedDialog;
                f.StartPosition = FormStartPosition.CenterParent;
                f.ClientSize = new Size(360, 150);
                var label = new Label { Text = text.ToString(), Location = new Point(12, 12), Size = new Size(336, 96) };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(273, 115) };
                f.Controls.Add(label);
                f.Controls.Add(ok);
                f.AcceptButton = ok;
                Control c = Control.FromHandle(owner);
                f.ShowDialog(c == null ? null : c.FindForm());
            }
            return HR.S_OK;
        }
    }

    [ComImport, Guid("56a86891-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IPinTwin
    {
        [PreserveSig] int Disconnect();
        [PreserveSig] int ConnectedTo(out IntPtr ppPin);
    }

    [ComImport, Guid("56a86895-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IBaseFilterTwin
    {
        [PreserveSig] int GetClassID(out Guid pClassID);
        [PreserveSig] int Stop();
        [PreserveSig] int FindPin([MarshalAs(UnmanagedType.LPWStr)] string Id, out IntPtr ppPin);
        [PreserveSig] int QueryFilterInfo(IntPtr pInfo);
    }

    [ComImport, Guid("56a86893-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IEnumFiltersTwin
    {
        [PreserveSig] int Next(int cFilters, out IntPtr ppFilter, out int pcFetched);
    }

    [ComImport, Guid("56a868a9-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IGraphBuilderTwin
    {
        [PreserveSig] int AddFilter(IBaseFilterTwin pFilter, [MarshalAs(UnmanagedType.LPWStr)] string pName);
        [PreserveSig] int EnumFilters(out IntPtr ppEnum);
    }

    [ComImport, Guid("93E5A4E0-2D50-11d2-ABFA-00A0C9C6E38D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICaptureGraphBuilder2Twin
    {
        [PreserveSig] int SetFiltergraph(IGraphBuilderTwin pfg);
        [PreserveSig] int FindInterface(ref Guid pCategory, ref Guid pType, IBaseFilterTwin pf, ref Guid riid, out IntPtr ppint);
        [PreserveSig] int RenderStream(ref Guid pCategory, ref Guid pType, IBaseFilterTwin pSource,
            IBaseFilterTwin pfCompressor, IBaseFilterTwin pfRenderer);
        [PreserveSig] int FindPin(IBaseFilterTwin pSource, PinDirection pindir, ref Guid pCategory, ref Guid pType,
            [MarshalAs(UnmanagedType.Bool)] bool fUnconnected, int num, out IntPtr ppPin);
    }

    [ComImport, Guid("6B652FFF-11FE-4fce-92AD-0266B5D7C78F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ISampleGrabberTwin
    {
        [PreserveSig] int SetOneShot([MarshalAs(UnmanagedType.Bool)] bool OneShot);
        [PreserveSig] int SetMediaType(IntPtr pmt);
        [PreserveSig] int GetConnectedMediaType(IntPtr pmt);
        [PreserveSig] int SetBufferSamples([MarshalAs(UnmanagedType.Bool)] bool BufferThem);
        [PreserveSig] int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
    }

    [ComImport, Guid("C6E13340-30AC-11d0-A18C-00A0C9118956"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IAMStreamConfigTwin
    {
        [PreserveSig] int SetFormat(IntPtr pmt);
        [PreserveSig] int GetFormat(out IntPtr pmt);
    }

    /// <summary>A pin of a stand-in filter; capture pins connect to the grabber's input by RenderStream.</summary>
    class SimPin : IPinTwin
    {
        public SimPin Peer;

        public int Disconnect()
        {
            if (Peer != null) Peer.Peer = null;
            Peer = null;
            return HR.S_OK;
        }

        public int ConnectedTo(out IntPtr ppPin)
        {
            ppPin = Factory.Out(Peer);
            return Peer == null ? unchecked((int)0x80040209) : HR.S_OK; // VFW_E_NOT_CONNECTED
        }

        public static void Connect(SimPin a, SimPin b)
        {
            a.Peer = b;
            b.Peer = a;
        }
    }

    /// <summary>Common part of the stand-in filters: a name, pins by id, and the graph it was added to.</summary>
    abstract class SimFilter : IBaseFilterTwin
    {
        public string Name = "";
        protected readonly Dictionary<string, SimPin> pins = new Dictionary<string, SimPin>();
        protected abstract Guid ClassId { get; }

        public int GetClassID(out Guid pClassID)
        {
            pClassID = ClassId;
            return HR.S_OK;
        }

        public virtual int Stop() { return HR.S_OK; }

        public int FindPin(string Id, out IntPtr ppPin)
        {
            SimPin pin;
            pins.TryGetValue(Id, out pin);
            ppPin = Factory.Out(pin);
            return pin == null ? unchecked((int)0x80040216) : HR.S_OK; // VFW_E_NOT_FOUND
        }

        public SimPin FindPinObject(string id)
        {
            return pins[id];
        }

        public int QueryFilterInfo(IntPtr pInfo)
        {
            Marshal.StructureToPtr(new FilterInfo { achName = Name, pUnk = IntPtr.Zero }, pInfo, false);
            return HR.S_OK;
        }
    }

    /// <summary>The device moniker; binding it makes the simulated camera.</summary>
    class SimMoniker : IMoniker
    {
        public void BindToObject(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riidResult, out object ppvResult)
        {
            ppvResult = Factory.Wrap(new SimCamera());
        }
        /// <summary>
        /// Most IMoniker methods throw NotSupportedException in this stub; a real device moniker
        /// also binds to a property bag through BindToStorage.
        /// </summary>
        public void BindToStorage(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riid, out object ppvObj) { throw new NotSupportedException(); }
        public void CommonPrefixWith(IMoniker pmkOther, out IMoniker ppmkPrefix) { throw new NotSupportedException(); }
        public void ComposeWith(IMoniker pmkRight, bool fOnlyIfNotGeneric, out IMoniker ppmkComposite) { throw new NotSupportedException(); }
        public void Enum(bool fForward, out IEnumMoniker ppenumMoniker) { throw new NotSupportedException(); }
        public void GetClassID(out Guid pClassID) { throw new NotSupportedException(); }
        /// <summary>
        /// This stub returns the friendly name, whereas a real device moniker's display name is a
        /// device path string.
        /// </summary>
        public void GetDisplayName(IBindCtx pbc, IMoniker pmkToLeft, out string ppszDisplayName) { ppszDisplayName = SimCamera.FriendlyName; }
        public void GetSizeMax(out long pcbSize) { throw new NotSupportedException(); }
        public void GetTimeOfLastChange(IBindCtx pbc, IMoniker pmkToLeft, out System.Runtime.InteropServices.ComTypes.FILETIME pFileTime) { throw new NotSupportedException(); }
        public void Hash(out int pdwHash) { throw new NotSupportedException(); }
        public void Inverse(out IMoniker ppmk) { throw new NotSupportedException(); }
        public int IsDirty() { return HR.S_FALSE; }
        public int IsEqual(IMoniker pmkOtherMoniker) { return pmkOtherMoniker == this ? HR.S_OK : HR.S_FALSE; }
        public int IsRunning(IBindCtx pbc, IMoniker pmkToLeft, IMoniker pmkNewlyRunning) { return HR.S_FALSE; }
        public int IsSystemMoniker(out int pdwMksys) { pdwMksys = 0; return HR.S_FALSE; }
        public void Load(IStream pStm) { throw new NotSupportedException(); }
        public void ParseDisplayName(IBindCtx pbc, IMoniker pmkToLeft, string pszDisplayName, out int pchEaten, out IMoniker ppmkOut) { throw new NotSupportedException(); }
        public void Reduce(IBindCtx pbc, int dwReduceHowFar, ref IMoniker ppmkToLeft, out IMoniker ppmkReduced) { throw new NotSupportedException(); }
        public void RelativePathTo(IMoniker pmkOther, out IMoniker ppmkRelPath) { throw new NotSupportedException(); }
        public void Save(IStream pStm, bool fClearDirty) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// The simulated camera: RGB24, bottom-up rows, 640x480 at 30 frames a second until SetFormat changes
    /// them. While running, a thread draws the sky for every frame and hands it to the grabber's callback;
    /// the preview goes to the video window's owner.
    /// </summary>
    class SimCamera : SimFilter, ISpecifyPropertyPages, IAMStreamConfigTwin
    {
        public const string FriendlyName = "StarTrek simulated camera";
        public static SimCamera Current;
        static readonly Guid PropertyPage = new Guid("71F96464-78F3-11d0-A18C-00A0C9118956");
        public int Width = 640, Height = 480, FrameRate = 30;
        public SampleGrabber Grabber;
        public FilterGraph Preview;
        Thread thread;
        volatile bool running;
        readonly Sky sky = new Sky();

        public SimCamera()
        {
            pins["Out0"] = new SimPin();
            pins["Out1"] = new SimPin();
            Current = this;
        }

        protected override Guid ClassId { get { return new Guid("17CCA71B-ECD7-11D0-B908-00A0C9223196"); } }

        public int ImageSize { get { return Width * Height * 3; } }

        public SimPin CapturePin { get { return pins["Out0"]; } }

        public void Run()
        {
            if (running) return;
            running = true;
            thread = new Thread(Frames) { IsBackground = true, Name = "camera" };
            thread.Start();
        }

        public override int Stop()
        {
            running = false;
            Thread t = thread;
            if (t != null && t != Thread.CurrentThread) t.Join(2000);
            thread = null;
            return HR.S_OK;
        }

        void Frames()
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            long n = 0;
            while (running)
            {
                int w = Width, h = Height, size = ImageSize;
                IntPtr buffer = Marshal.AllocHGlobal(size);
                try
                {
                    sky.Draw(buffer, w, h);
                    SampleGrabber g = Grabber;
                    if (g != null) g.Deliver(clock.Elapsed.TotalSeconds, buffer, size);
                    FilterGraph p = Preview;
                    if (p != null) p.Render(buffer, w, h);
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
                n++;
                long wait = n * 1000 / Math.Max(1, FrameRate) - clock.ElapsedMilliseconds;
                if (wait > 0) Thread.Sleep((int)wait);
                else if (wait < -1000) n = clock.ElapsedMilliseconds * FrameRate / 1000;
            }
        }

        public int GetPages(out DsCAUUID pPages)
        {
            pPages.cElems = 1;
            pPages.pElems = Marshal.AllocCoTaskMem(16);
            Marshal.Copy(PropertyPage.ToByteArray(), 0, pPages.pElems, 16);
            return HR.S_OK;
        }

        public int GetFormat(out IntPtr pmt)
        {
            pmt = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(AMMediaType)));
            Marshal.StructureToPtr(MediaType(), pmt, false);
            return HR.S_OK;
        }

        public int SetFormat(IntPtr pmt)
        {
            var mt = (AMMediaType)Marshal.PtrToStructure(pmt, typeof(AMMediaType));
            if (mt.subType != MediaSubType.RGB24 || mt.formatType != FormatType.VideoInfo || mt.formatPtr == IntPtr.Zero)
                return HR.E_INVALIDMEDIATYPE;
            var v = (VideoInfoHeader)Marshal.PtrToStructure(mt.formatPtr, typeof(VideoInfoHeader));
            if (v.BmiHeader.Width < 16 || v.BmiHeader.Height < 16 || v.AvgTimePerFrame <= 0) return HR.E_INVALIDMEDIATYPE;
            Width = v.BmiHeader.Width;
            Height = v.BmiHeader.Height;
            FrameRate = (int)Math.Max(1, 10000000 / v.AvgTimePerFrame);
            return HR.S_OK;
        }

        /// <summary>The current format as a media type whose format block is allocated with CoTaskMem.</summary>
        public AMMediaType MediaType()
        {
            var v = new VideoInfoHeader();
            v.AvgTimePerFrame = 10000000 / FrameRate;
            v.BitRate = ImageSize * 8 * FrameRate;
            v.BmiHeader.Size = 40;
            v.BmiHeader.Width = Width;
            v.BmiHeader.Height = Height;
            v.BmiHeader.Planes = 1;
            v.BmiHeader.BitCount = 24;
            v.BmiHeader.ImageSize = ImageSize;
            var mt = new AMMediaType
            {
                majorType = DShow.MediaType.Video,
                subType = MediaSubType.RGB24,
                fixedSizeSamples = true,
                sampleSize = ImageSize,
                formatType = FormatType.VideoInfo,
                formatSize = Marshal.SizeOf(typeof(VideoInfoHeader)),
            };
            mt.formatPtr = Marshal.AllocCoTaskMem(mt.formatSize);
            Marshal.StructureToPtr(v, mt.formatPtr, false);
            return mt;
        }
    }

    /// <summary>The sample grabber: passes each frame of its connected source to the callback.</summary>
    class SampleGrabber : SimFilter, ISampleGrabberTwin
    {
        ISampleGrabberCB callback;
        int method;
        public SimCamera Source;

        public SampleGrabber()
        {
            pins["In0"] = new SimPin();
            pins["Out0"] = new SimPin();
        }

        protected override Guid ClassId { get { return Clsid.SampleGrabber; } }

        /// <summary>
        /// One-shot mode is ignored here; the real Sample Grabber stops after the first sample when
        /// it is on.
        /// </summary>
        public int SetOneShot(bool OneShot) { return HR.S_OK; }

        /// <summary>
        /// This stub accepts only RGB24 video. The real grabber stores any media type, even a
        /// partial one, and applies it when its input pin connects.
        /// </summary>
        public int SetMediaType(IntPtr pmt)
        {
            var mt = (AMMediaType)Marshal.PtrToStructure(pmt, typeof(AMMediaType));
            return mt.majorType == DShow.MediaType.Video && mt.subType == MediaSubType.RGB24 ? HR.S_OK : HR.E_INVALIDMEDIATYPE;
        }

        public int GetConnectedMediaType(IntPtr pmt)
        {
            if (Source == null) return unchecked((int)0x80040209); // VFW_E_NOT_CONNECTED
            Marshal.StructureToPtr(Source.MediaType(), pmt, false);
            return HR.S_OK;
        }

        /// <summary>
        /// Buffering is ignored, so no copy of the last sample is kept as the real grabber would
        /// keep.
        /// </summary>
        public int SetBufferSamples(bool BufferThem) { return HR.S_OK; }

        public int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback)
        {
            callback = pCallback;
            method = WhichMethodToCallback;
            return HR.S_OK;
        }

        public void Deliver(double time, IntPtr buffer, int length)
        {
            ISampleGrabberCB cb = callback;
            // This stub calls only BufferCB, for method 1; the real grabber calls SampleCB when
            // the method is 0, which never happens here.
            if (cb != null && method == 1) cb.BufferCB(time, buffer, length);
        }
    }

    class FilterEnum : IEnumFiltersTwin
    {
        readonly List<SimFilter> filters;
        int next;

        public FilterEnum(List<SimFilter> list) { filters = new List<SimFilter>(list); }

        public int Next(int cFilters, out IntPtr ppFilter, out int pcFetched)
        {
            ppFilter = IntPtr.Zero;
            pcFetched = 0;
            if (next >= filters.Count) return HR.S_FALSE;
            ppFilter = Factory.Out(filters[next++]);
            pcFetched = 1;
            return HR.S_OK;
        }
    }

    /// <summary>
    /// The filter graph with its media control, events and video window. The video window is the
    /// stand-in renderer: it paints each preview frame, scaled, on its owner control.
    /// </summary>
    class FilterGraph : IGraphBuilderTwin, IMediaControl, IVideoWindow, IMediaEventEx
    {
        readonly List<SimFilter> filters = new List<SimFilter>();
        IntPtr owner;
        Rectangle position;
        bool visible;
        int painting;

        /// <summary>
        /// This stub rejects any filter it did not create with E_FAIL and does not change duplicate
        /// names. The real graph accepts any IBaseFilter and renames duplicates.
        /// </summary>
        public int AddFilter(IBaseFilterTwin pFilter, string pName)
        {
            var f = pFilter as SimFilter;
            if (f == null) return HR.E_FAIL;
            f.Name = pName ?? "";
            filters.Add(f);
            return HR.S_OK;
        }

        public int EnumFilters(out IntPtr ppEnum)
        {
            ppEnum = Factory.Out(new FilterEnum(filters));
            return HR.S_OK;
        }

        /// <summary>
        /// This stub starts only the camera filters and always returns S_OK; a real graph runs
        /// every filter and may return S_FALSE while it is still changing state.
        /// </summary>
        public int Run()
        {
            foreach (SimFilter f in filters) if (f is SimCamera) ((SimCamera)f).Run();
            return HR.S_OK;
        }

        public int Stop()
        {
            foreach (SimFilter f in filters) f.Stop();
            return HR.S_OK;
        }

        public int StopWhenReady() { return Stop(); }

        public int put_WindowStyle(int windowStyle) { return HR.S_OK; }

        public int put_Visible(int v)
        {
            visible = v != DsHlp.OAFALSE;
            return HR.S_OK;
        }

        public int put_Owner(IntPtr o)
        {
            owner = o;
            return HR.S_OK;
        }

        public int SetWindowPosition(int left, int top, int width, int height)
        {
            position = new Rectangle(left, top, width, height);
            return HR.S_OK;
        }

        /// <summary>
        /// No event is ever queued here, so GetEvent always fails with E_ABORT; a real graph
        /// returns events such as EC_COMPLETE.
        /// </summary>
        public int GetEvent(out DsEvCode lEventCode, out int lParam1, out int lParam2, int msTimeout)
        {
            lEventCode = DsEvCode.None;
            lParam1 = lParam2 = 0;
            return unchecked((int)0x80004004); // E_ABORT: no event queued
        }

        public int FreeEventParams(DsEvCode lEventCode, int lParam1, int lParam2) { return HR.S_OK; }

        /// <summary>
        /// The window is not stored, so unlike the real graph no event message is ever posted to
        /// it.
        /// </summary>
        public int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData) { return HR.S_OK; }

        /// <summary>Paints a bottom-up RGB24 frame on the owner, skipping frames while the last one is still queued.</summary>
        public void Render(IntPtr buffer, int w, int h)
        {
            // This stub draws on the owner control itself through CreateGraphics rather than in a
            // child video window, so the picture is lost whenever the owner repaints.
            Control c = owner == IntPtr.Zero || !visible ? null : Control.FromHandle(owner);
            if (c == null || c.IsDisposed || position.Width <= 0 || position.Height <= 0) return;
            if (Interlocked.CompareExchange(ref painting, 1, 0) != 0) return;
            var frame = new Bitmap(position.Width, position.Height, PixelFormat.Format24bppRgb);
            using (var src = new Bitmap(w, h, PixelFormat.Format24bppRgb))
            using (Graphics g = Graphics.FromImage(frame))
            {
                // libgdiplus does not draw 24-bit bitmaps over borrowed memory, so the rows are copied in.
                BitmapData data = src.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                byte[] row = new byte[w * 3];
                for (int y = 0; y < h; y++)
                {
                    Marshal.Copy(buffer + (h - 1 - y) * w * 3, row, 0, row.Length);
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
                }
                src.UnlockBits(data);
                g.DrawImage(src, 0, 0, position.Width, position.Height);
            }
            Rectangle at = position;
            try
            {
                c.BeginInvoke((MethodInvoker)delegate
                {
                    try
                    {
                        if (!c.IsDisposed) using (Graphics g = c.CreateGraphics()) g.DrawImageUnscaled(frame, at.Location);
                    }
                    finally
                    {
                        frame.Dispose();
                        painting = 0;
                    }
                });
            }
            catch (InvalidOperationException)
            {
                frame.Dispose();
                painting = 0;
            }
        }
    }

    /// <summary>The capture graph builder: connects the camera to the grabber and the preview, finds its interfaces and pins.</summary>
    class CaptureGraphBuilder : ICaptureGraphBuilder2Twin
    {
        FilterGraph graph;

        public int SetFiltergraph(IGraphBuilderTwin pfg)
        {
            graph = pfg as FilterGraph;
            return graph == null ? HR.E_FAIL : HR.S_OK;
        }

        /// <summary>
        /// This stub ignores pCategory and finds only the camera's own interfaces; the real builder
        /// also searches connected filters upstream and downstream.
        /// </summary>
        public int FindInterface(ref Guid pCategory, ref Guid pType, IBaseFilterTwin pf, ref Guid riid, out IntPtr ppint)
        {
            ppint = IntPtr.Zero;
            var cam = pf as SimCamera;
            if (cam == null || pType != MediaType.Video) return HR.E_NOINTERFACE;
            foreach (Type t in typeof(SimCamera).GetInterfaces())
            {
                if (t.GUID == riid)
                {
                    ppint = Factory.Out(cam);
                    return HR.S_OK;
                }
            }
            return HR.E_NOINTERFACE;
        }

        /// <summary>
        /// This stub handles only two routes: capture into a SampleGrabber, and preview with no
        /// renderer once SetFiltergraph has been called. The real builder adds and connects the
        /// filters in between, and for preview a default renderer.
        /// </summary>
        public int RenderStream(ref Guid pCategory, ref Guid pType, IBaseFilterTwin pSource, IBaseFilterTwin pfCompressor, IBaseFilterTwin pfRenderer)
        {
            var cam = pSource as SimCamera;
            if (cam == null || pType != MediaType.Video) return HR.E_FAIL;
            if (pCategory == PinCategory.Capture && pfRenderer is SampleGrabber)
            {
                var grabber = (SampleGrabber)pfRenderer;
                SimPin.Connect(cam.CapturePin, grabber.FindPinObject("In0"));
                grabber.Source = cam;
                cam.Grabber = grabber;
                return HR.S_OK;
            }
            if (pCategory == PinCategory.Preview && pfRenderer == null && graph != null)
            {
                cam.Preview = graph;
                return HR.S_OK;
            }
            return HR.E_FAIL;
        }

        /// <summary>
        /// This stub finds only pin 0 among the camera's capture output pins; the real builder
        /// matches any pin by direction, category, type and index.
        /// </summary>
        public int FindPin(IBaseFilterTwin pSource, PinDirection pindir, ref Guid pCategory, ref Guid pType, bool fUnconnected, int num, out IntPtr ppPin)
        {
            ppPin = IntPtr.Zero;
            var cam = pSource as SimCamera;
            if (cam == null || pindir != PinDirection.Output || pCategory != PinCategory.Capture || num != 0) return HR.E_FAIL;
            if (fUnconnected && cam.CapturePin.Peer != null) return HR.E_FAIL;
            ppPin = Factory.Out(cam.CapturePin);
            return HR.S_OK;
        }
    }
}
