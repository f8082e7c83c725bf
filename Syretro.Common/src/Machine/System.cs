namespace Syretro.Machine {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    
    /// <summary>
    /// Native COM interface bound by its GUID; calls go through the vtable, so method order here
    /// must match the native slot order exactly and no member may be added, removed or reordered.
    /// </summary>
    [ComImport(), Guid("46EB5926-582E-4017-9FDF-E8998DAA0950"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface INativeImageList {
        
        /// <summary>
        /// PreserveSig returns the raw HRESULT instead of throwing, so every caller must check the
        /// returned code itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetDisplayInfo(IntPtr source, IntPtr target, ref int result);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetItemAt(int index, IntPtr handle, ref int result);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetSize(int size, int kind);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Attach(int index, IntPtr source, IntPtr target);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ReadBuffer(IntPtr source, int length, ref int result);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int QueryDetails(ref NativeDrawParams parameters);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Reset(int index);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CreateHandle(int index, int flags, ref IntPtr handle);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetInfo(int index, ref NativeItemInfo info);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Draw(int destinationIndex, INativeImageList source, int sourceIndex, int flags);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CreateImageCopy(int firstIndex, INativeImageList other, int secondIndex, int x, int y, ref System.Guid riid, ref IntPtr result);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int FindByGuid(ref System.Guid riid, ref IntPtr result);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetColorMatrix(int index, ref NativeColor color);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetOffset(ref int width, ref int height);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetOffset(int width, int height);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetCount(ref int result);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Remove(int count);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetValue(int key, ref int value);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetSelection(ref int value);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Configure(int index, int dx, int dy);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Initialize();
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Insert(IntPtr window, int x, int y);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Delete(IntPtr window);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Resize(int x, int y);
        
        /// <summary>
        /// Passed by ref, so the native side may replace the interface reference the caller holds.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Merge(ref INativeImageList other, int index, int dx, int dy);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetMode(int mode);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int MeasureText(ref NativePointF first, ref NativePointF second, ref System.Guid riid, ref IntPtr result);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetState(int index, ref int state);
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetLevel(int kind, ref int level);
    }
    
    /// <summary>
    /// Blittable layout handed by ref to native code; field order and types define the native
    /// layout, so keep them in sequence.
    /// </summary>
    internal struct NativeDrawParams {
        
        public int Flags;
        
        public IntPtr Handle;
        
        public int Index;
        
        public IntPtr Context;
        
        public int X;
        
        public int Y;
        
        public int Width;
        
        public int Height;
        
        public int Stride;
        
        public int Pitch;
        
        public int Depth;
        
        public int Layers;

        public int Bits;
        
        public int Mask;

        public int Origin;

        public int Style;

        public int Rotation;
    }
    
    /// <summary>
    /// Passed by ref to native code, so the field order fixes the native layout, including the
    /// nested color struct at the end.
    /// </summary>
    internal struct NativeItemInfo {
        public IntPtr Source;
        public IntPtr Target;
        public int Cx;
        public int Cy;
        public NativeColor Transform;
    }
    
    /// <summary>
    /// Four consecutive floats; the order must match what the native side reads.
    /// </summary>
    internal struct NativeColor {
        
        public float Red;
        
        public float Green;
        
        public float Blue;
        
        public float Alpha;
    }
    
    /// <summary>
    /// Passed by ref as native input, so the X then Y order is part of the layout.
    /// </summary>
    internal struct NativePointF {
        public float X;
        public float Y;
    }
}
