using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

/// <summary>
/// Util.cs Node searches, random picks and one-shot sounds shared by the scripts
/// </summary>
public static class Util {
    /// <summary>
    /// The node's descendants that are a T and match the predicate, depth first in tree order,
    /// down to depth levels below the node.
    /// </summary>
    public static IEnumerable<T> FindChildrenByPredicate<T>(Node node, Func<T, bool> predicate, int depth = int.MaxValue) where T : Node {
        if (depth <= 0) yield break;
        foreach (var child in node.GetChildren()) {
            if (child is T it && predicate(it)) yield return it;
            foreach (var found in FindChildrenByPredicate(child, predicate, depth - 1)) yield return found;
        }
    }

    public static IEnumerable<T> FindChildrenByType<T>(Node node) where T : Node => FindChildrenByPredicate<T>(node, _ => true);

    /// <summary>
    /// Returns null when no descendant is a T.
    /// </summary>
    public static T FindChildByType<T>(Node node) where T : Node => FindChildrenByType<T>(node).FirstOrDefault();

    /// <summary>
    /// Returns null when no descendant down to depth levels is a T with that name.
    /// </summary>
    public static T FindChildByName<T>(Node node, string name, int depth = int.MaxValue) where T : Node =>
        FindChildrenByPredicate<T>(node, it => it.Name.ToString() == name, depth).FirstOrDefault();

    public static T Choice<T>(IEnumerable<T> items) {
        var list = items.ToList();
        return list[Random.Shared.Next(list.Count)];
    }

    public static float RandF(float min, float max) => min + Random.Shared.NextSingle() * (max - min);

    public static T Clamp<T>(T value, T min, T max) where T : INumber<T> => T.Clamp(value, min, max);

    /// <summary>
    /// Plays the sound once on a player under the current scene, not under ctx, which may be
    /// freed this frame; the player frees itself when the sound has finished.
    /// </summary>
    public static void SpawnOneShotSound(string path, Node ctx, float volumeDb) {
        var player = new AudioStreamPlayer();
        player.Stream = GD.Load<AudioStream>(path);
        player.VolumeDb = volumeDb;
        ctx.GetTree().CurrentScene.AddChild(player);
        player.Finished += player.QueueFree;
        player.Play();
    }
}
