/* Plain stand-in for Windows' sound device (winmm.dll) and codec manager (msacm32.dll), as NAudio calls them. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/* WAVEFORMATEX, packed as Windows lays it out. */
#pragma pack(push, 2)
typedef struct { uint16_t tag, channels; uint32_t rate, avgBytes; uint16_t blockAlign, bits, extra; } WaveFormat;
#pragma pack(pop)

/* WAVEHDR and ACMSTREAMHEADER as NAudio's WaveHeader and AcmStreamHeaderStruct lay them out on 64 bits. */
typedef struct { char *data; int32_t length, recorded; intptr_t user; int32_t flags, loops; void *next; intptr_t reserved; } WaveHeader;
typedef struct { int32_t size, status; intptr_t user; uint8_t *src; int32_t srcLength, srcUsed; intptr_t srcUser;
    uint8_t *dst; int32_t dstLength, dstUsed; intptr_t dstUser; } StreamHeader;

enum { DONE = 1, PREPARED = 2, INQUEUE = 0x10, TIME_BYTES = 4, ACM_DONE = 0x10000, ACM_PREPARED = 0x20000, ACMERR_NOTPOSSIBLE = 512 };

/* The device: plays nothing, counts what was written. */
typedef struct { uint64_t written; } Device;

int waveOutOpen(Device **device, intptr_t id, const WaveFormat *format, intptr_t callback, intptr_t instance, int32_t flags)
{
    *device = calloc(1, sizeof(Device));
    return 0;
}

int waveOutPrepareHeader(Device *device, WaveHeader *header, int32_t size)
{
    header->flags |= PREPARED;
    return 0;
}

int waveOutUnprepareHeader(Device *device, WaveHeader *header, int32_t size)
{
    header->flags &= ~PREPARED;
    return 0;
}

/* The buffer is played at once: it leaves the queue done. */
int waveOutWrite(Device *device, WaveHeader *header, int32_t size)
{
    device->written += (uint32_t)header->length;
    header->flags = (header->flags & ~INQUEUE) | DONE;
    return 0;
}

int waveOutReset(Device *device)
{
    return 0;
}

/* MMTIME: answered in bytes, the format the device keeps. */
int waveOutGetPosition(Device *device, uint32_t *time, int32_t size)
{
    time[0] = TIME_BYTES;
    time[1] = (uint32_t)device->written;
    return 0;
}

int waveOutClose(Device *device)
{
    free(device);
    return 0;
}

/* The codec: MPEG audio in, 16-bit PCM silence out. */
typedef struct { WaveFormat src, dst; } Stream;

int acmFormatSuggest(intptr_t driver, const WaveFormat *src, WaveFormat *dst, int32_t size, int32_t flags)
{
    dst->tag = 1;
    dst->channels = src->channels;
    dst->rate = src->rate;
    dst->bits = 16;
    dst->blockAlign = src->channels * 2;
    dst->avgBytes = src->rate * dst->blockAlign;
    dst->extra = 0;
    return 0;
}

int acmStreamOpen(Stream **stream, intptr_t driver, const WaveFormat *src, const WaveFormat *dst, void *filter, intptr_t callback, intptr_t instance, int32_t flags)
{
    if (src->tag != 0x55 || dst->tag != 1)
        return ACMERR_NOTPOSSIBLE;
    *stream = malloc(sizeof(Stream));
    memcpy(&(*stream)->src, src, sizeof(WaveFormat));
    memcpy(&(*stream)->dst, dst, sizeof(WaveFormat));
    return 0;
}

/* Bytes in for bytes out (flags 0: from source), at the two formats' rates, with room for one more frame. */
int acmStreamSize(Stream *stream, int32_t input, int32_t *output, int32_t flags)
{
    uint64_t src = stream->src.avgBytes, dst = stream->dst.avgBytes;
    *output = flags == 0 ? (int32_t)(input * dst / src + 1152 * stream->dst.blockAlign) : (int32_t)(input * src / dst);
    return 0;
}

int acmStreamPrepareHeader(Stream *stream, StreamHeader *header, int32_t flags)
{
    header->status |= ACM_PREPARED;
    return 0;
}

int acmStreamUnprepareHeader(Stream *stream, StreamHeader *header, int32_t flags)
{
    header->status &= ~ACM_PREPARED;
    return 0;
}

static const uint16_t bitrates[2][3][15] = {
    { { 0, 32, 64, 96, 128, 160, 192, 224, 256, 288, 320, 352, 384, 416, 448 },
      { 0, 32, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 384 },
      { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 } },
    { { 0, 32, 48, 56, 64, 80, 96, 112, 128, 144, 160, 176, 192, 224, 256 },
      { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 },
      { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 } } };
static const uint16_t rates[3] = { 44100, 48000, 32000 };

/* Reads the frame header at p: its length in bytes and its samples per channel; 0 where no whole frame starts. */
static int frame(const uint8_t *p, int left, int *samples)
{
    if (left < 4 || p[0] != 0xFF || (p[1] & 0xE0) != 0xE0)
        return 0;
    int version = (p[1] >> 3) & 3, layer = 3 - ((p[1] >> 1) & 3), index = p[2] >> 4, rateIndex = (p[2] >> 2) & 3, pad = (p[2] >> 1) & 1;
    if (version == 1 || layer == 3 || index == 0 || index == 15 || rateIndex == 3)
        return 0;
    int rate = rates[rateIndex] >> (version == 3 ? 0 : version == 2 ? 1 : 2);
    int kbps = bitrates[version == 3 ? 0 : 1][layer][index], length;
    if (layer == 0)
    {
        *samples = 384;
        length = (12000 * kbps / rate + pad) * 4;
    }
    else
    {
        *samples = layer == 2 && version != 3 ? 576 : 1152;
        length = *samples / 8 * 1000 * kbps / rate + pad;
    }
    return length <= left ? length : 0;
}

/* Each whole frame that fits becomes its length of silence. */
int acmStreamConvert(Stream *stream, StreamHeader *header, int32_t flags)
{
    int used = 0, written = 0, samples, length;
    while ((length = frame(header->src + used, header->srcLength - used, &samples)) > 0
        && written + samples * stream->dst.blockAlign <= header->dstLength)
    {
        memset(header->dst + written, 0, samples * stream->dst.blockAlign);
        used += length;
        written += samples * stream->dst.blockAlign;
    }
    header->srcUsed = used;
    header->dstUsed = written;
    header->status |= ACM_DONE;
    return 0;
}

int acmStreamClose(Stream *stream, int32_t flags)
{
    free(stream);
    return 0;
}
