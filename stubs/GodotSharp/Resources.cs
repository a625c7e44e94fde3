// Stands in for Godot's engine and C# API: resources, images, files under user:// and the OS.
using System;
using System.Collections.Generic;
using System.IO;

namespace Godot;

public static class GD
{
    /// <summary>
    /// What res:// holds: the start fills it, as the project's files would.
    /// </summary>
    public static readonly Dictionary<string, Resource> Resources = new();

    public static void Print(params object[] what) => Console.WriteLine(string.Concat(what));

    public static T Load<T>(string path) where T : class => Resources.GetValueOrDefault(path) as T;
}

public class Resource { }

public class AudioStream : Resource { }

/// <summary>
/// Made from a function that builds the scene's node tree.
/// </summary>
public class PackedScene(string path, Func<Node> build) : Resource
{
    public T Instantiate<T>() where T : class
    {
        var root = build();
        root.SceneFilePath = path;
        return root as T;
    }
}

public abstract class Texture2D : Resource
{
    public abstract int GetWidth();
}

/// <summary>
/// Blank art of a given size.
/// </summary>
public class PlaceholderTexture2D : Texture2D
{
    public Vector2 Size { get; set; }
    public override int GetWidth() => (int)Size.X;
}

public class ImageTexture : Texture2D
{
    private Image Image;

    public static ImageTexture CreateFromImage(Image image) => new() { Image = image.Copy() };
    public Image GetImage() => Image.Copy();
    public override int GetWidth() => Image.GetWidth();
}

public class Image : Resource
{
    public enum Format { Rgba8 }

    private Color[,] Pixels;

    public static Image CreateEmpty(int width, int height, bool useMipmaps, Format format) => new() { Pixels = new Color[width, height] };
    public int GetWidth() => Pixels.GetLength(0);
    public int GetHeight() => Pixels.GetLength(1);
    public void SetPixel(int x, int y, Color color) => Pixels[x, y] = color;
    public Color GetPixel(int x, int y) => Pixels[x, y];
    internal Image Copy() => new() { Pixels = (Color[,])Pixels.Clone() };
}

/// <summary>
/// user:// is godot/app_userdata/LD59 under $XDG_DATA_HOME (default ~/.local/share), as on Linux.
/// </summary>
public class FileAccess : IDisposable
{
    public enum ModeFlags { Read = 1, Write = 2 }

    private string FilePath;

    public static FileAccess Open(string path, ModeFlags flags)
    {
        if (path.StartsWith("user://"))
        {
            var data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            if (string.IsNullOrEmpty(data)) data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local/share");
            path = Path.Combine(data, "godot/app_userdata/LD59", path["user://".Length..]);
        }
        if (flags == ModeFlags.Read) return File.Exists(path) ? new FileAccess { FilePath = path } : null;
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "");
        return new FileAccess { FilePath = path };
    }

    public string GetAsText(bool skipCr = false) => File.ReadAllText(FilePath);
    public void StoreString(string text) => File.AppendAllText(FilePath, text);

    /// <summary>
    /// Each call above reads or writes the whole file at once, so nothing stays open to close.
    /// </summary>
    public void Dispose() { }
}

public static class OS
{
#if DEBUG
    public static bool IsDebugBuild() => true;
#else
    public static bool IsDebugBuild() => false;
#endif

    /// <summary>
    /// Not the editor, nor any other feature tag the scripts ask for.
    /// </summary>
    public static bool HasFeature(string tagName) => false;
}
