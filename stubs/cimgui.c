/* Stand-in for cimgui where ImGui.NET ships no native library: the calls ImGuiManager makes, no
 * windows and a 1x1 white font atlas. The offsets that ImGui.NET 1.89.1 reads directly are kept. */
#include <stdlib.h>
#include <string.h>

typedef struct { int flags; void *tex_id; char unread[32]; int tex_width, tex_height; unsigned char *pixels; } Atlas;
typedef struct { char display_size_and_delta_time[80]; Atlas *fonts; char rest[14320]; } IO;
typedef struct { IO io; Atlas atlas; char draw_data[64]; /* no command lists */ } Context;

static Context *current;
static char font;

void *igCreateContext(Atlas *shared)
{
    Context *context = calloc(1, sizeof(Context));
    context->io.fonts = shared ? shared : &context->atlas;
    if (!current) current = context;
    return context;
}

void igSetCurrentContext(Context *context) { current = context; }

void igDestroyContext(Context *context)
{
    if (!context) context = current;
    if (context == current) current = NULL;
    free(context->atlas.pixels);
    free(context);
}

void *igGetIO(void) { return &current->io; }
void *igMemAlloc(size_t size) { return malloc(size); }
void igNewFrame(void) { }
void igEndFrame(void) { }
void igRender(void) { }
void *igGetDrawData(void) { return current->draw_data; }

/* The atlas owns the font data, as Dear ImGui's does; with nothing to rasterise it frees it at once. */
void *ImFontAtlas_AddFontFromMemoryTTF(Atlas *atlas, void *data, int size, float pixels, const void *config, const void *ranges)
{
    free(data);
    return &font;
}

void ImFontAtlas_GetTexDataAsRGBA32(Atlas *atlas, unsigned char **pixels, int *width, int *height, int *bytes_per_pixel)
{
    if (!atlas->pixels) memset(atlas->pixels = malloc(4), 0xFF, 4);
    *pixels = atlas->pixels;
    *width = *height = atlas->tex_width = atlas->tex_height = 1;
    if (bytes_per_pixel) *bytes_per_pixel = 4;
}

void ImFontAtlas_SetTexID(Atlas *atlas, void *id) { atlas->tex_id = id; }

void ImFontAtlas_ClearTexData(Atlas *atlas)
{
    free(atlas->pixels);
    atlas->pixels = NULL;
}
