/* Forward FFTs (mono, packed stereo), windows, raw spectra, magnitude spectra, signals and the
 * sticky error string that fft.checkError reads. */
#include "native.h"
#include <math.h>
#include <stdarg.h>
#include <stdio.h>
#include <string.h>

#ifndef M_PI
#define M_PI 3.14159265358979323846
#endif

static _Thread_local char sError[512]; /* per thread: a finalizer's check never takes the game thread's error */
static int sLogging, sInitialised;

void native_error(const char *fmt, ...)
{
    va_list ap;
    if (sError[0])
        return; /* sticky: the first error stays until ClearError */
    va_start(ap, fmt);
    vsnprintf(sError, sizeof sError, fmt, ap);
    va_end(ap);
    if (sLogging)
        fprintf(stderr, "native: %s\n", sError);
}

EXPORT const char *GetError(void) { return sError; }
EXPORT void ClearError(void) { sError[0] = 0; }

void *native_alloc(size_t size)
{
    void *p = calloc(1, size ? size : 1);
    if (!p)
        native_error("out of memory (%lu bytes)", (unsigned long)size);
    return p;
}

/* ---- transform core: iterative radix-2, twiddle tables per power of two ---- */

static Complex *sTwiddles[31];

static Complex *twiddles(int logn)
{
    int n = 1 << logn, k;
    if (!sTwiddles[logn] && (sTwiddles[logn] = native_alloc(sizeof(Complex) * (n / 2 + 1))))
        for (k = 0; k < n / 2; ++k) {
            double a = -2.0 * M_PI * k / n;
            sTwiddles[logn][k].r = (float)cos(a);
            sTwiddles[logn][k].i = (float)sin(a);
        }
    return sTwiddles[logn];
}

static int log2of(int n)
{
    int l = 0;
    while (l < 30 && (1 << l) < n)
        ++l;
    return (n >= 2 && (1 << l) == n) ? l : -1;
}

EXPORT void initFFTSystem_4k16k(int logging)
{
    sLogging = logging;
    if (twiddles(12) && twiddles(14))
        sInitialised = 1;
}

int native_ready(void)
{
    if (!sInitialised)
        native_error("initFFTSystem_4k16k has not been called");
    return sInitialised;
}

static void transform(Complex *x, int logn)
{
    int n = 1 << logn, i, j, len, k;
    Complex *w = twiddles(logn);
    if (!w)
        return;
    for (i = 1, j = 0; i < n; ++i) {
        int bit = n >> 1;
        for (; j & bit; bit >>= 1)
            j ^= bit;
        j |= bit;
        if (i < j) { Complex t = x[i]; x[i] = x[j]; x[j] = t; }
    }
    for (len = 2; len <= n; len <<= 1) {
        int step = n / len;
        for (i = 0; i < n; i += len)
            for (k = 0; k < len / 2; ++k) {
                Complex a = x[i + k], b = x[i + k + len / 2], t = w[k * step];
                float br = b.r * t.r - b.i * t.i, bi = b.r * t.i + b.i * t.r;
                x[i + k].r = a.r + br;            x[i + k].i = a.i + bi;
                x[i + k + len / 2].r = a.r - br;  x[i + k + len / 2].i = a.i - bi;
            }
    }
}

/* Checks the size, output and window of an n-point transform; returns log2(n) or -1. */
static int prepare(const char *who, int n, RawSpectra *out, Envelope *env)
{
    int logn = log2of(n);
    if (!native_ready())
        return -1;
    if (logn < 0)
        native_error("%s: fft length %d is not a power of two", who, n);
    else if (!out)
        native_error("%s: no raw spectra to write into", who);
    else if (out->len < n)
        native_error("%s: raw spectra of %d values cannot hold a %d-point fft", who, out->len, n);
    else if (env && env->len != n)
        native_error("%s: envelope of %d samples does not match the %d-point fft", who, env->len, n);
    else
        return logn;
    return -1;
}

static float window(Envelope *env, int i) { return env ? env->data[i] : 1.0f; }

static void mono(const char *who, const float *s, int n, RawSpectra *out, Envelope *env)
{
    int logn = prepare(who, n, out, env), i;
    if (logn < 0)
        return;
    for (i = 0; i < n; ++i) {
        out->data[i].r = s[i] * window(env, i);
        out->data[i].i = 0;
    }
    transform(out->data, logn);
    out->points = n;
}

/* Two real channels packed as real and imaginary parts of one transform (the "1out" layout). */
static int packed(const char *who, const float *l, const float *r, int stride, int n, RawSpectra *out,
                  Envelope *env)
{
    int logn = prepare(who, n, out, env), i;
    if (logn < 0)
        return 0;
    for (i = 0; i < n; ++i) {
        out->data[i].r = l[i * stride] * window(env, i);
        out->data[i].i = r[i * stride] * window(env, i);
    }
    transform(out->data, logn);
    out->points = n;
    return 1;
}

/* Splits an n-point packed stereo spectrum: L = (Z[k] + conj Z[n-k]) / 2, R = (Z[k] - conj Z[n-k]) / 2i. */
static void unpack(const Complex *z, int n, RawSpectra *l, RawSpectra *r)
{
    int k;
    if (!l || !r || l->len < n || r->len < n) {
        native_error("stereo unpack: left and right raw spectra must hold %d values", n);
        return;
    }
    for (k = 0; k < n; ++k) {
        Complex a = z[k], b = z[(n - k) & (n - 1)];
        l->data[k].r = (a.r + b.r) / 2;  l->data[k].i = (a.i - b.i) / 2;
        r->data[k].r = (a.i + b.i) / 2;  r->data[k].i = (b.r - a.r) / 2;
    }
    l->points = r->points = n;
}

static void packed2(const char *who, const float *l, const float *r, int stride, int n, RawSpectra *lo,
                    RawSpectra *ro, Envelope *env)
{
    RawSpectra tmp = { n, NULL, 0 };
    if (log2of(n) < 0)
        native_error("%s: fft length %d is not a power of two", who, n);
    else if ((tmp.data = native_alloc(sizeof(Complex) * n)) && packed(who, l, r, stride, n, &tmp, env))
        unpack(tmp.data, n, lo, ro);
    free(tmp.data);
}

EXPORT void fft_mono_float(const float *s, int len, RawSpectra *out, Envelope *env) { mono("fft_mono_float", s, len, out, env); }
EXPORT void fft4k_mono(const float *s, RawSpectra *out, Envelope *env) { mono("fft4k_mono", s, 4096, out, env); }
EXPORT void fft16k_mono(const float *s, RawSpectra *out, Envelope *env) { mono("fft16k_mono", s, 16384, out, env); }

EXPORT void fft_mono_complex(const Complex *s, int len, RawSpectra *out, Envelope *env)
{
    int logn = prepare("fft_mono_complex", len, out, env), i;
    if (logn < 0)
        return;
    for (i = 0; i < len; ++i) {
        out->data[i].r = s[i].r * window(env, i);
        out->data[i].i = s[i].i * window(env, i);
    }
    transform(out->data, logn);
    out->points = len;
}

EXPORT void fft_stereo_2in1out(const float *l, const float *r, int len, RawSpectra *out, Envelope *env) { packed("fft_stereo_2in1out", l, r, 1, len, out, env); }
EXPORT void fft_stereo_1in1out(const float *s, int frames, RawSpectra *out, Envelope *env) { packed("fft_stereo_1in1out", s, s + 1, 2, frames, out, env); }
EXPORT void fft_stereo_2in2out(const float *l, const float *r, int len, RawSpectra *lo, RawSpectra *ro, Envelope *env) { packed2("fft_stereo_2in2out", l, r, 1, len, lo, ro, env); }
EXPORT void fft_stereo_1in2out(const float *s, int frames, RawSpectra *lo, RawSpectra *ro, Envelope *env) { packed2("fft_stereo_1in2out", s, s + 1, 2, frames, lo, ro, env); }
EXPORT void fft4k_stereo_2in1out(const float *l, const float *r, RawSpectra *out, Envelope *env) { packed("fft4k_stereo_2in1out", l, r, 1, 4096, out, env); }
EXPORT void fft4k_stereo_1in1out(const float *s, RawSpectra *out, Envelope *env) { packed("fft4k_stereo_1in1out", s, s + 1, 2, 4096, out, env); }
EXPORT void fft4k_stereo_2in2out(const float *l, const float *r, RawSpectra *lo, RawSpectra *ro, Envelope *env) { packed2("fft4k_stereo_2in2out", l, r, 1, 4096, lo, ro, env); }
EXPORT void fft4k_stereo_1in2out(const float *s, RawSpectra *lo, RawSpectra *ro, Envelope *env) { packed2("fft4k_stereo_1in2out", s, s + 1, 2, 4096, lo, ro, env); }
EXPORT void fft16k_stereo_2in1out(const float *l, const float *r, RawSpectra *out, Envelope *env) { packed("fft16k_stereo_2in1out", l, r, 1, 16384, out, env); }
EXPORT void fft16k_stereo_1in1out(const float *s, RawSpectra *out, Envelope *env) { packed("fft16k_stereo_1in1out", s, s + 1, 2, 16384, out, env); }
EXPORT void fft16k_stereo_2in2out(const float *l, const float *r, RawSpectra *lo, RawSpectra *ro, Envelope *env) { packed2("fft16k_stereo_2in2out", l, r, 1, 16384, lo, ro, env); }
EXPORT void fft16k_stereo_1in2out(const float *s, RawSpectra *lo, RawSpectra *ro, Envelope *env) { packed2("fft16k_stereo_1in2out", s, s + 1, 2, 16384, lo, ro, env); }

/* ---- windows ---- */

static Envelope *envelope(int len, int custom)
{
    Envelope *e;
    int i;
    if (len <= 0) {
        native_error("envelope length %d must be positive", len);
        return NULL;
    }
    if (!(e = native_alloc(sizeof *e)) || !(e->data = native_alloc(sizeof(float) * len))) {
        free(e);
        return NULL;
    }
    e->len = len;
    e->custom = custom;
    for (i = 0; i < len; ++i) /* custom windows start flat; Hamming otherwise */
        e->data[i] = custom ? 1.0f : (float)(0.54 - 0.46 * cos(2.0 * M_PI * i / (len > 1 ? len - 1 : 1)));
    return e;
}

EXPORT Envelope *Envelope_CreateCustom(int len) { return envelope(len, 1); }
EXPORT Envelope *Envelope_CreateHamming(int len) { return envelope(len, 0); }
EXPORT Envelope *Envelope_CreateHamming4k(void) { return envelope(4096, 0); }
EXPORT Envelope *Envelope_CreateHamming16k(void) { return envelope(16384, 0); }
EXPORT float *Envelope_CustomSamples(Envelope *e) { return e && e->custom ? e->data : NULL; }
EXPORT int Envelope_CustomNumSamples(Envelope *e) { return e && e->custom ? e->len : 0; }
EXPORT void Envelope_Dispose(Envelope *e) { if (e) { free(e->data); free(e); } }

/* ---- complex buffers: raw spectra, spectra and signals ---- */

static Buffer *buffer(const char *who, int len, const Complex *initial)
{
    Buffer *b;
    if (len <= 0) {
        native_error("%s: length %d must be positive", who, len);
        return NULL;
    }
    if (!(b = native_alloc(sizeof *b)) || !(b->data = native_alloc(sizeof(Complex) * len))) {
        free(b);
        return NULL;
    }
    b->len = len;
    if (initial) /* the caller's array is copied, never kept */
        memcpy(b->data, initial, sizeof(Complex) * len);
    return b;
}

static void release(Buffer *b) { if (b) { free(b->data); free(b); } }

EXPORT RawSpectra *RawSpectra_Create(int len) { return buffer("RawSpectra_Create", len, NULL); }
EXPORT RawSpectra *RawSpectra_CreatePreallocated(const Complex *arr, int len) { return buffer("RawSpectra_CreatePreallocated", len, arr); }
EXPORT Complex *RawSpectra_Samples(RawSpectra *r) { return r ? r->data : NULL; }
EXPORT int RawSpectra_NumSamples(RawSpectra *r) { return r ? r->len : 0; }
EXPORT void RawSpectra_Dispose(RawSpectra *r) { release(r); }

EXPORT void RawSpectra_StereoUnpack(RawSpectra *in, RawSpectra *l, RawSpectra *r)
{
    if (!in || log2of(in->points) < 0)
        native_error("RawSpectra_StereoUnpack: no packed stereo transform to unpack");
    else
        unpack(in->data, in->points, l, r);
}

EXPORT Spectra *Spectra_Create(int len) { return buffer("Spectra_Create", len, NULL); }
EXPORT Spectra *Spectra_CreatePreallocated(const Complex *arr, int len) { return buffer("Spectra_CreatePreallocated", len, arr); }
EXPORT Complex *Spectra_Samples(Spectra *s) { return s ? s->data : NULL; }
EXPORT int Spectra_NumSamples(Spectra *s) { return s ? s->len : 0; }
EXPORT void Spectra_Dispose(Spectra *s) { release(s); }

/* Magnitude (r) and phase (i) of the first len bins of a raw spectrum; len defaults to half of it. */
static Spectra *fromRaw(const char *who, RawSpectra *raw, int len)
{
    Spectra *s;
    int k;
    if (!raw) {
        native_error("%s: no raw spectra", who);
        return NULL;
    }
    if (!(s = buffer(who, len ? len : (raw->points ? raw->points : raw->len) / 2, NULL)))
        return NULL;
    for (k = 0; k < s->len && k < raw->len; ++k) {
        Complex c = raw->data[k];
        s->data[k].r = sqrtf(c.r * c.r + c.i * c.i);
        s->data[k].i = atan2f(c.i, c.r);
    }
    return s;
}

EXPORT Spectra *Spectra_CreateFromRaw(RawSpectra *raw) { return fromRaw("Spectra_CreateFromRaw", raw, 0); }
EXPORT Spectra *Spectra_CreateFromRawPreallocated(RawSpectra *raw, const Complex *arr, int len)
{
    (void)arr; /* the caller's array only gives the size; the result lives here */
    return fromRaw("Spectra_CreateFromRawPreallocated", raw, len > 0 ? len : -1);
}

EXPORT Complex *Signal_Samples(Signal *s) { return s ? s->data : NULL; }
EXPORT int Signal_NumSamples(Signal *s) { return s ? s->len : 0; }
EXPORT void Signal_Dispose(Signal *s) { release(s); }

/* A signal holds the unscaled inverse transform; finalising scales it by 1/n. A stereo signal
 * carries left in the real and right in the imaginary parts, as the packed forward transform. */
EXPORT void ifft_finalize_mono(Signal *s, float *out)
{
    int i;
    if (!s) { native_error("ifft_finalize_mono: no signal"); return; }
    for (i = 0; i < s->len; ++i)
        out[i] = s->data[i].r / s->len;
}

EXPORT void ifft_finalize_stereo(Signal *s, float *l, float *r)
{
    int i;
    if (!s) { native_error("ifft_finalize_stereo: no signal"); return; }
    for (i = 0; i < s->len; ++i) {
        l[i] = s->data[i].r / s->len;
        r[i] = s->data[i].i / s->len;
    }
}
