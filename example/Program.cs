// The example host: plays the engine's part for the program. It builds the scene (Scene.cs), starts the route
// service stand-in, runs the frame loop paced in real time and reads one user action a line from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using RouteServiceStub;
using UnityEngine;

public static class Program
{
    public const float FrameStep = 1f / 30f;
    private static readonly BlockingCollection<string> Lines = new();

    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: Example DATA_FOLDER");
            return 2;
        }
        Directory.CreateDirectory(args[0]);
        Application.persistentDataPath = Path.GetFullPath(args[0]);
        using var routeService = new RouteService();
        routeService.Start();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) Lines.Add(line);
            Lines.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();
        SFB.StandaloneFileBrowser.ReadLine = () => Lines.TryTake(out var l, Timeout.Infinite) ? l : null;

        EngineHost.Install();
        var scene = Scene.Build(routeService.BaseAddress);
        var actions = new Actions(scene);
        var clock = Stopwatch.StartNew();
        double next = 0, waitUntil = 0;
        // The user's actions begin once the program's start has opened its event, as a window shows only then.
        for (; scene.EntryPoint.EventController?.GetCurrentEventContext == null && Time.time < 10; next += FrameStep)
        {
            EngineHost.Tick(FrameStep);
            Thread.Sleep(TimeSpan.FromSeconds(FrameStep));
        }
        for (var frame = 0; ; frame++)
        {
            if (Time.time >= waitUntil && Lines.TryTake(out var line))
            {
                Console.WriteLine("> " + line);
                var result = actions.Run(line);
                if (result < 0) break;
                waitUntil = Time.time + result;
            }
            else if (Lines.IsCompleted && Time.time >= waitUntil) break;
            EngineHost.Tick(FrameStep);
            next += FrameStep;
            var sleep = next - clock.Elapsed.TotalSeconds;
            if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
        }
        // A few more frames let pending stores finish before the program ends.
        for (var i = 0; i < 10; i++) EngineHost.Tick(FrameStep);
        return 0;
    }
}
