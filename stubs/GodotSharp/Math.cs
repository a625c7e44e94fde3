// Stands in for Godot's engine and C# API: the math types the scripts use.
using System;

namespace Godot;

public record struct Vector2(float X, float Y)
{
    public static Vector2 Zero => new(0, 0);
    public static Vector2 One => new(1, 1);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
    public static Vector2 operator -(Vector2 a) => new(-a.X, -a.Y);
    public static Vector2 operator *(Vector2 a, float s) => new(a.X * s, a.Y * s);
    public static Vector2 operator *(float s, Vector2 a) => a * s;
    public static Vector2 operator *(Vector2 a, Vector2 b) => new(a.X * b.X, a.Y * b.Y);
    public static Vector2 operator /(Vector2 a, float s) => new(a.X / s, a.Y / s);
    public static Vector2 operator /(Vector2 a, Vector2 b) => new(a.X / b.X, a.Y / b.Y);
    public float Length() => MathF.Sqrt(X * X + Y * Y);
    public float DistanceSquaredTo(Vector2 to) => (to.X - X) * (to.X - X) + (to.Y - Y) * (to.Y - Y);
    public float DistanceTo(Vector2 to) => MathF.Sqrt(DistanceSquaredTo(to));
    public Vector2 Normalized() => Length() == 0 ? this : this / Length();
    public float AngleToPoint(Vector2 to) => MathF.Atan2(to.Y - Y, to.X - X);
    public override string ToString() => $"({X}, {Y})";
}

public record struct Vector2I(int X, int Y)
{
    public override string ToString() => $"({X}, {Y})";
}

public static class Mathf
{
    public const float Pi = MathF.PI;
    public const float Tau = MathF.Tau;
    public static float Sin(float s) => MathF.Sin(s);
    public static float Cos(float s) => MathF.Cos(s);
    public static int RoundToInt(float s) => (int)MathF.Round(s);
}

public record struct Color(float R, float G, float B, float A = 1f)
{
    public static Color FromHsv(float hue, float saturation, float value, float alpha = 1f)
    {
        float h = (hue - MathF.Floor(hue)) * 6, f = h - MathF.Floor(h);
        float p = value * (1 - saturation), q = value * (1 - saturation * f), t = value * (1 - saturation * (1 - f));
        return (int)h switch
        {
            0 => new(value, t, p, alpha),
            1 => new(q, value, p, alpha),
            2 => new(p, value, t, alpha),
            3 => new(p, q, value, alpha),
            4 => new(t, p, value, alpha),
            _ => new(value, p, q, alpha),
        };
    }
}

public static class Colors
{
    public static Color White => new(1, 1, 1);
}

/// <summary>
/// Equality is by reference here, since no Equals or == is defined, whereas Godot's StringName
/// compares names; two made from one string are unequal.
/// </summary>
public sealed class StringName(string name)
{
    public static implicit operator StringName(string name) => new(name);
    public static implicit operator string(StringName name) => name?.ToString();
    public override string ToString() => name;
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ExportAttribute : Attribute { }
