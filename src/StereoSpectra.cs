/*
 * Splits a RawStereoSpectra into left and right RawSpectra and converts each one into a Spectra.
 * The conversion can optionally use four caller-supplied arrays, for the two raw halves and the
 * two resulting spectra. Dispose releases both channel spectra.
 */
using UnityEngine;
using System;

public class StereoSpectra : IDisposable
{

    protected StereoSpectra() { }

    public Spectra left;
    public Spectra right;

    public static StereoSpectra Create(RawStereoSpectra raw)
    {
        RawSpectra lraw;
        RawSpectra rraw;
        raw.UnpackStereoSpectra(out lraw, out rraw);
        StereoSpectra spectra = new StereoSpectra();
        spectra.left = Spectra.Create(lraw);
        spectra.right = Spectra.Create(rraw);
        return spectra;
    }

    public static StereoSpectra Create(RawStereoSpectra raw, Complex[] rawLeftPreallocated, Complex[] rawRightPreallocated, Complex[] leftSpectraPreallocated, 
                                       Complex[] rightSpectraPreallocated)
    {
        // Each output array should hold half of raw.len; for example, 512 for a raw length of
        // 1024. A mismatch is only logged, and construction goes on.
        if (leftSpectraPreallocated.Length != raw.len / 2)
        {
            Debug.LogError("Stereo Spectra: left spectra preallocated space isn't same size to receive spectra: " + raw.len + " vs " + leftSpectraPreallocated.Length);
        }
        if (rightSpectraPreallocated.Length != raw.len / 2)
        {
            Debug.LogError("Stereo Spectra: right spectra preallocated space isn't same size to receive spectra" + raw.len + " vs " + rightSpectraPreallocated.Length);
        }

        RawSpectra lraw;
        RawSpectra rraw;
        raw.UnpackStereoSpectra(out lraw, out rraw, rawLeftPreallocated, rawRightPreallocated);
        StereoSpectra spectra = new StereoSpectra();
        spectra.left = Spectra.Create(leftSpectraPreallocated, lraw);
        spectra.right = Spectra.Create(rightSpectraPreallocated, rraw);
        return spectra;
    }


    /* IDisposable */

    private bool disposed = false;

    public bool isDisposed { get { return disposed; } }
    protected virtual void Dispose(bool disposing)
    {
        if (disposing && !disposed)
        {
            // The channels are disposed only on an explicit Dispose; the finalizer path just sets
            // the flag.
            left.Dispose();
            right.Dispose();

            left = null;
            right = null;
        }

        disposed = true;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~StereoSpectra() {
        Dispose(false);
    }
}
