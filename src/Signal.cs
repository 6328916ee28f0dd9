/*
 * Wraps a native signal pointer supplied by the caller. Its samples are exposed as a ComplexArray,
 * and a float array is filled through ifft_finalize_mono. Dispose releases the native signal and
 * clears the pointer.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class Signal : IDisposable
{

    [DllImport("native")]
    protected static extern System.Int32 Signal_NumSamples(IntPtr s);
    [DllImport("native")]
    protected static extern IntPtr Signal_Samples(IntPtr s);
    [DllImport("native")]
    protected static extern void Signal_Dispose(IntPtr s);
    [DllImport("native")]
    protected static extern void ifft_finalize_mono(IntPtr signal, float[] samplesOut);

    protected IntPtr sig;
    public ComplexArray samples;

    protected Signal() { }

    /// <summary>
    /// Takes an existing pointer; the sample view is sized by Signal_NumSamples.
    /// </summary>
    public static Signal Create(IntPtr s)
    {
        Signal sig = new Signal();

        sig.sig = s;

        sig.samples = new ComplexArray(Signal_Samples(sig.sig), Signal_NumSamples(sig.sig));
        fft.checkError();

        return sig;
    }

    public System.Int32 len
    {
        get { return samples.len; }
    }

    /// <summary>
    /// Reuses the caller's array when it is long enough. A null array is allocated at len, and a
    /// shorter one is grown to len; for example, 512 floats for a 1024-sample signal become 1024.
    /// Longer arrays are kept as they are.
    /// </summary>
    public void GetSamples(ref float[] samples)
    {
        if (samples == null)
        {
            samples = new float[len];
        }
        else if (samples.Length < len)
        {
            Array.Resize<float>(ref samples, len);
        }

        ifft_finalize_mono(sig, samples);
    }
    /* IDisposable */

    private bool disposed = false;

    public bool isDisposed { get { return disposed; } }
    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            if (!disposing)
            {
                fft.SafeDispose(samples as IDisposable);
            }
            Signal_Dispose(sig);
            fft.checkErrorAsWarning();
            disposed = true;
            sig = System.IntPtr.Zero;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~Signal() {
        Dispose(false);
    }

    public static implicit operator System.IntPtr(Signal sig) { return sig.sig; }
}
