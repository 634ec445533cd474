/* Stand-in for MiddleVR's native Unity rendering plug-in (MiddleVR_UnityRendering), which is not present: the
   functions the MiddleVR scripts import. No VR display is driven; the render-event callbacks that the scripts hand
   to GL.IssuePluginEvent count their calls and keep the last camera id, which MiddleVR_StandIn_GetCount reads. */

static int s_Initialized = 0;
static int s_CopyCameraCalls = 0;
static int s_EndOfFrameCalls = 0;
static int s_LastCameraId = -1;

static void CopyCamera(int cameraId)
{
    s_CopyCameraCalls++;
    s_LastCameraId = cameraId;
}

static void CallEndOfFrame(int eventId)
{
    (void)eventId;
    s_EndOfFrameCalls++;
}

void InitRenderPlugin(void) { s_Initialized = 1; }

void *MiddleVR_Get_CopyCamera_Callback(void) { return (void *)CopyCamera; }

void *MiddleVR_Get_CallEndOfFrame_Callback(void) { return (void *)CallEndOfFrame; }

/* 0: initialized, 1: copy-camera calls, 2: end-of-frame calls, 3: last copied camera id. */
int MiddleVR_StandIn_GetCount(int which)
{
    switch (which)
    {
        case 0: return s_Initialized;
        case 1: return s_CopyCameraCalls;
        case 2: return s_EndOfFrameCalls;
        default: return s_LastCameraId;
    }
}
