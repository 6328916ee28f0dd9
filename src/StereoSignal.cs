/*
 * Wraps an existing native stereo signal pointer and copies its result out as two float arrays for
 * the left and right channels.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class StereoSignal : Signal
{
	[DllImport ("native")]
	protected static extern void ifft_finalize_stereo(IntPtr signal, float[] left, float[] right);

	public StereoSignal() {}
	
	public static StereoSignal Create(IntPtr s)
	{
		StereoSignal signal = new StereoSignal();
		signal.sig = s;
		signal.samples = new ComplexArray(Signal_Samples(signal.sig), Signal_NumSamples(signal.sig));
		fft.checkError();
		return signal;
	}
	
	public void GetSamples(ref float[] left, ref float[] right)
	{
		// Arrays are reused when long enough: null allocates len floats, a shorter array grows
		// with its contents kept (256 becomes 512 when len is 512), and a longer one stays as it
		// is.
		if (left == null)
			left = new float[len];
		else if (left.Length < len)
			Array.Resize(ref left, len);
		
		if (right == null)
			right = new float[len];
		else if (right.Length < len)
			Array.Resize(ref right, len);
		
		ifft_finalize_stereo(sig, left, right);
	}
}
