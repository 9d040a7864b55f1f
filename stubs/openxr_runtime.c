/* Stand-in for an OpenXR runtime (a headset), loaded by SDL through SDL_OPENXR_LIBRARY: one simulated
 * session. Its instance and system (1) are handed out by the framework stand-in, as SDL would create
 * them; each new session starts afresh. Frame and swapchain calls check their order. */
#include <openxr/openxr.h>
#include <stdio.h>
#include <string.h>

#define FN(name) static XrResult XRAPI_CALL name
#define HANDLE(type, value) ((type)(uintptr_t)(value))

static XrSessionState state, events[8];
static int head, tail, waited, begun, acquired, image_waited, released, next_image, frames, shown;
static XrTime now;

static void set_state(XrSessionState s) { events[tail++ % 8] = state = s; }

FN(create_session)(XrInstance instance, const XrSessionCreateInfo *info, XrSession *session)
{
    head = tail = waited = begun = acquired = image_waited = released = next_image = frames = shown = 0;
    *session = HANDLE(XrSession, 2);
    set_state(XR_SESSION_STATE_READY);
    return XR_SUCCESS;
}

FN(poll_event)(XrInstance instance, XrEventDataSessionStateChanged *e)
{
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

FN(wait_frame)(XrSession session, const XrFrameWaitInfo *info, XrFrameState *frame)
{
    if (state < XR_SESSION_STATE_SYNCHRONIZED) return XR_ERROR_SESSION_NOT_RUNNING;
    if (waited) return XR_ERROR_CALL_ORDER_INVALID;
    waited = 1;
    frame->predictedDisplayPeriod = 16666667;
    frame->predictedDisplayTime = now += frame->predictedDisplayPeriod;
    frame->shouldRender = state >= XR_SESSION_STATE_VISIBLE;
    return XR_SUCCESS;
}

FN(begin_frame)(XrSession session, const XrFrameBeginInfo *info)
{
    if (!waited || begun) return XR_ERROR_CALL_ORDER_INVALID;
    waited = released = 0;
    begun = 1;
    return XR_SUCCESS;
}

/* A layer must show the swapchain image released in this frame. */
FN(end_frame)(XrSession session, const XrFrameEndInfo *info)
{
    if (!begun) return XR_ERROR_CALL_ORDER_INVALID;
    if (info->displayTime != now) return XR_ERROR_TIME_INVALID;
    for (uint32_t i = 0; i < info->layerCount; i++) {
        const XrCompositionLayerQuad *quad = (const XrCompositionLayerQuad *)info->layers[i];
        if (quad->type != XR_TYPE_COMPOSITION_LAYER_QUAD || quad->subImage.swapchain != HANDLE(XrSwapchain, 3) || !released)
            return XR_ERROR_LAYER_INVALID;
    }
    begun = 0;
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
    if (acquired) return XR_ERROR_CALL_ORDER_INVALID;
    acquired = 1;
    *index = next_image;
    next_image = (next_image + 1) % 3;
    return XR_SUCCESS;
}

FN(wait_image)(XrSwapchain swapchain, const XrSwapchainImageWaitInfo *info)
{
    if (!acquired || image_waited) return XR_ERROR_CALL_ORDER_INVALID;
    image_waited = 1;
    return XR_SUCCESS;
}

FN(release_image)(XrSwapchain swapchain, const XrSwapchainImageReleaseInfo *info)
{
    if (!image_waited) return XR_ERROR_CALL_ORDER_INVALID;
    acquired = image_waited = 0;
    released = 1;
    return XR_SUCCESS;
}

FN(create_swapchain)(XrSession session, const XrSwapchainCreateInfo *info, XrSwapchain *swapchain)
{
    *swapchain = HANDLE(XrSwapchain, 3);
    return XR_SUCCESS;
}

FN(create_space)(XrSession session, const XrReferenceSpaceCreateInfo *info, XrSpace *space)
{
    *space = HANDLE(XrSpace, 4);
    return XR_SUCCESS;
}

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
