/*
 * Wraps a native window envelope. It is either a custom envelope whose samples are exposed as a
 * FloatArray, or a Hamming window of a given length or of one of two fixed sizes. Each factory
 * checks for native errors after creation, and the implicit conversion hands the native pointer to
 * other native calls.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class Envelope : IDisposable
{
    [DllImport("native")]
    private static extern IntPtr Envelope_CreateCustom(int len);
    [DllImport("native")]
    private static extern IntPtr Envelope_CustomSamples(IntPtr e);
    [DllImport("native")]
    private static extern int Envelope_CustomNumSamples(IntPtr e);

    [DllImport("native")]
    private static extern IntPtr Envelope_CreateHamming(int len);
    [DllImport("native")]
    private static extern IntPtr Envelope_CreateHamming4k();
    [DllImport("native")]
    private static extern IntPtr Envelope_CreateHamming16k();
    [DllImport("native")]
    private static extern void Envelope_Dispose(IntPtr e);

    private IntPtr env;

    /// <summary>
    /// isCustom stays false unless CreateCustom sets it.
    /// </summary>
    private Envelope() {
        bCustom = false;
    }

    public static Envelope CreateCustom(int numSamples)
    {
        Envelope env = new Envelope();

        env.env = Envelope_CreateCustom(numSamples);
        fft.checkError();

        env.bCustom = true;

        // The samples view is sized by the count the native side reports, not by numSamples.
        env.custom= new FloatArray(Envelope_CustomSamples(env.env), Envelope_CustomNumSamples(env.env));
        fft.checkError();

        return env;
    }

    public static Envelope CreateHamming(int numSamples)
    {
        Envelope env = new Envelope();

        env.env = Envelope_CreateHamming(numSamples);
        fft.checkError();
        // Hamming envelopes get an empty view at a zero pointer, so custom is non-null until
        // Dispose.
        env.custom = new FloatArray(IntPtr.Zero, 0);
        return env;
    }

    public static Envelope CreateHamming4k()
    {
        Envelope env = new Envelope();

        env.env = Envelope_CreateHamming4k();
        fft.checkError();
        env.custom = new FloatArray(IntPtr.Zero, 0);
        return env;
    }

    public static Envelope CreateHamming16k()
    {
        Envelope env = new Envelope();

        env.env = Envelope_CreateHamming16k();
        fft.checkError();
        env.custom = new FloatArray(IntPtr.Zero, 0);
        return env;
    }

    private bool bCustom;
    public FloatArray custom;

    public bool isCustom { get { return bCustom; } }

    /* IDisposable */

    private bool disposed = false;

    public bool isDisposed { get { return disposed; } }
    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            // On both the Dispose and finalizer paths, this drops the reference to custom and
            // releases the native envelope through Envelope_Dispose.
            custom = null;
            Envelope_Dispose(env);
            fft.checkErrorAsWarning();

            disposed = true;
            env = System.IntPtr.Zero;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~Envelope() {
        Dispose(false);
    }

    public static implicit operator IntPtr(Envelope env) { return env.env; }
}
