/* Stand-in for an OpenXR runtime (a headset), loaded by SDL through SDL_OPENXR_LIBRARY: a simulated
 * session on the instance (1) that the framework stand-in hands out. Calls check their order. */
#include <openxr/openxr.h>
#include <stdio.h>
#include <string.h>

#define FN(name) static XrResult XRAPI_CALL name
#define HANDLE(type, value) ((type)(uintptr_t)(value))
#define STEP(at, from, to) if (at != (from)) return XR_ERROR_CALL_ORDER_INVALID; at = (to)

static XrSessionState state, events[8];
/* frame: 0 ended, 1 waited, 2 begun; image: 0 released, 1 acquired, 2 waited */
static int head, tail, frame, image, released, next_image, frames, shown;
static XrTime now;

static void set_state(XrSessionState s) { events[tail++ % 8] = state = s; }

FN(create_session)(XrInstance instance, const XrSessionCreateInfo *info, XrSession *session)
{
    head = tail = frame = image = released = next_image = frames = shown = 0;
    *session = HANDLE(XrSession, 2);
    set_state(XR_SESSION_STATE_READY);
    return XR_SUCCESS;
}

FN(poll_event)(XrInstance instance, XrEventDataSessionStateChanged *e)
{
    if (e->type != XR_TYPE_EVENT_DATA_BUFFER) return XR_ERROR_VALIDATION_FAILURE;
    if (head == tail) return XR_EVENT_UNAVAILABLE;
    *e = (XrEventDataSessionStateChanged){XR_TYPE_EVENT_DATA_SESSION_STATE_CHANGED, NULL, HANDLE(XrSession, 2), events[head++ % 8], now};
    return XR_SUCCESS;
}

FN(begin_session)(XrSession session, const XrSessionBeginInfo *info)
{
    if (state != XR_SESSION_STATE_READY) return XR_ERROR_SESSION_NOT_READY;
    set_state(XR_SESSION_STATE_SYNCHRONIZED);
    return XR_SUCCESS;
}

FN(wait_frame)(XrSession session, const XrFrameWaitInfo *info, XrFrameState *state_out)
{
    if (state < XR_SESSION_STATE_SYNCHRONIZED) return XR_ERROR_SESSION_NOT_RUNNING;
    STEP(frame, 0, 1);
    state_out->predictedDisplayPeriod = 16666667;
    state_out->predictedDisplayTime = now += state_out->predictedDisplayPeriod;
    state_out->shouldRender = state >= XR_SESSION_STATE_VISIBLE;
    return XR_SUCCESS;
}

FN(begin_frame)(XrSession session, const XrFrameBeginInfo *info)
{
    STEP(frame, 1, 2);
    released = 0;
    return XR_SUCCESS;
}

FN(end_frame)(XrSession session, const XrFrameEndInfo *info)
{
    if (frame != 2) return XR_ERROR_CALL_ORDER_INVALID;
    if (info->displayTime != now) return XR_ERROR_TIME_INVALID;
    for (uint32_t i = 0; i < info->layerCount; i++) {
        const XrCompositionLayerQuad *quad = (const XrCompositionLayerQuad *)info->layers[i];
        if (quad->type != XR_TYPE_COMPOSITION_LAYER_QUAD || quad->subImage.swapchain != HANDLE(XrSwapchain, 3) || !released)
            return XR_ERROR_LAYER_INVALID;
    }
    frame = 0;
    frames++;
    shown += info->layerCount > 0;
    if (state == XR_SESSION_STATE_SYNCHRONIZED) {
        set_state(XR_SESSION_STATE_VISIBLE);
        set_state(XR_SESSION_STATE_FOCUSED);
    }
    return XR_SUCCESS;
}

FN(acquire_image)(XrSwapchain swapchain, const XrSwapchainImageAcquireInfo *info, uint32_t *index)
{
    STEP(image, 0, 1);
    *index = next_image;
    next_image = (next_image + 1) % 3;
    return XR_SUCCESS;
}

FN(wait_image)(XrSwapchain swapchain, const XrSwapchainImageWaitInfo *info) { STEP(image, 1, 2); return XR_SUCCESS; }
FN(release_image)(XrSwapchain swapchain, const XrSwapchainImageReleaseInfo *info) { STEP(image, 2, 0); released = 1; return XR_SUCCESS; }
FN(create_swapchain)(XrSession session, const XrSwapchainCreateInfo *info, XrSwapchain *out) { *out = HANDLE(XrSwapchain, 3); return XR_SUCCESS; }
FN(create_space)(XrSession session, const XrReferenceSpaceCreateInfo *info, XrSpace *out) { *out = HANDLE(XrSpace, 4); return XR_SUCCESS; }
FN(destroy_swapchain)(XrSwapchain swapchain) { return XR_SUCCESS; }

FN(destroy_session)(XrSession session)
{
    printf("OpenXR stand-in: session destroyed; %d frames ended, %d showing the swapchain image\n", frames, shown);
    fflush(stdout);
    return XR_SUCCESS;
}

FN(destroy_instance)(XrInstance instance)
{
    printf("OpenXR stand-in: instance destroyed\n");
    fflush(stdout);
    return XR_SUCCESS;
}

#define ENTRY(name, function) {name, (PFN_xrVoidFunction)function}
static const struct { const char *name; PFN_xrVoidFunction function; } functions[] = {
    ENTRY("xrCreateSession", create_session), ENTRY("xrPollEvent", poll_event),
    ENTRY("xrBeginSession", begin_session), ENTRY("xrWaitFrame", wait_frame),
    ENTRY("xrBeginFrame", begin_frame), ENTRY("xrEndFrame", end_frame),
    ENTRY("xrCreateSwapchain", create_swapchain), ENTRY("xrDestroySwapchain", destroy_swapchain),
    ENTRY("xrAcquireSwapchainImage", acquire_image), ENTRY("xrWaitSwapchainImage", wait_image),
    ENTRY("xrReleaseSwapchainImage", release_image), ENTRY("xrCreateReferenceSpace", create_space),
    ENTRY("xrDestroySession", destroy_session), ENTRY("xrDestroyInstance", destroy_instance),
};

/* As a loader does, nothing is handed out without an instance (this runtime creates none). */
XRAPI_ATTR XrResult XRAPI_CALL xrGetInstanceProcAddr(XrInstance instance, const char *name, PFN_xrVoidFunction *function)
{
    *function = NULL;
    if (instance != HANDLE(XrInstance, 1)) return XR_ERROR_HANDLE_INVALID;
    for (size_t i = 0; i < sizeof functions / sizeof *functions; i++)
        if (strcmp(functions[i].name, name) == 0)
            return *function = functions[i].function, XR_SUCCESS;
    return XR_ERROR_FUNCTION_UNSUPPORTED;
}
