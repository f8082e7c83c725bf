/*
 * Declares a COM image list interface and the value structs its methods exchange with native code.
 * Every method uses PreserveSig, so each one returns the raw HRESULT as an int instead of
 * throwing, and callers must check it; outputs come back through ref parameters. Method order
 * fixes the vtable slot each call maps to, so reordering or removing a member breaks every call
 * after it. The structs use the default sequential layout, so their field order is their native
 * layout.
 */
namespace Syretro.Machine {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    
    /// <summary>
    /// The GUID is the interface ID used when a COM object is queried for this interface.
    /// InterfaceIsIUnknown places the first declared method right after the three IUnknown slots.
    /// </summary>
    [ComImport(), Guid("46EB5926-582E-4017-9FDF-E8998DAA0950"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface INativeImageList {
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Add(IntPtr image, IntPtr mask, ref int index);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ReplaceIcon(int index, IntPtr icon, ref int result);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetOverlayImage(int image, int overlay);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Replace(int index, IntPtr image, IntPtr mask);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int AddMasked(IntPtr image, int maskColor, ref int index);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Draw(ref NativeDrawParams parameters);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Remove(int index);
        
        /// <summary>
        /// A nonzero icon handle in icon is meaningful only when the returned HRESULT signals
        /// success.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetIcon(int index, int flags, ref IntPtr icon);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetImageInfo(int index, ref NativeItemInfo info);
        
        /// <summary>
        /// source is marshaled as a COM interface pointer, so it must be an object that implements
        /// this same interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Copy(int destinationIndex, INativeImageList source, int sourceIndex, int flags);
        
        /// <summary>
        /// result receives a raw interface pointer for riid. Under COM rules the caller owns that
        /// reference and must release it, for example with Marshal.Release.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Merge(int firstIndex, INativeImageList other, int secondIndex, int dx, int dy, ref System.Guid riid, ref IntPtr result);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Clone(ref System.Guid riid, ref IntPtr result);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetImageRect(int index, ref NativeRect rect);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetIconSize(ref int width, ref int height);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetIconSize(int width, int height);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetImageCount(ref int result);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetImageCount(int count);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetBkColor(int color, ref int previousColor);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetBkColor(ref int color);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int BeginDrag(int index, int dx, int dy);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int EndDrag();
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int DragEnter(IntPtr window, int x, int y);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int DragLeave(IntPtr window);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int DragMove(int x, int y);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetDragCursorImage(ref INativeImageList other, int index, int dx, int dy);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int DragShowNolock(int show);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetDragImage(ref NativePointF point, ref NativePointF hotspot, ref System.Guid riid, ref IntPtr result);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetItemFlags(int index, ref int flags);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetOverlayImage(int overlay, ref int index);
    }
    
    /// <summary>
    /// Passed by ref to Draw, so field order and types fix the layout native code reads. The IntPtr
    /// fields make the struct size differ between 32-bit and 64-bit processes.
    /// </summary>
    internal struct NativeDrawParams {
        
        public int Size;
        
        public IntPtr Handle;
        
        public int Index;
        
        public IntPtr Context;
        
        public int X;
        
        public int Y;
        
        public int Width;
        
        public int Height;
        
        public int BitmapX;
        
        public int BitmapY;
        
        public int BackgroundColor;
        
        public int ForegroundColor;

        public int Style;
        
        public int RasterOperation;

        public int State;

        public int Frame;

        public int EffectColor;
    }
    
    /// <summary>
    /// Passed by ref to native code, so the field order fixes the native layout, including the
    /// nested rectangle struct at the end.
    /// </summary>
    internal struct NativeItemInfo {
        public IntPtr Image;
        public IntPtr Mask;
        /// <summary>
        /// These two placeholders keep ImageRect at the offset native code expects; removing them
        /// would shift it.
        /// </summary>
        public int Unused1;
        public int Unused2;
        public NativeRect ImageRect;
    }
    
    /// <summary>
    /// Four floats in Left, Top, Right, Bottom order, each 4 bytes, give 16 bytes with no padding.
    /// The struct is filled by GetImageRect and nested at the end of NativeItemInfo.
    /// </summary>
    internal struct NativeRect {
        
        public float Left;
        
        public float Top;
        
        public float Right;
        
        public float Bottom;
    }
    
    /// <summary>
    /// Two floats, X then Y, filled by GetDragImage through its ref parameters.
    /// </summary>
    internal struct NativePointF {
        public float X;
        public float Y;
    }
}
