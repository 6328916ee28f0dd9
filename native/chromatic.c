/* Chromatic folding of magnitude spectra (notes A3 .. G#9 and the MusicBand bands), the beat-tracker
 * state over successive chromatic spectra, and the pre-fft sample mixer. */
#include "native.h"
#include <math.h>
#include <string.h>

/* ---- chromatic spectra ---- */

static float sA5 = 440.0f, sFrequenciesFor;
static float sFrequencies[NUM_SPECTRA];

EXPORT float *ChromaticSpectra_Frequencies(void)
{
    int n;
    if (sFrequenciesFor != sA5) {
        for (n = 0; n < NUM_SPECTRA; ++n)
            sFrequencies[n] = (float)(sA5 * pow(2.0, (n - 24) / 12.0));
        sFrequenciesFor = sA5;
    }
    return sFrequencies;
}

EXPORT void ChromaticSpectra_SetA5(float value)
{
    if (!(value > 0))
        native_error("ChromaticSpectra_SetA5: %g Hz is not a pitch", value);
    else
        sA5 = value;
}

EXPORT float ChromaticSpectra_GetA5(void) { return sA5; }
EXPORT int ChromaticSpectra_NumBands(void *csp) { (void)csp; return NUM_BANDS; }
EXPORT int ChromaticSpectra_NumSpectra(void *csp) { (void)csp; return NUM_SPECTRA; }
EXPORT float *ChromaticSpectra_Spectra(ChromaticSpectra *c) { return c ? c->spectra : NULL; }
EXPORT float *ChromaticSpectra_Bands(ChromaticSpectra *c) { return c ? c->bands : NULL; }
EXPORT void ChromaticSpectra_Dispose(ChromaticSpectra *c) { free(c); }

EXPORT int ChromaticSpectra_Peak(ChromaticSpectra *c)
{
    int n, peak = 0;
    if (!c) { native_error("ChromaticSpectra_Peak: no chromatic spectra"); return -1; }
    for (n = 1; n < NUM_SPECTRA; ++n)
        if (c->spectra[n] > c->spectra[peak])
            peak = n;
    return peak;
}

EXPORT float ChromaticSpectra_Max(ChromaticSpectra *c)
{
    int peak = ChromaticSpectra_Peak(c);
    return peak < 0 ? 0 : c->spectra[peak];
}

/* Note index of a frequency (nearest semitone, 0 = A3); negative below A3. */
static int note(float f) { return (int)floorf(12.0f * log2f(f / (sA5 / 4)) + 0.5f); }

/* Magnitude of bin k of l, plus (sign 1) or minus (sign -1) that of o. */
static float magnitude(Spectra *l, Spectra *o, int sign, int k)
{
    return l->data[k].r + (sign && k < o->len ? sign * o->data[k].r : 0);
}

/* Folds the bins of one spectrum (time = the transformed length in seconds, so bin k is k / time Hz).
 * Bands always sum whole bins: below A3 (base), per octave 3..8, and from A9 up (highs). Notes sum
 * every bin nearest to them, or with strict, take the magnitude interpolated at the note itself. */
static ChromaticSpectra *process(const char *who, Spectra *l, Spectra *o, int sign, float time, int strict)
{
    ChromaticSpectra *c;
    int k, n;
    if (!l || (sign && !o)) {
        native_error("%s: no spectra", who);
        return NULL;
    }
    if (!(time > 0)) {
        native_error("%s: time %g s is not positive", who, time);
        return NULL;
    }
    if (!(c = native_alloc(sizeof *c)))
        return NULL;
    for (k = 1; k < l->len; ++k) {
        float m = magnitude(l, o, sign, k);
        n = note(k / time);
        c->bands[n < 0 ? 0 : n >= 72 ? 7 : 1 + n / 12] += m;
        if (!strict && n >= 0 && n < NUM_SPECTRA)
            c->spectra[n] += m;
    }
    if (strict)
        for (n = 0; n < NUM_SPECTRA; ++n) {
            float p = ChromaticSpectra_Frequencies()[n] * time;
            int k0 = (int)p;
            if (k0 + 1 < l->len)
                c->spectra[n] = magnitude(l, o, sign, k0) * (k0 + 1 - p) + magnitude(l, o, sign, k0 + 1) * (p - k0);
        }
    return c;
}

EXPORT ChromaticSpectra *ChromaticSpectra_BandProcess(Spectra *s, float time) { return process("ChromaticSpectra_BandProcess", s, NULL, 0, time, 0); }
EXPORT ChromaticSpectra *ChromaticSpectra_StrictProcess(Spectra *s, float time) { return process("ChromaticSpectra_StrictProcess", s, NULL, 0, time, 1); }
EXPORT ChromaticSpectra *ChromaticSpectra_BandProcessStereo(Spectra *l, Spectra *r, float time) { return process("ChromaticSpectra_BandProcessStereo", l, r, 1, time, 0); }
EXPORT ChromaticSpectra *ChromaticSpectra_StrictProcessStereo(Spectra *l, Spectra *r, float time) { return process("ChromaticSpectra_StrictProcessStereo", l, r, 1, time, 1); }
EXPORT ChromaticSpectra *ChromaticSpectra_DifferenceProcess(Spectra *s1, Spectra *s0, float time) { return process("ChromaticSpectra_DifferenceProcess", s1, s0, -1, time, 0); }

/* ---- beat tracker: the last NUM_HISTORIES chromatic spectra, their mean, variance and beats ---- */

#define NUM_HISTORIES 16
typedef struct {
    ChromaticSpectra beats, energies, variances;
    ChromaticSpectra history[NUM_HISTORIES];
    int count, newest;
} BeatSpectra;

EXPORT BeatSpectra *BeatSpectra_Create(void) { return native_alloc(sizeof(BeatSpectra)); }
EXPORT void BeatSpectra_Dispose(BeatSpectra *b) { free(b); }
EXPORT ChromaticSpectra *BeatSpectra_GetBeats(BeatSpectra *b) { return b ? &b->beats : NULL; }
EXPORT ChromaticSpectra *BeatSpectra_GetEnergies(BeatSpectra *b) { return b ? &b->energies : NULL; }
EXPORT ChromaticSpectra *BeatSpectra_GetVariances(BeatSpectra *b) { return b ? &b->variances : NULL; }
EXPORT int BeatSpectra_Ready(BeatSpectra *b) { return b && b->count >= NUM_HISTORIES; }
EXPORT int BeatSpectra_NumHistories(BeatSpectra *b) { return b ? b->count : 0; }
EXPORT int BeatSpectra_NumSpectra(BeatSpectra *b) { (void)b; return NUM_SPECTRA; }
EXPORT int BeatSpectra_NumBands(BeatSpectra *b) { (void)b; return NUM_BANDS; }

/* index 0 is the newest spectrum */
static ChromaticSpectra *history(BeatSpectra *b, int index)
{
    if (!b || index < 0 || index >= b->count) {
        native_error("BeatSpectra: no history %d", index);
        return NULL;
    }
    return &b->history[(b->newest - index + NUM_HISTORIES) % NUM_HISTORIES];
}

EXPORT float *BeatSpectra_BeatSpectraHistory(BeatSpectra *b, int index) { ChromaticSpectra *h = history(b, index); return h ? h->spectra : NULL; }
EXPORT float *BeatSpectra_BeatBandHistory(BeatSpectra *b, int index) { ChromaticSpectra *h = history(b, index); return h ? h->bands : NULL; }

/* A value beats when it rises above its history's mean by more than one standard deviation; the
 * beat holds that excess. Energies and variances cover the history before the new spectrum. */
EXPORT void BeatSpectra_Process(BeatSpectra *b, ChromaticSpectra *c)
{
    float *now, *e, *v, *beat;
    int i, h, n = (int)(sizeof(ChromaticSpectra) / sizeof(float));
    if (!b || !c) {
        native_error("BeatSpectra_Process: no %s", b ? "chromatic spectra" : "beat spectra");
        return;
    }
    now = (float *)c, e = (float *)&b->energies, v = (float *)&b->variances, beat = (float *)&b->beats;
    for (i = 0; i < n; ++i) {
        float sum = 0, sq = 0;
        for (h = 0; h < b->count; ++h)
            sum += ((float *)history(b, h))[i];
        e[i] = b->count ? sum / b->count : 0;
        for (h = 0; h < b->count; ++h)
            sq += (((float *)history(b, h))[i] - e[i]) * (((float *)history(b, h))[i] - e[i]);
        v[i] = b->count ? sq / b->count : 0;
        beat[i] = b->count && now[i] - e[i] > sqrtf(v[i]) ? now[i] - e[i] : 0;
    }
    b->newest = (b->newest + 1) % NUM_HISTORIES;
    b->history[b->newest] = *c;
    if (b->count < NUM_HISTORIES)
        ++b->count;
}

/* ---- pre-fft mixer ----
 * Inputs are copied when added. The output array is only valid during prefft_setoutput, so the mix
 * (the sum of every input times its gain) is written there; prefft_batchaccumulate closes the batch. */

typedef struct { float *data; int len; float gain; } Input;
static Input *sInputs;
static int sNumInputs, sCapacity, sOutputSet;

static void clearInputs(void)
{
    while (sNumInputs > 0)
        free(sInputs[--sNumInputs].data);
    sOutputSet = 0;
}

EXPORT void prefft_addsamples(const float *samples, int len, float gain)
{
    Input in = { NULL, len, gain };
    if (len <= 0) {
        native_error("prefft_addsamples: %d samples", len);
        return;
    }
    if (sNumInputs == sCapacity) {
        Input *grown = realloc(sInputs, sizeof(Input) * (sCapacity + 8));
        if (!grown) { native_error("prefft_addsamples: out of memory"); return; }
        sInputs = grown;
        sCapacity += 8;
    }
    if (!(in.data = native_alloc(sizeof(float) * len)))
        return;
    memcpy(in.data, samples, sizeof(float) * len);
    sInputs[sNumInputs++] = in;
}

EXPORT void prefft_setoutput(float *out, int len)
{
    int i, j;
    for (j = 0; j < sNumInputs; ++j)
        if (sInputs[j].len != len) {
            native_error("prefft_setoutput: input %d holds %d samples, the output %d", j, sInputs[j].len, len);
            break;
        }
    for (i = 0; i < len; ++i) {
        float sum = 0;
        for (j = 0; j < sNumInputs; ++j)
            if (i < sInputs[j].len)
                sum += sInputs[j].data[i] * sInputs[j].gain;
        out[i] = sum;
    }
    sOutputSet = 1;
}

EXPORT void prefft_batchaccumulate(void)
{
    if (!sOutputSet)
        native_error("prefft_batchaccumulate: no output set");
    clearInputs();
}

EXPORT void prefft_stereoizemono(const float *mono, int monolen, float *stereo)
{
    int i;
    for (i = 0; i < monolen; ++i)
        stereo[2 * i] = stereo[2 * i + 1] = mono[i];
}

EXPORT void prefft_monoizestereo(const float *stereo, int stereolen, float *mono)
{
    int i;
    for (i = 0; i < stereolen / 2; ++i)
        mono[i] = (stereo[2 * i] + stereo[2 * i + 1]) / 2;
}
