/*
 * Wraps a native chromatic spectrum and exposes its spectra, its bands and a shared frequency
 * table as FloatArray views over native memory. The three factories differ only in where the
 * native pointer comes from: the band process of one Spectra, the difference between two Spectra,
 * or a pointer the caller supplies. Each factory checks for native errors after every call.
 * Dispose frees the arrays and the native object, except for instances made by Create, which start
 * out marked disposed.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class ChromaticSpectra : IDisposable
{
    /// <summary>
    /// Converts a sample count to seconds; for example, 22050 samples at 44100 Hz gives 0.5.
    /// </summary>
    public static float time(int numSamples, int sampleRate)
    {
        return (float)numSamples / sampleRate;
    }

    [DllImport("native")]
    private static extern int ChromaticSpectra_Peak(IntPtr csp);
    [DllImport("native")]
    private static extern float ChromaticSpectra_Max(IntPtr csp);
    [DllImport("native")]
    private static extern int ChromaticSpectra_NumBands(IntPtr csp);
    [DllImport("native")]
    private static extern IntPtr ChromaticSpectra_Bands(IntPtr csp);
    [DllImport("native")]
    private static extern int ChromaticSpectra_NumSpectra(IntPtr csp);
    [DllImport("native")]
    private static extern IntPtr ChromaticSpectra_Spectra(IntPtr csp);
    [DllImport("native")]
    private static extern IntPtr ChromaticSpectra_Frequencies();
    [DllImport("native")]
    private static extern void ChromaticSpectra_SetA5(float value);
    [DllImport("native")]
    private static extern float ChromaticSpectra_GetA5();
    [DllImport("native")]
    private static extern void ChromaticSpectra_Dispose(IntPtr csp);

    private IntPtr csp;

    public FloatArray spectra;
    public FloatArray frequencies;
    public FloatArray bands;

    /// <summary>
    /// Private, so instances come only from the factories.
    /// </summary>
    private ChromaticSpectra() { }

    public static ChromaticSpectra Create_BandProcess(Spectra sp, float time)
    {
        ChromaticSpectra cspec = new ChromaticSpectra();

        cspec.csp = sp.CreateChromaticBandSpectra(time);
        fft.checkError();

        cspec.spectra = new FloatArray(ChromaticSpectra_Spectra(cspec.csp), ChromaticSpectra_NumSpectra(cspec.csp));
        fft.checkError();

        // This must come after the spectra line, because len reads spectra.len. While spectra is
        // null, len returns 0, so the frequency table is sized to the spectrum count.
        cspec.frequencies = new FloatArray(ChromaticSpectra_Frequencies(), cspec.len);
        fft.checkError();
        cspec.bands = new FloatArray(ChromaticSpectra_Bands(cspec.csp), ChromaticSpectra_NumBands(cspec.csp));
        fft.checkError();

        return cspec;
    }

    /// <summary>
    /// Wraps a pointer produced elsewhere.
    /// </summary>
    public static ChromaticSpectra Create(System.IntPtr csp)
    {
        ChromaticSpectra cspec = new ChromaticSpectra();

        cspec.csp = csp;

        cspec.spectra = new FloatArray(ChromaticSpectra_Spectra(cspec.csp), ChromaticSpectra_NumSpectra(cspec.csp));
        fft.checkError();

        cspec.frequencies = new FloatArray(ChromaticSpectra_Frequencies(), cspec.len);
        fft.checkError();
        cspec.bands = new FloatArray(ChromaticSpectra_Bands(cspec.csp), ChromaticSpectra_NumBands(cspec.csp));
        fft.checkError();

        // Marked disposed at once, so Dispose neither frees the arrays nor calls
        // ChromaticSpectra_Dispose; it only clears csp.
        cspec.disposed = true;
        return cspec;
    }
	
	static public ChromaticSpectra DeltaCreate(Spectra sp1, Spectra sp0, float time)
	{
		ChromaticSpectra cspec = new ChromaticSpectra();

        // The native pointer comes from the difference of sp1 against sp0, via
        // Spectra.DeltaCreate.
        cspec.csp = Spectra.DeltaCreate(sp1, sp0, time);

        cspec.spectra = new FloatArray(ChromaticSpectra_Spectra(cspec.csp), ChromaticSpectra_NumSpectra(cspec.csp));
        fft.checkError();

        cspec.frequencies = new FloatArray(ChromaticSpectra_Frequencies(), cspec.len);
        fft.checkError();
        cspec.bands = new FloatArray(ChromaticSpectra_Bands(cspec.csp), ChromaticSpectra_NumBands(cspec.csp));
        fft.checkError();

		return cspec;
	}

    public static int BandCount()
    {
        // Queried with a zero pointer, so no instance is needed.
        return ChromaticSpectra_NumBands(System.IntPtr.Zero);
    }

    public static int SpectrumCount()
    {
        return ChromaticSpectra_NumSpectra(System.IntPtr.Zero);
    }

    public    int     peak { get { return ChromaticSpectra_Peak(csp); } }
    /// <summary>
    /// Returns 0 until spectra is assigned, and again after disposal sets it to null.
    /// </summary>
    public    int     len { get { if (spectra != null) return spectra.len; else return 0; } }
    public    float   max { get { return ChromaticSpectra_Max(csp); } }
    /// <summary>
    /// The getter and setter pass no handle, so the value is not tied to this instance.
    /// </summary>
    public    float   A5 { get { return ChromaticSpectra_GetA5(); } set { ChromaticSpectra_SetA5(value); } }

    public static implicit operator System.IntPtr(ChromaticSpectra chrom) { return chrom.csp; }
    
    /* IDisposable */

    private bool disposed = false;

    public bool isDisposed { get { return disposed; } }
    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            if (disposing)
            {
                fft.SafeDispose(spectra);
                spectra = null;
                fft.SafeDispose(frequencies);
                frequencies = null;
                fft.SafeDispose(bands);
                bands = null;
            }
            ChromaticSpectra_Dispose(csp);
            fft.checkErrorAsWarning();
            disposed = true;
        }
        // Runs even when the object is already disposed, so the pointer is cleared after any
        // Dispose call.
        csp = System.IntPtr.Zero;
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~ ChromaticSpectra() {
        Dispose(false);
    }
}
