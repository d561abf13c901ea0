using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>Starts the program as the example does: the scene, then frames until the start is done.</summary>
public static class TestProgram
{
    public static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "clips-" + Guid.NewGuid())).FullName;

    public static Scene Start(string folder, string routeService = "http://127.0.0.1:9")
    {
        EngineHost.Reset();
        Application.persistentDataPath = folder;
        var scene = Scene.Build(routeService);
        Until(() => scene.EntryPoint.EventController?.GetCurrentEventContext != null);
        return scene;
    }

    /// <summary>Runs frames until the condition holds, for at most the given real time, so that background work can finish.</summary>
    public static void Until(Func<bool> condition, float seconds = 20)
    {
        for (var clock = System.Diagnostics.Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds;)
        {
            EngineHost.Tick(0.02f);
            if (condition()) return;
            Thread.Sleep(2);
        }
        Assert.True(condition(), "condition not reached");
    }

    /// <summary>Runs frames for the given time of the frame clock.</summary>
    public static void Frames(float seconds)
    {
        for (var t = 0f; t < seconds; t += 0.02f)
        {
            EngineHost.Tick(0.02f);
            Thread.Sleep(4);
        }
    }
}

[Collection("Engine")]
public class ProgramTests
{
    [Fact]
    public void StartOpensTheWorkspaceAndItsEventAndTheSameEventAgain()
    {
        var folder = TestProgram.NewFolder();
        var scene = TestProgram.Start(folder);
        var opened = scene.EntryPoint.EventController.GetCurrentEventContext.EventTable;
        Assert.Single(scene.EntryPoint.WorkspaceController.Workspace.Events);
        Assert.True(Actions.Find("Canvas/Import").activeInHierarchy);
        Assert.False(Actions.Find("Canvas/ClipPanel").activeSelf);

        scene = TestProgram.Start(folder);
        Assert.Equal(opened.Id, scene.EntryPoint.EventController.GetCurrentEventContext.EventTable.Id);
        Assert.Single(scene.EntryPoint.WorkspaceController.Workspace.Events);
    }
}
