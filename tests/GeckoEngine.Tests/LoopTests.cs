using System.Numerics;
using GeckoEngine.Configuration;
using GeckoEngine.Input;
using Xunit;

namespace GeckoEngine.Tests;

public class LoopTests
{
    [Fact]
    public void NativeLogLinesReachTheLoggerAndTheFirstDriverNameWins()
    {
        TestGame game = TestGame.Create(1);
        game.Run();

        Assert.Contains("[Debug] [SDL] SDL_GPU Driver: stand-in", game.Log);
        Assert.Contains("[Info] [FNA3D] FNA3D Driver: SDLGPU", game.Log);
        Assert.Equal("stand-in", game.GraphicsBackendInUse);
    }

    [Fact]
    public void SchedulersRunQueuedWorkOnTheNextUpdateAndDraw()
    {
        TestGame game = TestGame.Create(3);
        int ranOnUpdate = 0, ranOnDraw = 0, repeats = 0;
        game.AfterUpdate = g =>
        {
            if (g.Updates != 1) return;
            g.Scheduler.Schedule(() => ranOnUpdate = g.Updates + 1);
            g.GraphicsScheduler.Schedule(() => ranOnDraw = g.Passes.Count + 1);
            // Work queued by queued work waits for the next call.
            g.Scheduler.Schedule(Again);
            void Again() { repeats++; g.Scheduler.Schedule(Again); }
        };
        game.Run();

        Assert.Equal((2, 1, game.Updates - 1), (ranOnUpdate, ranOnDraw, repeats));
    }

    [Fact]
    public void MultithreadedModeUpdatesOnItsOwnThreadAfterTheFirstTick()
    {
        TestGame game = TestGame.Create(5, new GeckoEngineConfig { UseMultithreading = true });
        List<string> threads = [];
        game.AfterUpdate = _ => { lock (threads) threads.Add(Thread.CurrentThread.Name); };
        game.Run();

        Assert.Equal(Thread.CurrentThread.Name, threads[0]);
        Assert.All(threads.Skip(1), name => Assert.Equal("GeckoEngine Update Thread", name));
        Assert.True(threads.Count > 1);
        Assert.Equal(5, game.Passes.Count);
    }

    [Fact]
    public void ExceptionOnTheUpdateThreadIsLoggedAsCriticalAndEndsTheGame()
    {
        // The window would stay open for a thousand frames; only the exception can end it sooner.
        TestGame game = TestGame.Create(1000, new GeckoEngineConfig { UseMultithreading = true });
        game.AfterUpdate = _ =>
        {
            if (Thread.CurrentThread.Name == "GeckoEngine Update Thread")
                throw new InvalidOperationException("broken update");
        };
        game.Run();

        Assert.Contains("[Critical] [Update] Critical exception in update thread: System.InvalidOperationException: broken update", game.Log);
        Assert.True(game.Passes.Count < 1000);
    }

    private class CursorOnlyDriver : InputDriver
    {
        public override InputType Type => InputType.Cursor;
        public override bool IsActive => true;
        public override Vector2 CursorPosition => new(1, 2);
    }

    [Fact]
    public void InputDriverDefaultsHoldForMembersADriverDoesNotOverride()
    {
        using CursorOnlyDriver driver = new();

        Assert.True(driver.Initialize());
        Assert.Equal(new Vector2(1, 2), driver.CursorPosition);
        Assert.Throws<InputTypeNotSupportedException>(() => driver.ButtonState);
        Assert.Throws<InputTypeNotSupportedException>(() => driver.ScrollDelta);
    }
}
