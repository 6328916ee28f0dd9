/*
 * Builds a stereo spectrum over a native spectra object and splits it into separate left and right
 * spectra. Each Create path makes the native object, wraps its sample buffer in a ComplexArray and
 * calls fft.checkError after each native step. Unpacking creates two new spectra of the same
 * length and lets the native side fill them from rsp.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class RawStereoSpectra : RawSpectra
{
	[DllImport ("native")]
	protected static extern void RawSpectra_StereoUnpack(IntPtr rawIn, IntPtr rawLeftOut, IntPtr rawRightOut);

	protected RawStereoSpectra() {} // force users to call Create()
	
	public static RawStereoSpectra Create(int len)
	{
		RawStereoSpectra rs = new RawStereoSpectra();
		rs.rsp = RawSpectra_Create(len);
		fft.checkError();
		rs.spectra = new ComplexArray(RawSpectra_Samples(rs.rsp), RawSpectra_NumSamples(rs.rsp));
		fft.checkError();
		return rs;
	}
	
	/// <summary>
	/// The native object is created over the caller's array, so the spectrum length is the array's
	/// length.
	/// </summary>
	public static RawStereoSpectra Create(Complex[] preallocated)
	{
		RawStereoSpectra rs = new RawStereoSpectra();
		int len = preallocated.Length;
		rs.rsp = RawSpectra_CreatePreallocated(preallocated, len);
		fft.checkError();
		rs.spectra = new ComplexArray(RawSpectra_Samples(rs.rsp), RawSpectra_NumSamples(rs.rsp));
		fft.checkError();
		// Keeps the caller's array referenced from this object next to the native object built on
		// it.
		rs.handle = preallocated;
		return rs;
	}
	
	public void UnpackStereoSpectra(out RawSpectra left, out RawSpectra right)
	{
		// Both outputs get the same length as this spectrum before the native unpack writes into
		// them.
		left = RawSpectra.Create(len);
		right = RawSpectra.Create(len);
		RawSpectra_StereoUnpack(rsp, left, right);
		fft.checkError();
	}
	
	public void UnpackStereoSpectra(out RawSpectra left, out RawSpectra right, Complex[] leftPreallocated, Complex[] rightPreallocated)
	{
		// A size mismatch in either array is only logged; the outputs are still created and
		// unpacked.
		if (len != leftPreallocated.Length)
			Debug.Log("RawStereoSpectra: left preallocated raw array is not the same size to contain the raw spectra - " + len + " vs " + leftPreallocated.Length);

		if (len != rightPreallocated.Length)
			Debug.Log("RawStereoSpectra: right preallocated raw array is not the same size to contain the raw spectra - " + len + " vs " + rightPreallocated.Length);

		left = RawSpectra.Create(leftPreallocated);
		right = RawSpectra.Create(rightPreallocated);
		
		RawSpectra_StereoUnpack(rsp, left, right);
		fft.checkError();
	}
}
