/* Native replacement of the Theora video plug-in: decodes in-memory Ogg Theora clips with libtheora and libogg into the frame buffers that TheoraPlugin.cs sets. */
#include <stdlib.h>
#include <string.h>
#include <ogg/ogg.h>
#include <theora/theoradec.h>

/* Byte layout of one pixel for each TheoraOutputMode, by its value: R, G, B, L (grey), A and X (255). */
static const char *layouts[] = { "", "RGB", "RGBA", "RGBX", "ARGB", "XRGB", "BGR", "BGRA", "BGRX", "ABGR", "XBGR",
	"L", "LLL", "LLLA", "LLLX", "ALLL", "XLLL" };

typedef struct {
	unsigned char *data;
	long size, pos;
	const char *layout;
	int texw, texh, nframes;
	th_info info;
	th_dec_ctx *dec;
	ogg_sync_state sync;
	ogg_stream_state stream;
	int decoded, shown;
	unsigned char *buffer;
	int playing;
	double time;
} clip;

static void (*on_message)(const char *);
static void (*on_frame)(int);
static clip **clips;
static int nclips;

static void message(const char *text)
{
	if (on_message) on_message(text);
}

static clip *get(int id)
{
	return id >= 0 && id < nclips ? clips[id] : NULL;
}

static int next_page(clip *c, ogg_page *pg)
{
	while (ogg_sync_pageout(&c->sync, pg) != 1) {
		long n = c->size - c->pos;
		if (n <= 0) return 0;
		if (n > 4096) n = 4096;
		memcpy(ogg_sync_buffer(&c->sync, n), c->data + c->pos, n);
		ogg_sync_wrote(&c->sync, n);
		c->pos += n;
	}
	return 1;
}

static int next_packet(clip *c, ogg_packet *op)
{
	ogg_page pg;
	while (ogg_stream_packetout(&c->stream, op) != 1) {
		if (!next_page(c, &pg)) return 0;
		if (ogg_page_serialno(&pg) == c->stream.serialno) ogg_stream_pagein(&c->stream, &pg);
	}
	return 1;
}

static void close_stream(clip *c)
{
	if (c->dec) {
		th_decode_free(c->dec);
		ogg_stream_clear(&c->stream);
		ogg_sync_clear(&c->sync);
		th_info_clear(&c->info);
		c->dec = NULL;
	}
}

/* (Re)opens the clip at its start: finds the Theora stream among the first pages and reads its three headers. */
static int open_stream(clip *c)
{
	th_comment tc;
	th_setup_info *setup = NULL;
	ogg_packet op;
	ogg_page pg;
	int headers = 0;

	close_stream(c);
	ogg_sync_init(&c->sync);
	th_comment_init(&tc);
	c->pos = 0;
	while (headers == 0 && next_page(c, &pg) && ogg_page_bos(&pg)) {
		th_info_init(&c->info);
		ogg_stream_init(&c->stream, ogg_page_serialno(&pg));
		ogg_stream_pagein(&c->stream, &pg);
		if (ogg_stream_packetout(&c->stream, &op) == 1 && th_decode_headerin(&c->info, &tc, &setup, &op) > 0) headers = 1;
		else { ogg_stream_clear(&c->stream); th_info_clear(&c->info); }
	}
	if (headers == 0) { ogg_sync_clear(&c->sync); th_comment_clear(&tc); return 0; }
	while (headers < 3 && next_packet(c, &op) && th_decode_headerin(&c->info, &tc, &setup, &op) > 0) headers++;
	th_comment_clear(&tc);
	if (headers == 3) c->dec = th_decode_alloc(&c->info, setup);
	th_setup_free(setup);
	if (!c->dec) { ogg_stream_clear(&c->stream); ogg_sync_clear(&c->sync); th_info_clear(&c->info); return 0; }
	c->decoded = -1;
	return 1;
}

static int decode_to(clip *c, int frame)
{
	ogg_packet op;
	if (frame < c->decoded && !open_stream(c)) return 0;
	while (c->decoded < frame) {
		if (!next_packet(c, &op) || th_decode_packetin(c->dec, &op, NULL) < 0) return 0;
		c->decoded++;
	}
	return 1;
}

static unsigned char clamp(int v)
{
	return v < 0 ? 0 : v > 255 ? 255 : v;
}

/* Writes the decoded picture into the buffer, top row first, in rows of texw pixels (BT.601, video range). */
static void convert(clip *c)
{
	th_ycbcr_buffer yuv;
	int xdec = !(c->info.pixel_fmt & 1), ydec = !(c->info.pixel_fmt & 2);
	int bpp = strlen(c->layout), x, y, i;

	th_decode_ycbcr_out(c->dec, yuv);
	for (y = 0; y < (int)c->info.pic_height; y++) {
		int py = c->info.pic_y + y;
		unsigned char *out = c->buffer + (size_t)y * c->texw * bpp;
		const unsigned char *ly = yuv[0].data + py * yuv[0].stride;
		const unsigned char *lu = yuv[1].data + (py >> ydec) * yuv[1].stride;
		const unsigned char *lv = yuv[2].data + (py >> ydec) * yuv[2].stride;
		for (x = 0; x < (int)c->info.pic_width; x++) {
			int px = c->info.pic_x + x;
			int l = 298 * (ly[px] - 16) + 128, u = lu[px >> xdec] - 128, v = lv[px >> xdec] - 128;
			for (i = 0; i < bpp; i++) {
				switch (c->layout[i]) {
				case 'R': *out++ = clamp((l + 409 * v) >> 8); break;
				case 'G': *out++ = clamp((l - 100 * u - 208 * v) >> 8); break;
				case 'B': *out++ = clamp((l + 516 * u) >> 8); break;
				case 'L': *out++ = clamp(l >> 8); break;
				default: *out++ = 255;
				}
			}
		}
	}
}

static int pow2(int n)
{
	int p = 1;
	while (p < n) p <<= 1;
	return p;
}

int Init(void (*msgcallback)(const char *), void (*videocallback)(int), int useDirectMode)
{
	on_message = msgcallback;
	on_frame = videocallback;
	message("theoraplugin: initialised");
	return 1;
}

void UnloadClip(int id)
{
	clip *c = get(id);
	if (!c) return;
	close_stream(c);
	free(c->data);
	free(c);
	clips[id] = NULL;
}

void Deinit(void)
{
	int id;
	for (id = 0; id < nclips; id++) UnloadClip(id);
	free(clips);
	clips = NULL;
	nclips = 0;
	message("theoraplugin: deinitialised");
	on_message = NULL;
	on_frame = NULL;
}

int LoadClip(const unsigned char *data, unsigned int sz, int mode, int usePow2)
{
	clip *c;
	ogg_packet op;

	if (mode <= 0 || mode >= (int)(sizeof layouts / sizeof *layouts)) { message("LoadClip: unknown output mode"); return -1; }
	c = calloc(1, sizeof *c);
	c->data = malloc(sz ? sz : 1);
	memcpy(c->data, data, sz);
	c->size = sz;
	c->layout = layouts[mode];
	if (!open_stream(c)) {
		message("LoadClip: no Theora stream in the data");
		free(c->data);
		free(c);
		return -1;
	}
	while (next_packet(c, &op)) c->nframes++;
	open_stream(c);
	c->texw = usePow2 ? pow2(c->info.pic_width) : (int)c->info.pic_width;
	c->texh = usePow2 ? pow2(c->info.pic_height) : (int)c->info.pic_height;
	c->shown = -1;
	clips = realloc(clips, (nclips + 1) * sizeof *clips);
	clips[nclips] = c;
	return nclips++;
}

int PlayClip(int id)
{
	clip *c = get(id);
	if (!c) return 0;
	c->playing = 1;
	return 1;
}

int StopClip(int id)
{
	clip *c = get(id);
	if (!c) return 0;
	c->playing = 0;
	c->time = 0;
	return 1;
}

int PauseClip(int id)
{
	clip *c = get(id);
	if (!c) return 0;
	c->playing = 0;
	return 1;
}

int RestartClip(int id)
{
	clip *c = get(id);
	if (!c) return 0;
	c->time = 0;
	c->playing = 1;
	return 1;
}

float GetClipDuration(int id)
{
	clip *c = get(id);
	return c ? c->nframes * (float)c->info.fps_denominator / c->info.fps_numerator : 0;
}

float GetClipFPS(int id)
{
	clip *c = get(id);
	return c ? (float)c->info.fps_numerator / c->info.fps_denominator : 0;
}

int ClipSeekTime(int id, float time)
{
	clip *c = get(id);
	if (!c) return 0;
	c->time = time < 0 ? 0 : time > GetClipDuration(id) ? GetClipDuration(id) : time;
	return 1;
}

int ClipSeekFrame(int id, int frame)
{
	clip *c = get(id);
	if (!c) return 0;
	if (frame >= c->nframes) frame = c->nframes - 1;
	c->time = frame < 0 ? 0 : (double)frame * c->info.fps_denominator / c->info.fps_numerator;
	return 1;
}

int GetClipWidth(int id)
{
	clip *c = get(id);
	return c ? (int)c->info.pic_width : 0;
}

int GetClipHeight(int id)
{
	clip *c = get(id);
	return c ? (int)c->info.pic_height : 0;
}

int GetClipTexWidth(int id)
{
	clip *c = get(id);
	return c ? c->texw : 0;
}

int GetClipTexHeight(int id)
{
	clip *c = get(id);
	return c ? c->texh : 0;
}

int GetClipFrameSize(int id)
{
	clip *c = get(id);
	return c ? c->texw * c->texh * (int)strlen(c->layout) : 0;
}

int GetClipNumFrames(int id)
{
	clip *c = get(id);
	return c ? c->nframes : 0;
}

float GetClipTimePos(int id)
{
	clip *c = get(id);
	return c ? (float)c->time : 0;
}

int SetClipFrameBuffer(int id, unsigned char *buffer)
{
	clip *c = get(id);
	if (!c) return 0;
	c->buffer = buffer;
	c->shown = -1;
	return 1;
}

/* Non-zero when the buffer's first pixel, read in the clip's layout, is r 255, g 127, b 63, a 31. */
int CheckBufferSignature(int id, const unsigned char *buffer)
{
	clip *c = get(id);
	const char *p;
	if (!c || !buffer) return 0;
	for (p = c->layout; *p; p++, buffer++) {
		if ((*p == 'R' && *buffer != 255) || (*p == 'G' && *buffer != 127) ||
		    (*p == 'B' && *buffer != 63) || (*p == 'A' && *buffer != 31)) return 0;
	}
	return 1;
}

/* Advances the playing clips; each clip whose frame changed gets it in its buffer, then the frame callback. */
void PluginUpdate(float delta_time)
{
	int id, frame;
	for (id = 0; id < nclips; id++) {
		clip *c = clips[id];
		double duration;
		if (!c) continue;
		duration = GetClipDuration(id);
		if (c->playing) {
			c->time += delta_time;
			if (c->time >= duration) { c->time = duration; c->playing = 0; }
		}
		frame = (int)(c->time * c->info.fps_numerator / c->info.fps_denominator + 1e-4);
		if (frame >= c->nframes) frame = c->nframes - 1;
		if (c->buffer && frame >= 0 && frame != c->shown && decode_to(c, frame)) {
			convert(c);
			c->shown = frame;
			if (on_frame) on_frame(id);
		}
	}
}
