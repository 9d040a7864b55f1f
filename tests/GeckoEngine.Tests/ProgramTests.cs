using System.Diagnostics;
using Xunit;

namespace GeckoEngine.Tests;

public class ProgramTests
{
    [Fact]
    public void ProgramStartsMirrorsIntoTheHeadsetAndExitsInOrder()
    {
        ProcessStartInfo start = new("dotnet", ["GeckoEngine.dll", "--openxr"]) { RedirectStandardOutput = true };
        start.Environment["FNA_STANDIN_FRAMES"] = "3";
        start.Environment["SDL_OPENXR_LIBRARY"] = Path.Combine(AppContext.BaseDirectory, "libopenxr_standin.so");
        using Process program = Process.Start(start)!;
        string output = program.StandardOutput.ReadToEnd();
        program.WaitForExit();

        Assert.Equal(0, program.ExitCode);
        string[] inOrder =
        [
            "[Info] [Startup] Starting GeckoEngine...", "[Info] [Startup] Initializing OpenXR (previous step took ",
            "[Info] [Startup] Initializing graphics (previous step took ", "[Info] [Startup] Startup took ",
            "Window closed after 3 frames; its last frame showed:\nDrawCall {",
            "OpenXR stand-in: session destroyed; 4 frames ended, 3 showing the swapchain image",
            "OpenXR stand-in: instance destroyed",
        ];
        Assert.Equal(inOrder, inOrder.Where(output.Contains).OrderBy(line => output.IndexOf(line, StringComparison.Ordinal)));
    }
}
