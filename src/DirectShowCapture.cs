/*
 * Wraps one DirectShow video capture device in a WinForms Form. The constructor picks a device by
 * index, and InitVideo builds a graph that feeds the capture stream through an RGB24 sample
 * grabber, renders a preview inside a panel, and starts it running. On a streaming thread,
 * BufferCB may overwrite listed pixels, throttles frames by a tick interval, and copies one frame
 * into frameArray. It then queues OnCaptureDone onto the UI thread with BeginInvoke. OnCaptureDone
 * turns the bottom-up buffer into an upright Bitmap, raises get_brightest with the full frame,
 * then raises CaptureCompleted with a crop around X,Y scaled to the picture box. capturedFlag
 * makes sure only one frame is handed over at a time.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using DShow;
using DShow.Device;

namespace StarTrek
{
    /// <summary>
    /// Being a Form gives the class a window handle, which it needs for graph event messages and
    /// BeginInvoke; implementing ISampleGrabberCB lets the sample grabber call BufferCB.
    /// </summary>
    public class DirectShowCapture : System.Windows.Forms.Form, DShow.ISampleGrabberCB
    {
      // Window Style Flags used with the IVideoWindow interface and
     // used to control access a child window has to its parent.
      private const int WS_CHILD = 0x40000000;
      private const int WS_CLIPCHILDREN = 0x02000000;
      // Window Message sent when an event occurs on the FilterGraph
      public const int WM_GRAPHNOTIFY = 0x8001;

      bool scope = true;
    public bool Scope
    {
        get { return scope; }
        set { scope = value; }
    }
      /// <summary>
      /// Becomes true only at the end of a constructor run whose steps all succeed, and SetupGraph
      /// clears it on failure, so callers should check isActive before using the graph.
      /// </summary>
      bool active;
    public bool isActive
    {
        get { return active; }
    }

      /// <summary>
      /// True means frameArray is free for a new frame. BufferCB clears it before copying and
      /// OnCaptureDone sets it back in its finally block, so at most one frame is pending on the UI
      /// thread.
      /// </summary>
      bool capturedFlag;
      /// <summary>
      /// Set after every OnCaptureDone drawing attempt; the class never clears it itself, so
      /// callers reset it through isUpdated.
      /// </summary>
      bool updatedFlag;
    public bool isUpdated
    {
        get { return updatedFlag; }
        set { updatedFlag = value; }
    }

      /// <summary>
      /// Holds the DsDevice entries from GetDevicesOfCat, indexed by videoNum; CloseInterfaces
      /// disposes each entry.
      /// </summary>
      private ArrayList captureDevices;

      internal DShow.IBaseFilter       captureFilter;
      private DShow.IGraphBuilder     graphBuilder;
      private DShow.IVideoWindow      videoWindow;
      private DShow.IMediaControl     mediaControl;
      private DShow.IMediaEventEx     mediaEvent;

      internal DShow.ICaptureGraphBuilder2 captureGraphBuilder;

      /// <summary>
      /// sampleGrabber and grabFilter are the same COM object seen through two interfaces;
      /// GetInterfaces gets grabFilter by casting sampleGrabber.
      /// </summary>
      private DShow.ISampleGrabber   sampleGrabber;
      private DShow.IBaseFilter       grabFilter;

      /// <summary>
      /// Filled by SetupGraph2 from the grabber's connected media type; it is the source of the
      /// size, bytes-per-pixel and image-size values.
      /// </summary>
      private DShow.VideoInfoHeader videoInfoHeader;


      /// <summary>
      /// Allocated by SetupGraph2 as the image size plus 64000 bytes of slack; BufferCB copies raw
      /// frames into it and OnCaptureDone pins it to read rows.
      /// </summary>
      private byte[] frameArray;
      /// <summary>
      /// Replaced by a new full-size upright frame on each OnCaptureDone.
      /// </summary>
      private Bitmap bitmap;
    public Bitmap CapturedBitmap
    {
        get { return bitmap; }
    }
      /// <summary>
      /// Display bitmap with the picture box's size; it is reused while that size stays the same.
      /// </summary>
      private Bitmap dspbmp;

    // Dialog properties
    DShow.ISpecifyPropertyPages specifyPropertyPages;
    Thread propertyThread;

    /// <summary>
    ///  Parent form which contains the video panel
    /// </summary>
    private main pForm;
    /// <summary>
    /// The video panel
    /// </summary>
    private System.Windows.Forms.Panel videoPanel;
    /// <summary>
    /// Picture control to receive the video image
    /// </summary>
    private System.Windows.Forms.PictureBox PB;

    /// <summary>
    /// Set by SetupGraph2. m_length is bytes per pixel (BitCount 24 gives 3) and m_stride is width
    /// times that (640 gives 1920), with no row padding added. OnCaptureDone therefore accepts only
    /// widths divisible by 4, where 24-bit DIB rows need no padding.
    /// </summary>
    private int     m_videoWidth;
    public int videoWidth { get { return m_videoWidth; } }
    private int     m_videoHeight;
    public int videoHeight { get { return m_videoHeight; } }
    private int     m_length;
    public int length { get { return m_length; } }
    private int     m_stride;
    public int stride { get { return m_stride; } }

      // Camera view parameters
      private int x, y, w, h;
      /// <summary>
      /// X,Y are the crop centre and W,H its size in video pixels; SetupGraph sets them to the
      /// frame centre and half the frame size, and spotfix does nothing while W or H is zero.
      /// </summary>
      public int X
      {
          get { return x; }
          set { x = value; }
      }
      public int Y
      {
          get { return y; }
          set { y = value; }
      }
      public int W
      {
          get { return w; }
          set { w = value; }
      }
      public int H
      {
          get { return h; }
          set { h = value; }
      }

      /// <summary>
      /// Index into captureDevices chosen by the constructor's num argument.
      /// </summary>
      int videoNum;
      /// <summary>
      /// Cached Graphics over dspbmp; it is disposed and rebuilt whenever dspbmp is replaced.
      /// </summary>
      Graphics g;

      // Event handler for Capture the brightest frame in the interval.
      public delegate void CaptureCompletedEventpreHandler(Bitmap b);
      /// <summary>
      /// Signature used to marshal OnCaptureDone onto the UI thread through BeginInvoke.
      /// </summary>
      private delegate void CaptureDone();
      /// <summary>
      /// Backing delegate for get_brightest; OnCaptureDone invokes it with the full upright frame
      /// before cropping.
      /// </summary>
      CaptureCompletedEventpreHandler f;
      /// <summary>
      /// The Synchronized accessors lock on the instance, so handlers added or removed from
      /// different threads combine without losing each other.
      /// </summary>
      public event CaptureCompletedEventpreHandler get_brightest
      {
          [MethodImpl(MethodImplOptions.Synchronized)]
          add
          {
              f = (CaptureCompletedEventpreHandler)
              Delegate.Combine(f, value);
          }
          [MethodImpl(MethodImplOptions.Synchronized)]
          remove
          {
              f = (CaptureCompletedEventpreHandler)
              Delegate.Remove(f, value);
          }
      }

      // Event handler for Captured a frame.
      public delegate void CaptureCompletedEventHandler(Bitmap b);
      /// <summary>
      /// Backing delegate for CaptureCompleted; it receives the cropped, scaled dspbmp.
      /// </summary>
      CaptureCompletedEventHandler j;
      public event CaptureCompletedEventHandler CaptureCompleted
      {
          [MethodImpl(MethodImplOptions.Synchronized)]
          add
          {
              j = (CaptureCompletedEventHandler)
              Delegate.Combine(j, value);
          }
          [MethodImpl(MethodImplOptions.Synchronized)]
          remove
          {
              j = (CaptureCompletedEventHandler)
              Delegate.Remove(j, value);
          }
      }

      // Camera capture image parameters
      int nextcap;
      /// <summary>
      /// The requested format, frame rate and size are kept for GetInterfaces, which applies them
      /// only when the frame rate is positive.
      /// </summary>
      string sformat;
      int iFrameRate;
      int iWidth;
      int iHeight;

      /// <summary>
      /// On each failure the constructor shows a message (or, for a null device, nothing) and
      /// returns early, leaving active false and the later interfaces unset.
      /// </summary>
      public DirectShowCapture(main form, System.Windows.Forms.Panel panel, int num, PictureBox pictbox, 
            string format, int FrameRate, int Width, int Height)
      {
        active = false;

        pForm = form;
        videoPanel = panel;
        videoNum = num;
        PB = pictbox;
        sformat = format;
        iFrameRate = FrameRate;
        iWidth = Width;
        iHeight = Height;

        if ( !DsUtils.IsCorrectDirectXVersion() )
        {
          MSG.MSGBOX(MSG.dscp(0, pForm.S), MSG.BeepType.MB_ICONHAND);
          return;
        }

        // Get Capture Device endumerator
        if ( !DsDev.GetDevicesOfCat(FilterCategory.VideoInputDevice, out captureDevices) )
        {
          MSG.MSGBOX(MSG.dscp(1, pForm.S), MSG.BeepType.MB_ICONHAND);
          return;
        }

        // Get video capture divece data
        DsDevice	device = null;
          // ArrayList's indexer throws ArgumentOutOfRangeException when videoNum is not a valid
          // index, so a bad index does not reach the null check.
          device = (DsDevice)captureDevices[videoNum];
        if (device == null)
        {
            return;
        }

        // initialize video interfaces
        if (!InitVideo(device.Mon))
        {
          return;
        }
        // Reached only after the graph has been built, its window attached and Run succeeded.
        active = true;
      }

      /// <summary>
      ///  Dispose object.
      /// </summary>
      /// <param name="disposing"></param>
      protected override void Dispose( bool disposing )
      {
          // CloseInterfaces runs before the bitmaps and Graphics are disposed, so the graph is
          // stopped and the grabber callback cleared first.
          if (disposing)
          {
            if (propertyThread != null)
            {
                propertyThread.Abort();
                propertyThread = null;
            }

          // Release COM objects for proper closing
            CloseInterfaces();

            if (frameArray != null)
            {
                frameArray = null;
            }
            if (bitmap != null)
            {
                bitmap.Dispose();
            }
            if (dspbmp != null)
            {
                dspbmp.Dispose();
            }
            if (g != null)
            {
                g.Dispose();
            }
        }
        // Any exception from the base Form disposal is swallowed.
        try
        {
            base.Dispose( disposing );
        }
        catch
        {
        }

      }

      /// <summary>
      ///  Initialize the video interfaces and parameters
      /// </summary>
      /// <param name="moniker"></param>
      /// <returns></returns>
      private bool InitVideo( IMoniker moniker)
      {
      // The steps must run in this order: each one uses interfaces or filters created by the
      // previous one, and each returns false after showing its own message.
      try
      {
        // try to create capture device
        if ( !CreateCaptureDevice( moniker ) )
        {
          return false;
        }
        
        // get all required interfaces
        if ( !GetInterfaces() )
        {
          return false;
        }
        
        // Setup all the DirectShow filters graph
        if ( !SetupGraph() )
        {
          return false;
        }

         // Setup the video window
        if ( !SetupVideoWindow() )
        {
          return false;
        }
        
        // Run the Graph by changing the filter graph state to Running
        int hr = mediaControl.Run();
        // A negative HRESULT from Run is turned into an exception, which the catch below reports
        // before returning false.
        if(hr < 0)
        {
          Marshal.ThrowExceptionForHR(hr);
        }

        return true;
      }
      catch ( Exception ee )
      {
        MSG.MSGBOX(MSG.dscp(2, pForm.S) + ee.ToString(), MSG.BeepType.MB_ICONHAND);
        return false;
      }
      }

      /// <summary>
      /// After restarting the graph, SetupGraph2 re-reads the connected format, resizes frameArray
      /// if needed and resets the capture timer. The HRESULT from Run is ignored, so false comes
      /// only from an exception.
      /// </summary>
      public bool run()
      {
          try
          {
              mediaControl.Run();
              SetupGraph2();
              return true;
          }
          catch
          {
              return false;
          }
      }

      /// <summary>
      /// StopWhenReady's HRESULT is ignored; false is returned only when the call throws.
      /// </summary>
      public bool stop()
      {
          try
          {
              mediaControl.StopWhenReady();
              return true;
          }
          catch
          {
              return false;
          }
      }

      /// <summary>
      /// capObj is set to null once both casts succeed, so the finally block releases the bound
      /// object only when a cast failed. For example, a filter without ISpecifyPropertyPages throws
      /// InvalidCastException, and its object is released.
      /// </summary>
      private bool CreateCaptureDevice( IMoniker moniker )
      {
        object capObj = null;
        try
        {
          // Bind Moniker to a filter object
          Guid	id = typeof(IBaseFilter).GUID;
          moniker.BindToObject( null, null, ref id, out capObj );

          // Get the base filter interface and add it to the filter graph.
          captureFilter = (IBaseFilter) capObj;

			// get specific property page of the filter
			specifyPropertyPages = (ISpecifyPropertyPages) captureFilter;
          capObj = null;

          return true;
        }
        catch( Exception ee )
        {
          MSG.MSGBOX(MSG.dscp(3, pForm.S) + ee.ToString(), MSG.BeepType.MB_ICONHAND);
          return false;
        }
        finally
        {
          // release the capture object if it's created
          if ( capObj != null )
          {
            Marshal.ReleaseComObject( capObj ); capObj = null;
          }
        }
      }

      /// <summary>
      /// Each created object is moved into its field and obj is set to null, so the finally block
      /// releases only an object whose cast threw. setStreamConfig throws when it cannot find
      /// IAMStreamConfig, and that exception fails the whole initialization here.
      /// </summary>
      private bool GetInterfaces()
      {
        System.Type	type	= null;
        object		obj		= null;

        try
        {
          type = System.Type.GetTypeFromCLSID( Clsid.FilterGraph );
          if ( type == null )
            throw new NotImplementedException( MSG.dscp(4, pForm.S) );
          obj = Activator.CreateInstance( type );
          graphBuilder = (IGraphBuilder) obj;
          obj = null;

          type = System.Type.GetTypeFromCLSID( Clsid.CaptureGraphBuilder2 );
          obj = Activator.CreateInstance( type );
          captureGraphBuilder = (ICaptureGraphBuilder2) obj;
          obj = null;

          // Needs captureGraphBuilder and captureFilter, so it sits after the builder is created;
          // its boolean result is not checked.
          if (iFrameRate > 0) { setStreamConfig(sformat, iFrameRate, iWidth, iHeight); }
          type = System.Type.GetTypeFromCLSID( Clsid.SampleGrabber );
          if ( type == null )
            throw new NotImplementedException( MSG.dscp(5, pForm.S) );
          obj = Activator.CreateInstance( type );
          sampleGrabber = (ISampleGrabber) obj;
          obj = null;

          // These four are further interfaces of the filter graph and grabber objects already
          // created, obtained by casting rather than by creating new objects.
          mediaControl = (IMediaControl) graphBuilder;
          videoWindow = (IVideoWindow) graphBuilder;
          mediaEvent = (IMediaEventEx) graphBuilder;
          grabFilter = (IBaseFilter) sampleGrabber;
          return true;
        }
        catch( Exception ee )
        {
            MSG.MSGBOX(MSG.dscp(6, pForm.S) + ee.ToString(), MSG.BeepType.MB_ICONHAND);
          return false;
        }
        finally
        {
          if ( obj != null )
          {
            Marshal.ReleaseComObject( obj ); obj = null;
          }
        }
      }

    /// <summary>
    /// disconnect
    /// </summary>
    public bool disconnect()
    {
      // Get the video filter's video output pin
      int			hr;						//  HRESULT
      // FindPin looks for the first capture-category video output pin on the capture filter, and a
      // nonzero HRESULT becomes an exception.
      Guid			cat	= PinCategory.Capture;
      Guid			med	= MediaType.Video;
      IPin			pin;					//  IPin
      hr = captureGraphBuilder.FindPin(this.captureFilter,
                 PinDirection.Output, cat, med, false, 0,
                 out pin);

      if (hr != 0)
      {
          throw new Exception("Failed to get IPin");
      }

        // The pin is released in finally whether or not Disconnect throws; exceptions still reach
        // the caller.
        try
        {
          pin.Disconnect ();
        }
        catch(Exception E)
        {
              throw E;
          }
        finally
        {
          Marshal.ReleaseComObject(pin);
        }
      return true;
    }

    /// <summary>
    /// Get video stream configuration
    /// </summary>
    /// <param name="format"></param>
    /// <param name="iFrameRate"></param>
    /// <param name="iWidth"></param>
    /// <param name="iHeight"></param>
    /// <returns></returns>
    public bool getStreamConfig(ref string format, ref int iFrameRate, ref int iWidth, ref int iHeight)
    {
      int			hr;						//  HRESULT
      object o;
      AMMediaType media_type = new AMMediaType();
      Guid			cat	= PinCategory.Capture;
      Guid			med	= MediaType.Video;
      IAMStreamConfig iconfig;
      Guid g = typeof(IAMStreamConfig).GUID;
        // Retrieve the media type. This is an AMMediaType, which is a 
        // structure that describes the format.
      hr = captureGraphBuilder.FindInterface(ref cat, ref med, 
              captureFilter, ref g, out o);
      // A missing IAMStreamConfig throws instead of returning false; only a found object that does
      // not cast returns false.
      if(hr != 0)
      {
          throw new Exception("Failed to get IAMStreamConfig");
      }
            
      iconfig = o as IAMStreamConfig;
      if(iconfig == null) return false;
      
      try
      {
        hr = iconfig.GetFormat(out media_type);
        VideoInfoHeader v = new VideoInfoHeader();
        // This overload fills an existing object, so VideoInfoHeader here must be a class with
        // sequential layout.
        Marshal.PtrToStructure(media_type.formatPtr, v);
        format   = getMediaSubTypeString(media_type.subType);
        // AvgTimePerFrame is in 100-nanosecond units, so 333333 gives 10000000/333333 = 30 fps. A
        // zero value throws DivideByZeroException, and the catch returns false.
        iFrameRate = (int)(10000000/v.AvgTimePerFrame);
        iWidth = v.BmiHeader.Width;
        iHeight = v.BmiHeader.Height;

        // Delete the media type when you are done.
        DsUtils.FreeAMMediaType(media_type);
        // Setting media_type to null after freeing it stops the finally block from freeing it a
        // second time.
        media_type = null;
        return true;
      }
      catch
      {
        return false;
      }
      finally
      {
        if (media_type != null) { DsUtils.FreeAMMediaType(media_type); }
        Marshal.ReleaseComObject(iconfig);
      }
    }

    /// <summary>
    /// Set new video stream configuration
    /// </summary>
    /// <param name="format"></param>
    /// <param name="iFrameRate"></param>
    /// <param name="iWidth"></param>
    /// <param name="iHeight"></param>
    /// <returns></returns>
    public bool setStreamConfig(string format, int iFrameRate, int iWidth, int iHeight)
    {
      int hr;						//  HRESULT
      object o;
      AMMediaType media_type = new AMMediaType();
      Guid			cat	= PinCategory.Capture;
      Guid			med	= MediaType.Video;
      IAMStreamConfig iconfig;
      Guid g = typeof(IAMStreamConfig).GUID;
        // Retrieve the media type. This is an AMMediaType, which is a 
        // structure that describes the format.
      hr = captureGraphBuilder.FindInterface(ref cat, ref med, 
              captureFilter, ref g, out o);
      if(hr != 0)
      {
          throw new Exception("Failed to get IAMStreamConfig");
      }
            
      iconfig = o as IAMStreamConfig;
      if(iconfig == null) return false;
      
      try
      {
        hr = iconfig.GetFormat(out media_type);
        VideoInfoHeader v = new VideoInfoHeader();
        Marshal.PtrToStructure(media_type.formatPtr, v);
        // A null format throws in ToUpper and returns false. An unknown name maps to NONE, nothing
        // is changed, and the result reflects GetFormat only: "" leads to GetFormat's hr, so true
        // on success.
        Guid NewSubType = getMediaSubTypeGuid(format);
        if (!NewSubType.Equals(MediaSubType.NONE))
        {
          media_type.subType = NewSubType;
        if (iFrameRate > 0)
        {
            // Converts fps to 100-nanosecond units: 30 gives 333333. Zero or negative arguments
            // keep the device's current frame rate, width or height.
            v.AvgTimePerFrame = 10000000/iFrameRate;
        }
        if (iWidth > 0)
        {
            v.BmiHeader.Width = iWidth;
        }
        if (iHeight > 0)
        {
            v.BmiHeader.Height = iHeight;
        }
        // The edited header is written back into the existing format block, and false tells it not
        // to free any old contents first.
        Marshal.StructureToPtr(v, media_type.formatPtr, false);
        
        // After You have changed the format members in the structure, 
        hr =  iconfig.SetFormat(media_type);
        }
        // Delete the media type when you are done.
        DsUtils.FreeAMMediaType(media_type);
        media_type = null;
        return hr >= 0;
      }
      catch
      {
        return false;
      }
      finally
      {
        Marshal.ReleaseComObject( iconfig );
      }
    }

    /// <summary>
    /// Accepts exactly the subtypes that getMediaSubTypeString and getMediaSubTypeGuid can name.
    /// </summary>
    private bool validcauuid(Guid guid)
    {
        if (guid.Equals(MediaSubType.I420)) return true;
        if (guid.Equals(MediaSubType.IYUV)) return true;
        if (guid.Equals(MediaSubType.YUYV)) return true;
        if (guid.Equals(MediaSubType.DVSD)) return true;
        if (guid.Equals(MediaSubType.RGB1)) return true;
        if (guid.Equals(MediaSubType.RGB4)) return true;
        if (guid.Equals(MediaSubType.RGB8)) return true;
        if (guid.Equals(MediaSubType.RGB565)) return true;
        if (guid.Equals(MediaSubType.RGB555)) return true;
        if (guid.Equals(MediaSubType.RGB24)) return true;
        if (guid.Equals(MediaSubType.RGB32)) return true;
        if (guid.Equals(MediaSubType.Avi)) return true;
        if (guid.Equals(MediaSubType.Asf)) return true;
        return false;
    }
    /// <summary>
    /// Get current Guid ID for MediaSubtype as a string
    /// </summary>
    public string getMediaSubTypeString(Guid guid)
    {
      // Determine the Live Video Format
        if (guid.Equals(MediaSubType.I420)) return "I420";
        if (guid.Equals(MediaSubType.IYUV)) return "IYUV";
        if (guid.Equals(MediaSubType.YUYV)) return "YUYV";
        if (guid.Equals(MediaSubType.DVSD)) return "DVSD";
    
        if (guid.Equals(MediaSubType.RGB1)) return "RGB1";
        if (guid.Equals(MediaSubType.RGB4)) return "RGB4";
        if (guid.Equals(MediaSubType.RGB8)) return "RGB8";
        if (guid.Equals(MediaSubType.RGB565)) return "RGB565";
        if (guid.Equals(MediaSubType.RGB555)) return "RGB555";
        if (guid.Equals(MediaSubType.RGB24)) return "RGB24";
        if (guid.Equals(MediaSubType.RGB32)) return "RGB32";

        // Names are uppercase, so the result passes unchanged through getMediaSubTypeGuid's
        // uppercasing; unrecognized GUIDs give "", which maps back to NONE.
        if (guid.Equals(MediaSubType.Avi)) return "AVI";
        if (guid.Equals(MediaSubType.Asf)) return "ASF";
        return "";
    }

    public Guid getMediaSubTypeGuid(string format)
    {
        // Determine the Live Video Format
        format = format.ToUpper();
        if (format == "I420") return MediaSubType.I420;
        if (format == "IYUV") return MediaSubType.IYUV;
        if (format == "YUYV") return MediaSubType.YUYV;
        if (format == "DVSD") return MediaSubType.DVSD;
    
        if (format == "RGB1") return MediaSubType.RGB1;
        if (format == "RGB4") return MediaSubType.RGB4;
        if (format == "RGB8") return MediaSubType.RGB8;
        if (format == "RGB565") return MediaSubType.RGB565;
        if (format == "RGB555") return MediaSubType.RGB555;
        if (format == "RGB24") return MediaSubType.RGB24;
        if (format == "RGB32") return MediaSubType.RGB32;

        if (format == "AVI") return MediaSubType.Avi;
        if (format == "ASF") return MediaSubType.Asf;
        return MediaSubType.NONE;
    }

    private bool SetupGraph()
    {
        try
        {
            int hr;

            // The capture builder has to be attached to the filter graph before filters are added
            // and streams rendered through it.
            hr = captureGraphBuilder.SetFiltergraph(graphBuilder);
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            hr = graphBuilder.AddFilter(captureFilter, 
                "Video Capture Device");
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }

		  // Create the Sample Grabber filter that we will insert 
		  // into the FilterGraph
		  AMMediaType media_type = new AMMediaType();
		  media_type.majorType = MediaType.Video;
		  // Limiting the grabber to RGB24 before it is connected lets RenderStream insert any
		  // conversion needed. It is also why m_length is 3 and why OnCaptureDone and spotfix
		  // treat pixels as 24-bit.
		  media_type.subType = MediaSubType.RGB24;
		  media_type.formatType = FormatType.VideoInfo;
		  hr = sampleGrabber.SetMediaType(media_type);
		  if (hr < 0)
		  {
		    Marshal.ThrowExceptionForHR(hr);
		  }
		  hr = graphBuilder.AddFilter(grabFilter, 
                "Frame Grab Filter");
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }

          // Connect the Video Capture Filter to the Frame Grabbing 
          // Filter using the appropriate pins
          hr = captureGraphBuilder.RenderStream(
                PinCategory.Capture,
                MediaType.Video,
                captureFilter, 
                null, 
                grabFilter);

          if (hr < 0)
          {
            Marshal.ThrowExceptionForHR(hr);
          }

                // With a null sink, the builder connects the preview pin to a default renderer,
                // and the graph's IVideoWindow then controls that renderer's window.
                hr = captureGraphBuilder.RenderStream(
                    PinCategory.Preview,
                    MediaType.Video,
                    captureFilter,
                    null,
                    null);

          if (hr < 0)
          {
            Marshal.ThrowExceptionForHR(hr);
          }

          // Must follow RenderStream, because it reads the grabber's connected media type.
          SetupGraph2();

          // Don't buffer the image
          hr = sampleGrabber.SetBufferSamples(false);
          if (hr == 0)
          {
            hr = sampleGrabber.SetOneShot(false);
          }

            // For 640x480 this gives W=320, H=240 centred at 320,240, so the default crop is the
            // middle quarter of the frame.
            w = m_videoWidth / 2;
            h = m_videoHeight / 2;
            x = w;
            y = h;

          // Checks whichever of the SetBufferSamples or SetOneShot results was stored last.
          if (hr < 0)
          {
            Marshal.ThrowExceptionForHR(hr);
          }
          return true;
        }
        catch
        {
          // Also catches exceptions thrown by SetupGraph2, for example a connected format that is
          // not VideoInfo.
          active = false;
          MSG.MSGBOX(MSG.dscp(7, pForm.S), MSG.BeepType.MB_ICONHAND);
          return false;
        }
      }

    /// <summary>
    /// Used by SetupGraph and run; it throws if the grabber is unconnected or its format block is
    /// not a VideoInfoHeader.
    /// </summary>
    public void SetupGraph2()
    {
	  // Retrieve the media type. This is an AMMediaType, 
	  // which is a structure that describes the format.
	  AMMediaType media_type = new AMMediaType();
	  int hr = sampleGrabber.GetConnectedMediaType(media_type);
	  if(hr < 0)
	  {
	    Marshal.ThrowExceptionForHR(hr);
	  }

	  // The media format time is a VideoInfo.
	  if((media_type.formatType != FormatType.VideoInfo) ||
			(media_type.formatPtr == IntPtr.Zero))
	  {
	    throw new
			NotSupportedException(
                MSG.dscp(8, pForm.S));
	  }

	  // Get the new video size from the given
	  // Windows bitmap structure
	  (videoInfoHeader) = (VideoInfoHeader)
			Marshal.PtrToStructure(media_type.formatPtr,
					typeof(VideoInfoHeader));
	  m_videoWidth = videoInfoHeader.BmiHeader.Width;
	  m_videoHeight = videoInfoHeader.BmiHeader.Height;
	  // BitCount 24 gives 3 bytes per pixel, and 640 pixels give a stride of 1920.
	  m_length = videoInfoHeader.BmiHeader.BitCount / 8;
	  m_stride = m_videoWidth * m_length;

	  // Free the format block when you are done.
	  Marshal.FreeCoTaskMem(media_type.formatPtr);
	  media_type.formatPtr = IntPtr.Zero;

      // Resetting the timer to now lets the first callback after setup capture at once.
      nextcap = Environment.TickCount;

      int imagesize = (int)videoInfoHeader.BmiHeader.ImageSize;
      // Sizes outside 1000 to 16,000,000 bytes end setup here, leaving frameArray and capturedFlag
      // unchanged. For 640x480 RGB24, the 921600-byte image gives a 985600-byte array.
      if (imagesize < 1000 || imagesize > 16000000)
      {
          return;
      }
      if (frameArray == null || frameArray.Length != imagesize + 64000)
      {
          frameArray = new byte[imagesize + 64000];
      }

      // Opens the gate for BufferCB only after a buffer of the right size exists.
      capturedFlag = true;
    }

    /// <summary>
    /// Lists the filters in the graph
    /// </summary>
      public string get_filters()
      {
          // Returns an empty string until GetInterfaces has created the graph.
          if (graphBuilder == null)
          {
              return string.Empty;
          }
          int hr, count;
          string allfilters = "";

          // enumerate graph filters
          IEnumFilters ef = null;
          hr = graphBuilder.EnumFilters(out ef);

          IBaseFilter f;
          FilterInfo info = new FilterInfo();
          IPin pin = null, pinTo = null;
          do
          {
              // Fetches one filter at a time until Next returns a nonzero HRESULT at the end of
              // the list.
              hr = ef.Next(1, out f, out count);
              if ((hr == 0) && (f != null))
              {
                  Guid mClass;
                  hr = f.GetClassID(out mClass);

                  // get filter name
                  hr = f.QueryFilterInfo(info);

                  // get pin info; the previous filter's pins are released first
                  release_object(pin);
                  release_object(pinTo); pinTo = null;
                  // Only the first input pin is checked. count receives ConnectedTo's HRESULT, 0
                  // when connected, and -1 marks a filter with no input pin.
                  hr = DsUtils.GetPin(f, PinDirection.Input, 0, out pin);
                  if (pin != null)
                  {
                      count = pin.ConnectedTo(out pinTo);
                  }
                  else
                  {
                      count = -1;
                  }

                  // Each line is name, TAB, class GUID, plus "TAB @" when the first input pin is
                  // connected, then CRLF.
                  allfilters += info.achName + "\t" + mClass.ToString() + ((count == 0) ? "\t @" : "") + "\r\n";
                  Marshal.ReleaseComObject(f);
              }
          } while (hr == 0);
          info = null;
          f = null;

          release_object(pin);
          release_object(pinTo);
          release_object(ef);

          return allfilters;
      }

      /// <summary>
      /// Calls ReleaseComObject until the count reaches zero, which fully detaches the runtime
      /// wrapper; any other reference to the same wrapper can no longer be used.
      /// </summary>
      private void release_object(object obj)
      {
          if (obj != null)
          {
              while (Marshal.ReleaseComObject(obj) > 0) ;
              obj = null;
          }
      }

    private bool SetupVideoWindow()
    {
      try
      {
        int hr;
        // Set the video window to be a child of the main window
        hr = videoWindow.put_Owner(videoPanel.Handle);
        if( hr < 0 )
        {
          Marshal.ThrowExceptionForHR( hr );
        }

        // Set video window child 
        hr = videoWindow.put_WindowStyle( WS_CHILD | WS_CLIPCHILDREN );
        if( hr < 0 )
        {
          Marshal.ThrowExceptionForHR( hr );
        }

        // Use helper function to position video window 
        // in client rect of main application window
        ResizeVideoWindow();
        // Make the video window visible, now that it is 
        // properly positioned
        hr = videoWindow.put_Visible( DsHlp.OATRUE );
        if( hr < 0 )
        {
          Marshal.ThrowExceptionForHR( hr );
        }
        // Set the graph's event handler to 
            // be this applications window
        hr = mediaEvent.SetNotifyWindow(
            this.Handle, WM_GRAPHNOTIFY,
            IntPtr.Zero );
        if( hr < 0 )
        {
          Marshal.ThrowExceptionForHR( hr );
        }
        // Mode 1 selects BufferCB, which gets a pointer to the frame bytes; SampleCB is not used.
        // The HRESULT is not checked.
        hr = sampleGrabber.SetCallback(this, 1);

        return true;
      }
      catch ( Exception e )
      {
        MSG.MSGBOX(MSG.dscp(9, pForm.S) + e.ToString(),
            MSG.BeepType.MB_ICONHAND);
        return false;
      }
    }

		private void ResizeVideoWindow()
		{
			if (videoWindow != null)
      {
        Rectangle	rc = videoPanel.ClientRectangle;
				// The client rectangle starts at 0,0, so Right and Bottom are the panel's width
				// and height and the video fills the panel.
				videoWindow.SetWindowPosition (0, 0, rc.Right, rc.Bottom);
			}
		}

    protected override void WndProc(ref Message m)
    {
      switch( m.Msg )
      {
        case WM_GRAPHNOTIFY:
        {
          // mediaEvent is null after CloseInterfaces, so late messages are ignored.
          if (mediaEvent != null)
          {
                OnGraphNotify();
            }
          break;
        }
        default:
        {
          base.WndProc( ref m );
          break;
        }
      }
    }


    /// <summary>
    /// With a 0 ms timeout, GetEvent fails once the queue is empty, which ends the loop. Every
    /// event fetched has its parameters freed, and event codes are not otherwise used.
    /// </summary>
    public void OnGraphNotify()
    {
      DsEvCode evCode;
      int evParam1, evParam2;
      int hr = 0;
      // Make sure that we don't access the media 
      // event interface,
      // after it has already been released.
      while(hr == 0)
      {
        hr = mediaEvent.GetEvent(out evCode,
                out evParam1, out evParam2, 0);
        if(hr < 0)
        {
          return;
        }
        hr = mediaEvent.FreeEventParams(evCode,
                evParam1, evParam2);
      }
    }

    /// <summary>
    /// The grabber is set to buffer mode, so this only has to satisfy the interface.
    /// </summary>
    int DShow.ISampleGrabberCB.SampleCB(double SampleTime, DShow.IMediaSample pSample)
    {
        // needed by the interface but not used here.
        return 0;
    }

    /// <summary>
    /// Runs on a DirectShow streaming thread. spotfix edits the frame in place before any copy, so
    /// the preview and captured frames both show the overwritten pixels.
    /// </summary>
    int DShow.ISampleGrabberCB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLength)
      {
          if (pForm.S.current.fillspots && BufferLength > 1000)
          {
              spotfix(pBuffer, BufferLength);
          }
          // limits the capture frame rate
          if (nextcap - (int)Environment.TickCount < 0)
          {
              nextcap += pForm.S.current.CuptureInterval;

              if (capturedFlag && frameArray != null)
              {
                  // Cleared before the copy, so later callbacks cannot overwrite frameArray while
                  // the UI thread still reads it.
                  capturedFlag = false;
                  if (pBuffer != IntPtr.Zero && 
                      BufferLength > 1000 && 
                      BufferLength <= frameArray.Length)
                  {
                      Marshal.Copy(pBuffer, frameArray, 0, BufferLength);
                      try
                      {
                          // BeginInvoke returns at once; OnCaptureDone later runs on the thread
                          // that owns the form's handle.
                          this.BeginInvoke(new CaptureDone(OnCaptureDone), new object[] { });
                      }
                      catch(Exception E)
                      {
                          MSG.MSGBOX(
                              E.ToString(),
                              MSG.BeepType.MB_ICONHAND);
                      }
                  }
              }
          }
          return 0;
      }

        private unsafe void spotfix(IntPtr pBuffer, int BufferLength)
        {
            // Works only when the crop is set, the hole list is non-empty and the dark image
            // matches the video size, so the coordinates fit this frame.
            if (w == 0 || h == 0) { return; }
            if ( pForm.holes == null || pForm.holes.Length == 0) { return; }
            Size sz = pForm.DarkImageSize;
            if (sz.Width != m_videoWidth || sz.Height != m_videoHeight) { return; }
            byte * pbuf = (byte *)(void *)pBuffer;
            int xx, yy, offset;
            Byte val = pForm.S.current.darkpoint ? (Byte)255 : (Byte)0;
            for (int i = 0; i < pForm.holes.Length; i++)
            {
                xx = pForm.holes[i].X;
                yy = pForm.holes[i].Y;
                // The buffer is bottom-up, so image row yy is buffer row height-1-yy. For 640x480
                // RGB24 and point (100,10): row 469, offset 1920*469 + 3*100 = 900780.
                yy = m_videoHeight - 1 - yy;
                offset = m_stride * yy + m_length * xx;
                for (int j = 0; j < m_length; j++)
                {
                    pbuf[offset + j] = val;
                }
            }
        }

      /// <summary>
      /// Runs on the UI thread, queued by BufferCB.
      /// </summary>
      private void OnCaptureDone()
      {
          try
          {
              if (sampleGrabber == null) { return; }
              // Requires a width divisible by 4 and both sides between 32 and 4096, so the
              // unpadded m_stride matches the DIB rows.
              if ((m_videoWidth & 3) != 0 ||
                  m_videoWidth < 32 || m_videoWidth > 4096 ||
                  m_videoHeight < 32 || m_videoHeight > 4096)
              {
                  return;
              }

              // convert captured data to a image
              GCHandle handle = GCHandle.Alloc(frameArray, GCHandleType.Pinned);
              // The sample buffer holds a bottom-up DIB, so the bitmap starts at the last row and
              // walks upward. For example, a 640x480 RGB24 frame has a
              // stride of 1920, so scan0 is the array base plus 479*1920 and each next row is 1920 lower.
              // The result is an upright image. Mono's libgdiplus does not draw a 24-bit bitmap over
              // borrowed memory, so the rows are copied into a bitmap that owns its pixels.
              long scan0 = (long)handle.AddrOfPinnedObject() + (m_videoHeight - 1) * m_stride;
              bitmap = new Bitmap(m_videoWidth, m_videoHeight, PixelFormat.Format24bppRgb);
              BitmapData data = bitmap.LockBits(new Rectangle(0, 0, m_videoWidth, m_videoHeight),
                  ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
              unsafe
              {
                  for (int row = 0; row < m_videoHeight; row++)
                  {
                      // Copies m_stride bytes from each source row, walking up from the last
                      // buffer row, into the next bitmap row; data.Stride is the destination
                      // capacity.
                      Buffer.MemoryCopy((void*)(scan0 - row * m_stride), (void*)(data.Scan0 + row * data.Stride), data.Stride, m_stride);
                  }
              }
              bitmap.UnlockBits(data);
              handle.Free();

              if (f != null)
              {
                  // Called synchronously with the full frame before cropping, so handlers see the
                  // bitmap before the display copy is drawn.
                  f(bitmap);
              }

              // The crop is clamped to the frame. For 640 wide, X=320 and W=320 give 160 to 480;
              // X=600 and W=200 give 500 to 639.
              int left = (x - w / 2) < 0 ? 0 : x - w / 2;
              int right = (x + w / 2) < m_videoWidth ? x + w / 2 : m_videoWidth - 1;
              int top = (y - h / 2) < 0 ? 0: y - h / 2;
              int bottom = (y + h / 2) < m_videoHeight ? y + h / 2 : m_videoHeight - 1;

              // The display bitmap follows the picture box's current size; replacing it also drops
              // the Graphics bound to the old one.
              if (dspbmp == null || 
                  dspbmp.Width != PB.Width || dspbmp.Height != PB.Height)
              {
                  if (dspbmp != null) { dspbmp.Dispose(); }
                  dspbmp = new Bitmap(PB.Width, PB.Height, PixelFormat.Format24bppRgb);
                  if (g != null) { g.Dispose(); g = null; }
              }

              try
              {
                  if (g == null)
                  {
                      g = Graphics.FromImage(dspbmp);
                      g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                  }

                  // Scales the crop rectangle to fill dspbmp with bicubic interpolation.
                  g.DrawImage(bitmap, new System.Drawing.Rectangle(0, 0, dspbmp.Width, dspbmp.Height),
                    new Rectangle(left, top, right - left, bottom - top), System.Drawing.GraphicsUnit.Pixel);
              
                  if (j != null)
                  {
                      // Handlers get the same dspbmp instance every frame until the picture box
                      // size changes, and the next frame draws over it.
                      j(dspbmp);
                  }
              }
              catch (Exception E)
              {
                  MSG.MSGBOX(
                      E.ToString(),
                      MSG.BeepType.MB_ICONHAND);
              }
              finally
              {
                  // Set even when drawing or a handler threw.
                  updatedFlag = true;
              }
          }
            catch (Exception E)
          {
              MSG.MSGBOX(MSG.dscp(11, pForm.S) + E.ToString(),
                  MSG.BeepType.MB_ICONHAND);
          }
          finally
          {
              // Restored even after an error, so BufferCB can hand over the next frame.
              capturedFlag = true;
          }
      }

    /// <summary>
    /// <P> Release all interfaces.</P>
    /// </summary>
    public void CloseInterfaces()
    {
      try
      {
            if (mediaControl != null)
            {
                // The graph is stopped first, and the short wait gives streaming time to end
                // before the window, callback and objects are torn down.
                mediaControl.Stop();
                Thread.Sleep(100);
                mediaControl = null;
            }
            if (mediaEvent != null)
            {
                mediaEvent.SetNotifyWindow(IntPtr.Zero,
                    WM_GRAPHNOTIFY, IntPtr.Zero);
                mediaEvent = null;
            }
            if (videoWindow != null)
            {
                // The video window is hidden and unparented before the graph is released, so it no
                // longer sits inside the panel.
                videoWindow.put_Visible(
                    DsHlp.OAFALSE);
                videoWindow.put_Owner(IntPtr.Zero);
                videoWindow = null;
            }
            if (grabFilter != null)
            {
                // Same object as sampleGrabber, which is released below.
                grabFilter = null;
            }
            if (sampleGrabber != null)
            {
                // The callback is cleared before release, so the grabber no longer calls BufferCB
                // on this form.
                sampleGrabber.SetCallback(null, 0);
                Marshal.ReleaseComObject(sampleGrabber);
                sampleGrabber = null;
            }
            if (captureGraphBuilder != null)
            {
                Marshal.ReleaseComObject(
                    captureGraphBuilder);
                captureGraphBuilder = null;
            }
            if (graphBuilder != null)
            {
                Marshal.ReleaseComObject(graphBuilder);
                graphBuilder = null;
            }
            // Each field is set to null once handled, so a second call skips it. An exception ends
            // the sequence at that step and is reported.
            if (captureFilter != null)
            {
                captureFilter.Stop();
                Marshal.ReleaseComObject(captureFilter);
                captureFilter = null;
            }
            if (captureDevices != null)
            {
                foreach (DsDevice d in captureDevices)
                {
                    d.Dispose();
                }
                captureDevices = null;
            }
      }
      catch( Exception ee )
      {
        MSG.MSGBOX(MSG.dscp(12, pForm.S) + ee.ToString(),
            MSG.BeepType.MB_ICONHAND);
      }
    }

        /// <summary>
        ///	<P>Show Property Page dialog for specific filter
        /// the dialog must be called from same Thread object that
        /// will be later created by main Windows message loop.</P>
        /// </summary>
        public void ShowDetailPropertyPages()
        {
            DsCAUUID caGUID = new DsCAUUID();

            if (null == specifyPropertyPages)
                return;
            try
            {
                // GetPages returns a CAUUID with page class IDs in task memory, which the finally
                // block frees.
                int hr = specifyPropertyPages.GetPages(out caGUID);
                if (hr != 0)
                    Marshal.ThrowExceptionForHR(hr);

                object obj = (object)specifyPropertyPages;
                // Shows a modal property frame over this form for the single filter object; the
                // HRESULT is not checked and exceptions are swallowed.
                hr = OleCreatePropertyFrame(this.Handle, 30, 30, null,
                        1, ref obj,
                        caGUID.cElems, caGUID.pElems, 0, 0, IntPtr.Zero);
            }
            catch(Exception)
            {
            }
            finally
            {
                if (caGUID.pElems != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(caGUID.pElems);
            }
        }

        // Retrieve the interface used by the property dialog
        public ISpecifyPropertyPages GetShowCapPinDialog(ICaptureGraphBuilder2 bld,
			IBaseFilter flt, IntPtr hwnd)
        {
            int hr;
            object o = null;
            ISpecifyPropertyPages pPag  = null;  // ISpecifyPropertyPages

            try
            {
                // Try the output pin
                Guid cat = PinCategory.Capture;
                Guid med = MediaType.Interleaved;
                Guid iid = typeof(IAMStreamConfig).GUID;
                // Tries the interleaved capture pin first, then the video capture pin, and returns
                // null when neither has IAMStreamConfig.
                hr = bld.FindInterface(ref cat, ref med, flt, ref iid, out o);
                if (hr != 0)
                {		// If that fails, try the video pin
                    med = MediaType.Video;
                    hr = bld.FindInterface(ref cat, ref med, flt, ref iid, out o);
                    if (hr != 0)
                    {
                        return null;
                    }
                }

                // Returns null when the stream config object does not also expose
                // ISpecifyPropertyPages.
                pPag = o as ISpecifyPropertyPages;
                return pPag;
            }
            catch
            {
                return null;
            }
        }

    public void ShowTunerPinDialog(string title)
    {
       // Needs a successful initialization, since it passes the capture builder and the capture
       // filter.
       DsUtils.ShowTunerPinDialog(captureGraphBuilder, captureFilter, this.Handle, title);
    }

    public void ShowCrossbarDialog(string title)
    {
        DsUtils.ShowCrossbarDialog(captureGraphBuilder, captureFilter, this.Handle, title);
    }

    [DllImport("Kernel32.dll", EntryPoint="RtlMoveMemory")]
    private static extern void CopyMemory(IntPtr Destination, IntPtr Source, [MarshalAs(UnmanagedType.U4)] uint Length);

    /// <summary>
    /// ppUnk is passed by reference, marshalled as a one-element array of interface pointers
    /// matching cObjects = 1.
    /// </summary>
    [DllImport("olepro32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    private static extern int OleCreatePropertyFrame(IntPtr hwndOwner, int x, int y,
                            string lpszCaption, int cObjects,
                            [In, MarshalAs(UnmanagedType.Interface)] ref object ppUnk,
                            int cPages, IntPtr pPageClsID, int lcid, int dwReserved, IntPtr pvReserved);

    }
}
