// Stand-in for DirectShowLib, the .NET wrapper of Windows' DirectShow media framework, which is
// not rebuilt: the types and members VideoFrameSampler names. Creating a filter graph or filter
// throws NotSupportedException, which the Ticker reports as a background video it could not load.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public interface IBaseFilter { }
    public interface IMediaSample { }
    public interface IReferenceClock { }

    public interface IEnumMediaTypes
    {
        int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched);
    }

    public interface IPin
    {
        int EnumMediaTypes(out IEnumMediaTypes ppEnum);
    }

    public interface IFilterGraph2
    {
        int AddSourceFilter(string lpcwstrFileName, string lpcwstrFilterName, out IBaseFilter ppFilter);
        int AddFilter(IBaseFilter pFilter, string pName);
        int Connect(IPin ppinOut, IPin ppinIn);
    }

    public interface IMediaControl
    {
        int Run();
        int Stop();
    }

    public interface IMediaEvent
    {
        int GetEventHandle(out IntPtr hEvent);
        int GetEvent(out EventCode lEventCode, out IntPtr lParam1, out IntPtr lParam2, int msTimeout);
        int FreeEventParams(EventCode lEvCode, IntPtr lParam1, IntPtr lParam2);
    }

    public interface IMediaFilter
    {
        int SetSyncSource(IReferenceClock pClock);
    }

    public interface IMediaPosition
    {
        int put_CurrentPosition(double pllTime);
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double SampleTime, IMediaSample pSample);
        int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    public interface ISampleGrabber
    {
        int SetMediaType(AMMediaType pmt);
        int GetConnectedMediaType(AMMediaType pmt);
        int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
    }

    /// <summary>The DirectShow filter graph; it needs Windows.</summary>
    public class FilterGraph
    {
        /// <summary>
        /// This stub throws on construction, whereas the library's FilterGraph creates the
        /// DirectShow filter graph COM object.
        /// </summary>
        public FilterGraph() { throw new NotSupportedException("DirectShow is not available on this system"); }
    }

    public class SampleGrabber
    {
        public SampleGrabber() { throw new NotSupportedException("DirectShow is not available on this system"); }
    }

    public class NullRenderer
    {
        public NullRenderer() { throw new NotSupportedException("DirectShow is not available on this system"); }
    }

    public enum PinDirection { Input, Output }

    /// <summary>
    /// Only Complete is defined here; the library's enum lists many more DirectShow event codes.
    /// </summary>
    public enum EventCode { Complete = 0x01 }

    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public bool fixedSizeSamples;
        public bool temporalCompression;
        public int sampleSize;
        public Guid formatType;
        public IntPtr unkPtr;
        public int formatSize;
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential)]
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
        public Rectangle SrcRect;
        public Rectangle TargetRect;
        public int BitRate;
        public int BitErrorRate;
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader;

        [StructLayout(LayoutKind.Sequential)]
        public struct Rectangle { public int Left, Top, Right, Bottom; }
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
        public static readonly Guid Stream = new Guid("E436EB83-524F-11CE-9F53-0020AF0BA770");
    }

    public static class MediaSubType
    {
        public static readonly Guid RGB24 = new Guid("E436EB7D-524F-11CE-9F53-0020AF0BA770");
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589F80-C356-11CE-BF01-00AA0055595A");
    }

    public static class DsError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0) Marshal.ThrowExceptionForHR(hr);
        }
    }

    public static class DsFindPin
    {
        public static IPin ByDirection(IBaseFilter vSource, PinDirection vDir, int iIndex)
        {
            // The library returns the filter's pin of the given direction and index; this stub
            // throws for every call.
            throw new NotSupportedException("DirectShow is not available on this system");
        }
    }

    public static class DsUtils
    {
        /// <summary>
        /// Unlike the library, which also releases the COM reference in unkPtr, this stub only
        /// frees the format block.
        /// </summary>
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType == null) return;
            if (mediaType.formatPtr != IntPtr.Zero) Marshal.FreeCoTaskMem(mediaType.formatPtr);
            mediaType.formatPtr = IntPtr.Zero;
            mediaType.formatSize = 0;
        }
    }
}
