// Shared by the library stand-ins (DOTween, BestHTTP, ads, publisher SDK): a hidden object whose Update runs their work on the engine's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

internal sealed class LibraryDriver : MonoBehaviour
{
    private static LibraryDriver instance;
    private static readonly List<Action> everyFrame = new List<Action>();
    private static readonly Queue<Action> posted = new Queue<Action>();

    /// <summary>
    /// Runs the action in every frame (while the driver exists: callers call Ensure first).
    /// </summary>
    public static void EveryFrame(Action action)
    {
        everyFrame.Add(action);
    }

    /// <summary>
    /// Runs the action once, on the main thread, in the next frame. Safe from any thread once the
    /// driver exists (Ensure is called on the main thread first).
    /// </summary>
    public static void Post(Action action)
    {
        lock (posted)
            posted.Enqueue(action);
    }

    public static void Ensure()
    {
        if (instance == null)
        {
            var go = new GameObject("[LibraryDriver]");
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            instance = go.AddComponent<LibraryDriver>();
        }
    }

    private void Update()
    {
        foreach (var action in everyFrame.ToArray())
            Run(action);
        int count;
        lock (posted)
            count = posted.Count;
        for (int i = 0; i < count; i++)
        {
            Action action;
            lock (posted)
                action = posted.Dequeue();
            Run(action);
        }
    }

    private static void Run(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}
