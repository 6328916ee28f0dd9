/* The game's audio-analysis plugin, imported by the C# wrappers as DllImport("native").
 * Every object the plugin hands back lives in its own memory; no function keeps a pointer to a
 * caller's array past the call that passed it (the runtime moves managed arrays between calls). */
#ifndef NATIVE_H
#define NATIVE_H

#include <stdlib.h>

#define EXPORT __attribute__((visibility("default")))

typedef struct { float r, i; } Complex;                     /* matches the C# Complex */
/* points: the size of the transform last written into a buffer (0: none, len is used) */
typedef struct { int len; Complex *data; int points; } Buffer;
typedef Buffer RawSpectra; /* full complex spectrum */
typedef Buffer Spectra;    /* first half of a raw spectrum: r magnitude, i phase */
typedef Buffer Signal;     /* unscaled inverse transform */
typedef struct { int len; float *data; int custom; } Envelope;

#define NUM_SPECTRA 84  /* notes A3 .. G#9, A5 being index 24 */
#define NUM_BANDS 8     /* base, octaves 3..8, highs (MusicBand order) */
typedef struct { float spectra[NUM_SPECTRA]; float bands[NUM_BANDS]; } ChromaticSpectra;

void native_error(const char *fmt, ...);
int native_ready(void);
void *native_alloc(size_t size);

#endif
