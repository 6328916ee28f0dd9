using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

/// <summary>
/// Mixes queued clips into one interleaved or mono buffer at a time offset, through native
/// accumulation routines. Each Accumulate call consumes and then clears the queued clips and gains.
/// </summary>
public class SampleBuffer
{
    public float[] samples;

    [DllImport("native")] extern static void prefft_addsamples(float[] samples, int len, float gain);
    [DllImport("native")] extern static void prefft_setoutput(float[] samples, int len);
    [DllImport("native")] extern static void prefft_batchaccumulate();
    [DllImport("native")] extern static void prefft_stereoizemono(float[] mono, int monolen, float[] stereo);
    [DllImport("native")] extern static void prefft_monoizestereo(float[] stereo, int stereolen, float[] mono);

    // the sounds to accumulate
    public List<AudioClip> clips = new List<AudioClip>();
    /// <summary>
    /// Parallel to clips: gains[j] applies to clips[j], so both lists must be filled in step.
    /// </summary>
    public List<float> gains = new List<float>();
	
    // accumulate the desired sound clips into the sample buffer
    public void AccumulateStereo(double timeoff, int len) {
        List<float[]> original = new List<float[]>();

        // for each sound clip
        for (int j = 0; j < clips.Count; ++j) {
            AudioClip clip = clips[j];

            // Clips with more than two channels are skipped silently and add nothing to the mix.
            if (clip.channels > 2) {
                continue;
            }

            bool stereo = clip.channels == 2;

            // decide how many samples to take from the clip,
            // based on its frequency and the current length
            double clipSec = clip.length;

            // calculate the time offset
            float actualTimeoff = (float)(timeoff % clipSec);
            int offsamp = (int)(actualTimeoff * clip.frequency);

			if (stereo) {
				float[] s = new float[2 * len];
				// GetData starts at offsamp with no wrap handling here, unlike AccumulateMono.
				clip.GetData(s, offsamp);
				// The native side copies all 2 * len interleaved values of this buffer into its
				// batch at once, as it keeps no pointer to a managed array.
				prefft_addsamples(s, 2 * len, gains[j]);
				fft.checkError();
				original.Add(s);
			} else {
				float[] s = new float[len];
				clip.GetData(s, offsamp);

				float[] stereoized = new float[2 * len];
				// Mono clips are widened to interleaved stereo so every input added has the same 2
				// * len layout.
				prefft_stereoizemono(s, len, stereoized);
				fft.checkError();

				prefft_addsamples(stereoized, 2 * len, gains[j]);
				fft.checkError();

				original.Add(stereoized);
			}
        }

        // Output is interleaved stereo, so it holds 2 * len floats; it is reused when the size
        // already matches.
        if (samples == null || samples.Length != 2 * len) {
            samples = new float[2 * len];
        }

        // The output must be set after all inputs are added and before the batch call that writes
        // into it.
        prefft_setoutput(samples, samples.Length);
        fft.checkError();

        prefft_batchaccumulate();
        fft.checkError();

        // Clearing here means callers must requeue clips and gains before each call.
        clips.Clear();
        gains.Clear();
    }

    /// <summary>
    /// Same as AccumulateStereo, but downmixes stereo clips and produces len mono samples, wrapping
    /// reads past the clip end back to its start.
    /// </summary>
    public void AccumulateMono(double timeoff, int len) {
        List<float[]> original = new List<float[]>();

        // for each sound clip
        for (int j = 0; j < clips.Count; ++j) {
            AudioClip clip = clips[j];

            if (clip.channels > 2) {
                continue;
            }

            bool mono = clip.channels == 1;

            // calculate the time offset
            int offsamp = (int)(timeoff * clip.frequency);
            offsamp %= clip.samples;

			if (mono) {
				float[] s = new float[len];

                // Need to check if we've gone over the end.
                if (offsamp + len > clip.samples) {
                    // Split read: take the tail from offsamp to the end, then the remainder from
                    // the start. E.g. samples 1000, offsamp 900, len 256 gives 100 + 156.
                    int firstlen = clip.samples - offsamp;
                    float[] firstpart = new float[firstlen];
                    clip.GetData(firstpart, offsamp);

                    int secondlen = len - firstlen;
                    float[] secondpart = new float[secondlen];
                    clip.GetData(secondpart, 0);

                    firstpart.CopyTo(s, 0);
                    secondpart.CopyTo(s, firstlen);
                } else {
                    clip.GetData(s, offsamp);
                }

                prefft_addsamples(s, len, gains[j]);
				fft.checkError();

				original.Add(s);
			} else {
				// why use more memory than necessary?
				float[] stereo = new float[2 * len];

				// Need to check if we've gone over the end.
				if (offsamp + len > clip.samples) {
					int firstlen = 2 * (clip.samples - offsamp);
					float[] firstpart = new float[firstlen];
					clip.GetData(firstpart, offsamp);

					int secondlen = 2 * len - firstlen;
					float[] secondpart = new float[secondlen];
					clip.GetData(secondpart, 0);

					firstpart.CopyTo(stereo, 0);
					secondpart.CopyTo(stereo, firstlen);
				} else {
					clip.GetData(stereo, offsamp);
				}
				
				float[] s = new float[len];
				// Downmix to len mono samples so all inputs match the len-sized output.
				prefft_monoizestereo(stereo, 2 * len, s);
				fft.checkError();

				prefft_addsamples(s, len, gains[j]);
				fft.checkError();

				original.Add(s);
			}
		}
		
        // Mono output holds exactly len floats, unlike the 2 * len of the stereo path.
        if (samples == null || samples.Length != len) {
            samples = new float[len];
        }

		prefft_setoutput(samples, samples.Length);
        fft.checkError();

        prefft_batchaccumulate();
        // A native error from the batch step is logged instead of thrown here, so the queues below
        // are still cleared.
        try {
            fft.checkError();
        } catch {
            Debug.Log("Catching error in batch accumulate");
        }

        clips.Clear();
        gains.Clear();
    }
};
