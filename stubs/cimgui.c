/* Stand-in for cimgui (Dear ImGui's C API) where ImGui.NET ships no native library (Arm): only
 * the functions the engine's ImGuiManager calls. It has no windows, so every frame's draw list is
 * empty, and its font atlas is one white pixel. The structs keep the offsets ImGui.NET 1.89.1
 * reads directly: ImGuiIO.DisplaySize 8, DeltaTime 16, Fonts 80; ImFontAtlas.TexID 8,
 * TexWidth 48, TexHeight 52. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    int flags;
    void *tex_id;
    char unread[32];
    int tex_width, tex_height;
    uint32_t *pixels;
} Atlas;

typedef struct {
    char head[80]; /* DisplaySize and DeltaTime are written here by ImGui.NET */
    Atlas *fonts;
    char tail[14320];
} IO;

typedef struct {
    IO io;
    Atlas atlas;
    char draw_data[64]; /* ImDrawData with no command lists */
} Context;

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

IO *igGetIO(void) { return &current->io; }
void *igMemAlloc(size_t size) { return malloc(size); }
void igNewFrame(void) { }
void igEndFrame(void) { }
void igRender(void) { }
void *igGetDrawData(void) { return current->draw_data; }

/* The atlas owns the font data it is given, as Dear ImGui's does; with no rasteriser it is freed
 * at once. */
void *ImFontAtlas_AddFontFromMemoryTTF(Atlas *atlas, void *data, int size, float pixels, const void *config, const void *ranges)
{
    free(data);
    return &font;
}

void ImFontAtlas_GetTexDataAsRGBA32(Atlas *atlas, unsigned char **pixels, int *width, int *height, int *bytes_per_pixel)
{
    if (!atlas->pixels) {
        atlas->pixels = malloc(4);
        memset(atlas->pixels, 0xFF, 4);
        atlas->tex_width = atlas->tex_height = 1;
    }
    *pixels = (unsigned char *)atlas->pixels;
    *width = atlas->tex_width;
    *height = atlas->tex_height;
    if (bytes_per_pixel) *bytes_per_pixel = 4;
}

void ImFontAtlas_SetTexID(Atlas *atlas, void *id) { atlas->tex_id = id; }

void ImFontAtlas_ClearTexData(Atlas *atlas)
{
    free(atlas->pixels);
    atlas->pixels = NULL;
}
