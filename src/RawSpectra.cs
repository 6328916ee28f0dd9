/*
 * Wraps a native raw spectrum of complex samples, created either with a requested length or over a
 * caller's preallocated Complex array. The samples are exposed as a ComplexArray view.
 * CreateSpectra turns the raw spectrum into a new native spectra object, whose pointer
 * Spectra.Create then wraps.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class RawSpectra : IDisposable
{

    protected IntPtr rsp;

    [DllImport("native")]
    protected static extern IntPtr RawSpectra_Create(System.Int32 len);

    [DllImport("native")]
    protected static extern IntPtr RawSpectra_CreatePreallocated(Complex[] arr, System.Int32 len);

    [DllImport("native")]
    protected static extern IntPtr RawSpectra_Samples(IntPtr raw);

    [DllImport("native")]
    protected static extern System.Int32 RawSpectra_NumSamples(IntPtr raw);

    [DllImport("native")]
    protected static extern void RawSpectra_Dispose(IntPtr raw);

    [DllImport("native")]
    protected static extern IntPtr Spectra_CreateFromRaw(IntPtr raw);

    [DllImport("native")]
    protected static extern IntPtr Spectra_CreateFromRawPreallocated(IntPtr raw, Complex[] arr, System.Int32 len);

    public ComplexArray spectra;

    protected RawSpectra() {}

    public static RawSpectra Create(System.Int32 len)
    {
        RawSpectra raw = new RawSpectra();

        raw.rsp = RawSpectra_Create(len);
        fft.checkError();

        raw.spectra = new ComplexArray(RawSpectra_Samples(raw.rsp), RawSpectra_NumSamples(raw.rsp));
        fft.checkError();

        return raw;
    }

    /// <summary>
    /// Holds the caller's preallocated array for the wrapper's lifetime; only the array overload
    /// sets it.
    /// </summary>
    protected Complex[] handle;

    public static RawSpectra Create(Complex[] preallocated)
    {
        RawSpectra raw = new RawSpectra();

        int len = preallocated.Length;
        raw.rsp = RawSpectra_CreatePreallocated(preallocated, len);
        fft.checkError();

        // The length comes from the native side after creation, not from preallocated.Length.
        raw.spectra = new ComplexArray(RawSpectra_Samples(raw.rsp), RawSpectra_NumSamples(raw.rsp));
        fft.checkError();

        raw.handle = preallocated;

        return raw;
    }

    public System.Int32 len {
        get { return spectra.len; }
    }

    /* IDisposable */

    private bool disposed = false;

    public bool isDisposed { get { return disposed; } }
    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            // The view is disposed before the native object it points into.
            spectra.Dispose();
            spectra = null;
            RawSpectra_Dispose(rsp);
            fft.checkErrorAsWarning();
            rsp = System.IntPtr.Zero;

            disposed = true;
        }
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

	~ RawSpectra() {
        Dispose(false);
    }

    /// <summary>
    /// Returns a new native pointer; this object keeps no reference to it.
    /// </summary>
    public IntPtr CreateSpectra()
    {
        IntPtr spectra = Spectra_CreateFromRaw(rsp);
        fft.checkError();
        return spectra;
    }

    /// <summary>
    /// Same, but the new spectra uses preallocated, passing its Length as the size.
    /// </summary>
    public IntPtr CreateSpectra(Complex[] preallocated)
    {
        IntPtr spectra = Spectra_CreateFromRawPreallocated(rsp, preallocated, preallocated.Length);
        fft.checkError();
        return spectra;
    }

    public static implicit operator IntPtr(RawSpectra raw) { return raw.rsp; }

}
