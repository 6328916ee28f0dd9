/*
 * Wraps a native beat-analysis object behind IDisposable. Create builds the native handle first,
 * then three ChromaticSpectra views over its beats, energies and variances outputs. Callers pass
 * chromatic spectra to process, poll ready, and read the b, e and v arrays or the per-index
 * histories. Every call goes through the handle bt, so none of them can be used once Dispose has
 * set it to zero.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;


public class BeatSpectra : IDisposable
{
    [DllImport("native")]
    private static extern IntPtr BeatSpectra_Create();
    [DllImport("native")]
    private static extern void BeatSpectra_Process(IntPtr bt, IntPtr chrom);
    [DllImport("native")]
    private static extern IntPtr BeatSpectra_GetBeats(IntPtr bt);
    [DllImport("native")]
    private static extern IntPtr BeatSpectra_GetEnergies(IntPtr bt);
    [DllImport("native")]
    private static extern IntPtr BeatSpectra_GetVariances(IntPtr bt);
    [DllImport("native")]
    private static extern void BeatSpectra_Dispose(IntPtr bt);
    [DllImport("native")]
    private static extern int BeatSpectra_Ready(IntPtr bt);
    [DllImport("native")]
    private static extern int ChromaticSpectra_NumBands(IntPtr csp);
    [DllImport("native")]
    private static extern int ChromaticSpectra_NumSpectra(IntPtr csp);
    [DllImport("native")]
    private static extern int BeatSpectra_NumHistories(IntPtr bt);
    [DllImport("native")]
    private static extern IntPtr BeatSpectra_BeatSpectraHistory(IntPtr bt, Int32 index);
    [DllImport("native")]
    private static extern IntPtr BeatSpectra_BeatBandHistory(IntPtr bt, Int32 index);
    [DllImport("native")]
    private static extern int BeatSpectra_NumSpectra(IntPtr csp);
    [DllImport("native")]
    private static extern int BeatSpectra_NumBands(IntPtr csp);

    /// <summary>
    /// Native handle, set only by Create; every extern call passes it, and Dispose resets it to
    /// zero.
    /// </summary>
    IntPtr bt;

    public ChromaticSpectra beats;
    public ChromaticSpectra energies;
    public ChromaticSpectra variances;

    public BeatSpectra() { }

    public static BeatSpectra Create()
    {
        BeatSpectra spectra = new BeatSpectra();

        // The native object has to exist before the three views below, because each view is built
        // from a pointer that it returns.
        spectra.bt = BeatSpectra_Create();

        spectra.beats = ChromaticSpectra.Create(BeatSpectra_GetBeats(spectra.bt));
        spectra.energies = ChromaticSpectra.Create(BeatSpectra_GetEnergies(spectra.bt));
        spectra.variances = ChromaticSpectra.Create(BeatSpectra_GetVariances(spectra.bt));

        return spectra;
    }

    /// <summary>
    /// The native side reports readiness as an int, and only the value 1 counts as true.
    /// </summary>
    public bool ready { get { return BeatSpectra_Ready(bt) == 1 ? true : false; } }
    public void process(ChromaticSpectra append)
    {
        // The ChromaticSpectra argument converts implicitly to its native pointer.
        BeatSpectra_Process(bt, append);
    }
    /// <summary>
    /// b, e and v expose the spectra arrays of beats, energies and variances.
    /// </summary>
    public FloatArray b { get { return beats.spectra; } }
    public FloatArray e { get { return energies.spectra; } }
    public FloatArray v { get { return variances.spectra; } }

    private bool disposed = false;

    public bool isDisposed { get { return disposed; } }

    protected void Dispose(bool disposing)
    {
        if (!disposed)
        {
            // The views are disposed only on an explicit Dispose. They were made with
            // ChromaticSpectra.Create, which marks them disposed from the start, so this only
            // clears their pointers.
            if (disposing)
            {
                beats.Dispose();
                energies.Dispose();
                variances.Dispose();
            }

            // Releases the native object on both the Dispose and the finalizer paths.
            BeatSpectra_Dispose(bt);
            bt = System.IntPtr.Zero;

            disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~BeatSpectra()
    {
        Dispose(false);
    }

    /// <summary>
    /// Entry at index of the history, read with BeatSpectra_NumSpectra elements.
    /// </summary>
    public FloatArray SpectraHistory(int index)
    {
        return new FloatArray(BeatSpectra_BeatSpectraHistory(bt, index), BeatSpectra_NumSpectra(bt));
    }

    /// <summary>
    /// Same, but sized by BeatSpectra_NumBands.
    /// </summary>
    public FloatArray BandHistory(int index)
    {
        return new FloatArray(BeatSpectra_BeatBandHistory(bt, index), BeatSpectra_NumBands(bt));
    }

    public FloatArray[] SpectraHistory()
    {
        // One FloatArray per history entry; a count of zero gives an empty array.
        int numHistories = BeatSpectra_NumHistories(bt);
        FloatArray[] ret = new FloatArray[numHistories]; 
        for (int i = 0; i < numHistories; ++i)
        {
            ret[i] = SpectraHistory(i);
        }

        return ret;
    }
    public FloatArray[] BandHistory()
    {
        int numHistories = BeatSpectra_NumHistories(bt);
        FloatArray[] ret = new FloatArray[numHistories]; 
        for (int i = 0; i < numHistories; ++i)
        {
            ret[i] = BandHistory(i);
        }

        return ret;
    }
    public static implicit operator System.IntPtr(BeatSpectra beat) { return beat.bt; }
}
