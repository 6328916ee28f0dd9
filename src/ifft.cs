/*
 * Declares native inverse FFT entry points for mono and stereo spectra, at a general size and at
 * fixed 4k and 16k sizes, with no managed wrappers. Spectra and output signals pass as raw
 * pointers. The 1out variants take one raw spectrum, and the 2out variants take separate left and
 * right spectra. The finalize functions take a signal pointer and write samples: to a pointer for
 * mono, and for stereo to managed float arrays, either as separate left and right arrays or as one
 * interleaved array.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;

public class ifft
{
    // ifft for a mono signal
    [DllImport("native")] extern static void ifft_mono(IntPtr spectra, IntPtr signalOut);
	[DllImport("native")] extern static void ifft16k_mono(IntPtr spectra, IntPtr signalOut);
	[DllImport("native")] extern static void ifft4k_mono(IntPtr spectra, IntPtr signalOut);
    [DllImport("native")] extern static void ifft_finalize_mono(IntPtr signal, IntPtr samplesOut);

    // ifft for a stereo single-channel signal
    [DllImport("native")] extern static void ifft_stereo_1out(IntPtr raw, IntPtr sigOut);
    [DllImport("native")] extern static void ifft_stereo_2out(IntPtr rawLeft, IntPtr rawRight, IntPtr sigOut);
	[DllImport("native")] extern static void ifft16k_stereo_1out(IntPtr raw, IntPtr signalOut);
    [DllImport("native")] extern static void ifft16k_stereo_2out(IntPtr rawLeft, IntPtr rawRight, IntPtr signalOut);
    [DllImport("native")] extern static void ifft4k_stereo_1out(IntPtr raw, IntPtr signalOut);
    [DllImport("native")] extern static void ifft4k_stereo_2out(IntPtr rawLeft, IntPtr rawRight, IntPtr signalOut);
    [DllImport("native")] extern static void ifft_finalize_stereo_2out(IntPtr signal, float[] left, float[] right);
    [DllImport("native")] extern static void ifft_finalize_stereo_1out(IntPtr signal, float[] interleaved);
}
