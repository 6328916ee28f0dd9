/*
 * Wraps a native complex spectrum and connects it to chromatic analysis. Instances come from four
 * factories: a fresh native buffer of a given length, a conversion from a RawSpectra, or either of
 * those built over a caller's preallocated Complex array. The CreateChromatic methods and
 * DeltaCreate run the native band, strict, stereo or difference processes over the wrapped
 * pointers. Each returns a new native chromatic pointer and checks for errors afterwards.
 * ChromaticSpectra's factories wrap the band and difference results.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class Spectra : IDisposable
{
    [DllImport("native")]
    protected static extern IntPtr Spectra_Create(System.Int32 len);

    [DllImport("native")]
    protected static extern IntPtr Spectra_CreatePreallocated(Complex[] arr, System.Int32 len);

    [DllImport("native")]
    protected static extern IntPtr Spectra_Samples(IntPtr sp);

    [DllImport("native")]
    protected static extern System.Int32 Spectra_NumSamples(IntPtr sp);

    [DllImport("native")]
    protected static extern void Spectra_Dispose(IntPtr sp);

    [DllImport("native")]
    protected static extern IntPtr ChromaticSpectra_StrictProcess(IntPtr sp, float time);

    [DllImport("native")]
    protected static extern IntPtr ChromaticSpectra_BandProcess(IntPtr sp, float time);

    [DllImport("native")]
    protected static extern IntPtr ChromaticSpectra_StrictProcessStereo(IntPtr l, IntPtr r, float time);

    [DllImport("native")]
    protected static extern IntPtr ChromaticSpectra_BandProcessStereo(IntPtr l, IntPtr r, float time);

	[DllImport ("native")]
	private static extern IntPtr ChromaticSpectra_DifferenceProcess(IntPtr sp1, IntPtr sp0, float time);

    protected IntPtr sp;

    public ComplexArray spectra;
    /// <summary>
    /// Keeps the preallocated array referenced while this object lives; it stays null for the
    /// length-based and plain raw factories.
    /// </summary>
    protected Complex[] handle;

    protected Spectra() { }

    /// <summary>
    /// Fresh native buffer; the view's length comes from Spectra_NumSamples rather than directly
    /// from len.
    /// </summary>
    public static Spectra Create(System.Int32 len)
    {
        Spectra spectrum = new Spectra();

        spectrum.sp = Spectra_Create(len);
        fft.checkError();

        spectrum.spectra = new ComplexArray(Spectra_Samples(spectrum.sp), Spectra_NumSamples(spectrum.sp));

        return spectrum;
    }

    public static Spectra Create(RawSpectra raw)
    {
        var spectrum = new Spectra();
        // No error check here, because RawSpectra.CreateSpectra already checks after its native
        // call.
        spectrum.sp = raw.CreateSpectra();
        spectrum.spectra = new ComplexArray(Spectra_Samples(spectrum.sp), Spectra_NumSamples(spectrum.sp));
        return spectrum;
    }

    public static Spectra Create(Complex[] preallocated)
    {
        Spectra spectrum = new Spectra();

        int len = preallocated.Length;
        spectrum.sp = Spectra_CreatePreallocated(preallocated, len);
        fft.checkError();

        spectrum.spectra = new ComplexArray(Spectra_Samples(spectrum.sp), Spectra_NumSamples(spectrum.sp));
        spectrum.handle = preallocated;

        return spectrum;
    }

    public static Spectra Create(Complex[] preallocated, RawSpectra raw)
    {
        Spectra spectrum = new Spectra();
        spectrum.sp = raw.CreateSpectra(preallocated);
        spectrum.spectra = new ComplexArray(Spectra_Samples(spectrum.sp), Spectra_NumSamples(spectrum.sp));
        spectrum.handle = preallocated;
        return spectrum;
    }


    /// <summary>
    /// Reads the view, which Dispose sets to null.
    /// </summary>
    public System.Int32 len
    {
        get { return spectra.len; }
    }

    /* IDisposable */

    private bool disposed = false;

    public bool isDisposed { get { return disposed; } }
    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            // The view is disposed first, then the native spectrum it refers to.
            spectra.Dispose();
            spectra = null;
            Spectra_Dispose(sp);
            fft.checkErrorAsWarning();
            disposed = true;
            sp = System.IntPtr.Zero;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~Spectra() {
        Dispose(false);
    }

    /// <summary>
    /// Returns a new native chromatic pointer; nothing here wraps or frees it.
    /// </summary>
    public System.IntPtr CreateChromaticBandSpectra(float time)
    {
        System.IntPtr spectra = ChromaticSpectra_BandProcess(sp, time);
        fft.checkError();
        return spectra;
    }
    public System.IntPtr CreateChromaticStrictSpectra(float time)
    {
        System.IntPtr spectra = ChromaticSpectra_StrictProcess(sp, time);
        fft.checkError();
        return spectra;
    }

    /// <summary>
    /// The stereo variants read the pointers of both channels directly. After Dispose those
    /// pointers are zero, so l and r must still be undisposed.
    /// </summary>
    public static System.IntPtr CreateChromaticBandStereoSpectra(Spectra l, Spectra r, float time)
    {
        System.IntPtr spectra = ChromaticSpectra_BandProcessStereo(l.sp, r.sp, time);
        fft.checkError();
        return spectra;
    }

    public static System.IntPtr CreateChromaticStrictStereoSpectra(Spectra l, Spectra r, float time)
    {
        System.IntPtr spectra = ChromaticSpectra_StrictProcessStereo(l.sp, r.sp, time);
        fft.checkError();
        return spectra;
    }
	
	/// <summary>
	/// Runs the difference process of sp1 against sp0; ChromaticSpectra.DeltaCreate wraps the
	/// result.
	/// </summary>
	public static System.IntPtr DeltaCreate (Spectra sp1, Spectra sp0, float time)
	{
		System.IntPtr spectra = ChromaticSpectra_DifferenceProcess(sp1.sp, sp0.sp, time);
		fft.checkError();
		return spectra;
	}
}
