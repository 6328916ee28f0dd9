using System;
using UnityEngine;
using System.Runtime.InteropServices;
using System.IO;

/// <summary>
/// Wraps native forward FFT routines. Wrappers that return a spectrum allocate one sized from the
/// input unless caller memory is given; a null envelope is passed as IntPtr.Zero.
/// </summary>
public class fft
{
	// Set up the FFT system
    [DllImport("native")] extern static void initFFTSystem_4k16k(int logging);

    [DllImport("native")] extern static IntPtr GetError();
    [DllImport("native")] extern static void ClearError();

	//
	// Setting up the mono entry points
	//
	// NOTE: 	The "samples" array must at the VERY LEAST be the length
	//			specified in the fft_mono entry point. In the case of IntPtr
	//			type signatures, the length is also critical that it is
	//			equal to the len specified.
	//
	
    // Overloaded functions for wrapping the MonoFFTC lib from C#
    [DllImport("native")] extern static void fft_mono_float(float[] samples, int len, IntPtr rawOut, IntPtr env);
    /// <summary>
    /// Complex must match the native layout, since the array is passed to native code directly.
    /// </summary>
    [DllImport("native")] extern static void fft_mono_complex(Complex[] samples, int len, IntPtr rawOut, IntPtr env);

    [DllImport("native")] extern static void fft16k_mono(float[] samples, IntPtr rawOut, IntPtr envelope);
    [DllImport("native")] extern static void fft4k_mono(float[] samples, IntPtr rawOut, IntPtr envelope);

    [DllImport("native")] extern static void fft_stereo_2in1out(float[] left, float[] right, int len, IntPtr rawOut, IntPtr envelope);
    [DllImport("native")] extern static void fft_stereo_2in2out(float[] left, float[] right, int len, IntPtr rawLeftOut, IntPtr rawRightOut, IntPtr envelope);
    [DllImport("native")] extern static void fft_stereo_1in1out(float[] interleaved, int numFrames, IntPtr rawOut, IntPtr envelope);
    [DllImport("native")] extern static void fft_stereo_1in2out(float[] interleaved, int numFrames, IntPtr rawLeftOut, IntPtr rawRightOut, IntPtr env);
	
	// 16k Stereo
	[DllImport("native")] extern static void fft16k_stereo_2in1out(float[] left, float[] right, IntPtr rawOut, IntPtr envelope);
    [DllImport("native")] extern static void fft16k_stereo_2in2out(float[] left, float[] right, IntPtr rawLeftOut, IntPtr rawRightOut, IntPtr envelope);
    [DllImport("native")] extern static void fft16k_stereo_1in1out(float[] interleaved, IntPtr rawOut, IntPtr envelope);
    [DllImport("native")] extern static void fft16k_stereo_1in2out(float[] interleaved, IntPtr rawLeftOut, IntPtr rawRightOut, IntPtr envelope);

	// 4k Stereo
    [DllImport("native")] extern static void fft4k_stereo_2in1out(float[] left, float[] right, IntPtr rawOut, IntPtr envelope);
    [DllImport("native")] extern static void fft4k_stereo_2in2out(float[] left, float[] right, IntPtr rawLeftOut, IntPtr rawRightOut, IntPtr envelope);
    [DllImport("native")] extern static void fft4k_stereo_1in1out(float[] interleaved, IntPtr rawOut, IntPtr envelope);
    [DllImport("native")] extern static void fft4k_stereo_1in2out(float[] interleaved, IntPtr rawLeftOut, IntPtr rawRightOut, IntPtr envelope);

    // Set up the FFT system at a level we (application programmers) don't need
    // to be concerned about.
    public static void init() {
        // Must run once before any transform; the argument 1 enables native logging.
        initFFTSystem_4k16k(1);
        checkError();
    }

    /// <summary>
    /// Native errors are kept in a sticky string; it is cleared before throwing so the next check
    /// does not report the same error again.
    /// </summary>
    public static void checkError() {
        // Marshal the result of this call to a C#-compatible string
        string error = Marshal.PtrToStringAnsi(GetError());
        if (error.Length != 0) {
            ClearError();
            throw new FFTException(error);
        }
    }

    /// <summary>
    /// Same as checkError() except it logs an error as Warning instead of
    /// throwing an exception.
    /// </summary>
    public static void checkErrorAsWarning() {
        // Marshal the result of this call to a C#-compatible string
        string error = Marshal.PtrToStringAnsi(GetError());
        if (error.Length != 0) {
            ClearError();
            Debug.LogWarning(error);
        }
    }

    /// <summary>
    /// Null-tolerant dispose helper.
    /// </summary>
    public static void SafeDispose(IDisposable obj) {
        if (obj != null) {
            obj.Dispose();
        }
    }

    //
    // Wrap the functions for a mono fft
    //

    /// <summary>
    /// Takes the mono spectrum of a signal given in floating point values
    /// </summary>
    /// <param name="samples">the signal to transform</param>
    /// <param name="env">the envelope to apply to the spectrum. Can be null</param>
    public static RawSpectra mono(float[] samples, Complex[] rawSpectraMem, Envelope env) {
        // When rawSpectraMem is given, the spectrum wraps that caller memory instead of
        // allocating, so the caller controls its size and lifetime.
        RawSpectra raw;
        if (rawSpectraMem != null) {
            raw = RawSpectra.Create(rawSpectraMem);
        } else {
            raw = RawSpectra.Create(samples.Length);
        }

        IntPtr envelope = IntPtr.Zero;
		if (env != null) {
            envelope = (IntPtr)env;
        }
		// Errors are not checked here; callers must call checkError afterwards.
		fft_mono_float(samples, samples.Length, (IntPtr)raw, envelope);

        return raw;
    }

    /// <summary>
    /// Takes the mono spectrum of a signal given in complex values
    /// </summary>
    /// <param name="samples">the signal to transform</param>
    /// <param name="env">the envelope to apply to the spectrum. Can be null</param>
    public static RawSpectra mono(Complex[] samples, Complex[] rawSpectraMem, Envelope env) {
        RawSpectra raw;
        if (rawSpectraMem != null) {
            raw = RawSpectra.Create(rawSpectraMem);
        } else {
            raw = RawSpectra.Create(samples.Length);
        }
        
        IntPtr envelope = IntPtr.Zero;
		if (env != null) {
            envelope = (IntPtr)env;
        }
		fft_mono_complex(samples, samples.Length, (IntPtr)raw, envelope);

        return raw;
    }
	
	// Mono 4k

	/// <summary>
    /// Calculates the spectrum of the first 4096 samples of the signal.
    /// </summary>
    /// <param name="samples">the signal to transform, at least 4096 samples long</param>
    /// <param name="env">the envelope to apply to the spectrum. Can be null</param>
    public static RawSpectra mono4k(float[] samples, Complex[] rawSpectraMem, Envelope env) {
        // The native 4k routine reads exactly 4096 samples, so shorter arrays are rejected before
        // the call.
        if (samples.Length < 4096) {
            throw new FFTException("Array isn't large enough to contain the data for a 4k fft");
        }
		
        RawSpectra raw;
        if (rawSpectraMem != null) {
            raw = RawSpectra.Create(rawSpectraMem);
        } else {
            raw = RawSpectra.Create(samples.Length);
        }
        
        IntPtr envelope = IntPtr.Zero;
		if (env != null) {
            envelope = (IntPtr)env;
        }
		fft4k_mono(samples, (IntPtr)raw, envelope);
        return raw;
    }

    /// <summary>
    /// Calculates the spectrum of the first 4096 samples of the signal
    /// </summary>
    /// <param name="samples">the signal to transform, at least 4096 samples long</param>
    /// <param name="start">start index of the segment; start + len must not exceed the array length</param>
    /// <param name="env">the envelope to apply to the spectrum. Can be null</param>
    public static RawSpectra mono4k(float[] samples, int start, int len, Complex[] rawSpectraMem, Envelope env) {
		if (samples.Length < 4096) {
            throw new FFTException("Array isn't large enough to contain the result from a 4k fft");
        }
		
        if (start + len > samples.Length) {
            throw new FFTException("Ring Buffering on the input Array not implemented yet, and not enough space in the array yet");
        }
        // The segment is copied out, so the transform reads from start.
        ArraySegment<float> segment = new ArraySegment<float>(samples, start, len);
        float[] arr = new float[segment.Count];
        Array.Copy(segment.Array, segment.Offset, arr, 0, segment.Count);
        return mono4k(arr, rawSpectraMem, env);
    }
	
	// Mono 16k
		
	/// <summary>
    /// Overloaded function for getting the samples in mono 16k.
    /// </summary>
    /// <param name="samples">
    /// The data to transform.
    /// </param>
    /// <param name="rawSpectraMem">
    /// If non-null, memory for the raw spectra produced by the FFT.
    /// </param>
    /// <param name="env">
    /// The envelope to apply to the spectrum. Can be null.
    /// </param>
    public static RawSpectra mono16k(float[] samples, Complex[] rawSpectraMem, Envelope env) {
        RawSpectra raw;
        if (rawSpectraMem != null) {
            raw = RawSpectra.Create(rawSpectraMem);
        } else {
            raw = RawSpectra.Create(samples.Length);
        }

        IntPtr envelope = IntPtr.Zero;
		if (env != null) {
            envelope = (IntPtr)env;
        }
		
        // This check comes after the spectrum is created, so a short array allocates before the
        // exception.
        if (samples.Length < 16384) {
            throw new FFTException("Array isn't large enough to contain the result from a 16k fft");
        }
        fft16k_mono(samples, (IntPtr)raw, envelope);
        return raw;
    }

    // wrap the 2in1out and the 2in2out version from the stereo version
    // now too
    public static RawStereoSpectra stereo(float[] left, float[] right, Complex[] rawSpectraMem, Envelope env) {
        RawStereoSpectra raw;
        if (rawSpectraMem != null) {
            raw = RawStereoSpectra.Create(rawSpectraMem);
        } else {
            raw = RawStereoSpectra.Create(left.Length);
        }

        IntPtr envelope = IntPtr.Zero;
        if (env != null) {
            envelope = (IntPtr)env;
        }
        fft_stereo_2in1out(left, right, left.Length, (IntPtr)raw, envelope);

        return raw;
    }

    public static RawStereoSpectra stereo(float[] interleaved, Complex[] rawSpectraMem, Envelope env) {
        RawStereoSpectra raw;
        if (rawSpectraMem != null) {
            raw = RawStereoSpectra.Create(rawSpectraMem);
        } else {
            // Interleaved input holds two floats per frame, so the frame count is Length / 2.
            raw = RawStereoSpectra.Create(interleaved.Length/2);
        }
            
        IntPtr envelope = IntPtr.Zero;
        if (env != null) {
            envelope = (IntPtr)env;
        }
        fft_stereo_1in1out(interleaved, interleaved.Length/2, (IntPtr)raw, envelope);

        return raw;
    }
    
    /// <summary>
    /// Writes into the caller's two spectra; nothing is allocated or returned.
    /// </summary>
    public static void stereo(float[] left, float[] right, RawSpectra rawLeft, RawSpectra rawRight, Envelope env) {
        fft_stereo_2in2out(left, right, left.Length, (IntPtr)rawLeft, (IntPtr)rawRight,
                           (env == null) ? IntPtr.Zero : (IntPtr)env);
    }

    public static void stereo(float[] interleaved, RawSpectra rawLeft, RawSpectra rawRight, Envelope env) {
        fft_stereo_1in2out(interleaved, interleaved.Length/2, (IntPtr)rawLeft, (IntPtr)rawRight,
                           (env == null) ? IntPtr.Zero : (IntPtr)env);
    }

	// now wrap these same functions for the 4k version too
    public static RawStereoSpectra stereo4k(float[] left, float[] right, Complex[] rawSpectraMem, Envelope env) {
        RawStereoSpectra raw;
        if (rawSpectraMem != null) {
            raw = RawStereoSpectra.Create(rawSpectraMem);
        } else {
            raw = RawStereoSpectra.Create(left.Length);
        }

        IntPtr envelope = IntPtr.Zero;
        if (env != null) {
            envelope = (IntPtr)env;
        }
        fft4k_stereo_2in1out(left, right, (IntPtr)raw, envelope);

        return raw;
    }

    // NOTE: len is the number of SAMPLES, so this function will access [2*(start+len)] samples in the array.
    public static RawStereoSpectra stereo4k(float[] interleaved, int start, int len, Complex[] rawSpectraMem,
                                            Envelope env) {
        // A stereo 4k transform needs 4096 frames, which is 8192 interleaved floats.
        if (interleaved.Length < 8192) {
            throw new FFTException("Array isn't large enough to contain the result from a stereo 4k fft");
        }

        // start and len count frames; e.g. start 100 and len 4096 need 2 * 4196 = 8392 floats.
        if (2*(start + len) > interleaved.Length) {
            throw new FFTException("Ring Buffering on the input stereo array not implemented yet, and not enough space in " +
                                   "the array yet");
        }

        // As in mono4k, the segment is copied out, so the transform reads from frame start.
        ArraySegment<float> segment = new ArraySegment<float>(interleaved, 2*start, 2*len);
        float[] arr = new float[segment.Count];
        Array.Copy(segment.Array, segment.Offset, arr, 0, segment.Count);
        return stereo4k(arr, rawSpectraMem, env);
    }

    /// <summary>
    /// Unlike the segment overload, this one does not check the input length before the native 4k
    /// call.
    /// </summary>
    public static RawStereoSpectra stereo4k(float[] interleaved, Complex[] rawSpectraMem, Envelope env) {
        RawStereoSpectra raw;
        if (rawSpectraMem != null) {
            raw = RawStereoSpectra.Create(rawSpectraMem);
        } else {
            raw = RawStereoSpectra.Create(interleaved.Length/2);
        }
            
        IntPtr envelope = IntPtr.Zero;
        if (env != null) {
            envelope = (IntPtr)env;
        }
        fft4k_stereo_1in1out(interleaved, (IntPtr)raw, envelope);

        return raw;
    }
    
    public static void stereo4k(float[] left, float[] right, RawSpectra rawLeft, RawSpectra rawRight, Envelope env) {
        fft4k_stereo_2in2out(left, right, (IntPtr)rawLeft, (IntPtr)rawRight,
                           (env == null) ? IntPtr.Zero : (IntPtr)env);
    }

    public static void stereo4k(float[] interleaved, RawSpectra rawLeft, RawSpectra rawRight, Envelope env) {
        fft4k_stereo_1in2out(interleaved, (IntPtr)rawLeft, (IntPtr)rawRight,
                           (env == null) ? IntPtr.Zero : (IntPtr)env);
    }
    
    // and the 16k versions
    public static RawStereoSpectra stereo16k(float[] left, float[] right, Complex[] rawSpectraMem,
                                             Envelope env) {
        RawStereoSpectra raw;
        if (rawSpectraMem != null) {
            raw = RawStereoSpectra.Create(rawSpectraMem);
        } else {
            raw = RawStereoSpectra.Create(left.Length);
        }

        IntPtr envelope = IntPtr.Zero;
        if (env != null) {
            envelope = (IntPtr)env;
        }
        fft16k_stereo_2in1out(left, right, (IntPtr)raw, envelope);

        return raw;
    }

    public static RawStereoSpectra stereo16k(float[] interleaved, Complex[] rawSpectraMem, Envelope env) {
        RawStereoSpectra raw;
        if (rawSpectraMem != null) {
            raw = RawStereoSpectra.Create(rawSpectraMem);
        } else {
            raw = RawStereoSpectra.Create(interleaved.Length/2);
        }
            
        IntPtr envelope = IntPtr.Zero;
        if (env != null) {
            envelope = (IntPtr)env;
        }
        fft16k_stereo_1in1out(interleaved, (IntPtr)raw, envelope);

        return raw;
    }
    
    public static void stereo16k(float[] left, float[] right, RawSpectra rawLeft, RawSpectra rawRight, Envelope env) {
        fft16k_stereo_2in2out(left, right, (IntPtr)rawLeft, (IntPtr)rawRight,
                           (env == null) ? IntPtr.Zero : (IntPtr)env);
    }

    public static void stereo16k(float[] interleaved, RawSpectra rawLeft, RawSpectra rawRight, Envelope env) {
        fft16k_stereo_1in2out(interleaved, (IntPtr)rawLeft, (IntPtr)rawRight,
                           (env == null) ? IntPtr.Zero : (IntPtr)env);
    }
}
