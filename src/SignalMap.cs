/*
 * Builds a signal-strength map as a 256x256 texture on this sprite. On the first processed frame
 * it fires rays from every Beacon in the current scene, bends them by gravity and counts how often
 * each grid cell is crossed. RegenerateTexture turns those counts into colors, but only for cells
 * marked revealed. Cells are revealed one at a time by RevealLocation or all at once by RevealMap.
 * Gravity and occlusion for a cell are sampled once, when a ray first lands in it, and reused by
 * every later ray.
 */
using Godot;
using System;
using System.Linq;
using System.Collections.Generic;

public partial class SignalMap : Sprite2D
{
	/// <summary>
	/// Per-cell crossing counts, written by SendSubSpaceSignal and read when coloring.
	/// </summary>
	private long[,] Grid = new long[SIGNAL_CELLS_PER_SIDE, SIGNAL_CELLS_PER_SIDE];
	private bool[,] GravityCacheFilled = new bool[SIGNAL_CELLS_PER_SIDE, SIGNAL_CELLS_PER_SIDE];
	/// <summary>
	/// Per-cell acceleration, valid only where GravityCacheFilled is set.
	/// </summary>
	private Vector2[,] GravityCache = new Vector2[SIGNAL_CELLS_PER_SIDE, SIGNAL_CELLS_PER_SIDE];
	private bool[,] RevealedSquares = new bool[SIGNAL_CELLS_PER_SIDE, SIGNAL_CELLS_PER_SIDE];
	/// <summary>
	/// True when the first sample point in the cell lay inside a CelestialBody's radius.
	/// </summary>
	private bool[,] OcclusionCache = new bool[SIGNAL_CELLS_PER_SIDE, SIGNAL_CELLS_PER_SIDE];
	private bool MapGenerated = false;
	private const int SIGNAL_CELLS_PER_SIDE = 256;
	private Image CurrentImage;
	/// <summary>
	/// Normalizer for colors: the 90th-percentile distinct count, set by RegenerateTexture.
	/// </summary>
	private float TopVal;
	public override void _Process(double delta)
	{
		base._Process(delta);
		// Runs once; the flag is set only after the texture exists.
		if (!MapGenerated)
		{
			IEnumerable<Beacon> beacons = Util.FindChildrenByType<Beacon>(GetTree().CurrentScene);
			GD.Print("Found beacons: " + string.Join<StringName>(',', beacons.Select(it => it.Name)));
			PrintGlobalToLocal(GlobalPosition);
			foreach (Beacon beacon in beacons)
			{
				PrintGlobalToLocal(beacon.GlobalPosition);
				if (!beacon.IsDirectional)
				{
					// Non-directional beacons send 200 rays evenly spaced around the full circle,
					// each with a random speed of 1 to 1.5.
					for (int rayCount = 200, i = 0; i < rayCount; ++i)
					{
						SendSubSpaceSignal(beacon.GlobalPosition, new Vector2(Mathf.Cos((float)i / rayCount * Mathf.Pi * 2), Mathf.Sin((float)i / rayCount * Mathf.Pi * 2)) * Util.RandF(1f, 1.5f));
					}
				}
				else
				{
					// Directional beacons send a 0.5-radian fan of 200 rays from a random start
					// angle.
					float ang = Util.RandF(0, Mathf.Pi * 2);
					for (int rayCount = 200, i = 0; i < rayCount; ++i)
					{
						SendSubSpaceSignal(beacon.GlobalPosition, new Vector2(Mathf.Cos(ang + (float)i / rayCount * 0.5f), Mathf.Sin(ang + (float)i / rayCount * 0.5f)) * Util.RandF(0.2f, 1.5f));
					}
				}
			}
			RegenerateTexture();
			Modulate = Colors.White;
			MapGenerated = true;
		}
	}
	private void PrintGlobalToLocal(Vector2 pos)
	{
		GD.Print($"GlobalToLocal({pos}) => {GlobalToLocal(pos)}");
	}
	private Vector2I GlobalToLocal(Vector2 global)
	{
		// Treats 1152 world units as the full grid, so x=576 maps to cell 128. Points off the map
		// clamp to edge cells.
		Vector2 localPos = global / new Vector2(1152, 1152) * new Vector2(SIGNAL_CELLS_PER_SIDE, SIGNAL_CELLS_PER_SIDE);
		return new Vector2I(
			Util.Clamp(Mathf.RoundToInt(localPos.X), 0, SIGNAL_CELLS_PER_SIDE - 1),
			Util.Clamp(Mathf.RoundToInt(localPos.Y), 0, SIGNAL_CELLS_PER_SIDE - 1)
			);
	}
	/// <summary>
	/// Simulates a sub-space signal from a beacon (depends on gravity).
	/// </summary>
	/// <param name="pos">The position of the beacon</param>
	/// <param name="mov">The direction of the signal</param>
	private void SendSubSpaceSignal(Vector2 pos, Vector2 mov)
	{
		// Halves each step, so a ray makes 2000 half-steps.
		int fact = 2;
		// At zero, the first occluded cell ends the ray.
		int bouncesLeft = 0;
		for (int dur = 0; dur < 1000 * fact; ++dur)
		{
			pos += mov / fact;
			// The ±1-unit jitter is about 0.22 cells, so rays near a cell boundary can land on
			// either side.
			Vector2I cell = GlobalToLocal(pos + new Vector2(Util.RandF(-1, 1), Util.RandF(-1, 1)));
			if (!GravityCacheFilled[cell.X, cell.Y])
			{
				GravityCache[cell.X, cell.Y] = LD59Utils.ApplyGravity(this, pos) / 60 * 2.2f;
				foreach (CelestialBody celestial in Util.FindChildrenByType<CelestialBody>(GetTree().CurrentScene))
				{
					if (celestial.GlobalPosition.DistanceTo(pos) < celestial.Radius)
					{
						OcclusionCache[cell.X, cell.Y] = true;
					}
				}
				GravityCacheFilled[cell.X, cell.Y] = true;
			}
			if (OcclusionCache[cell.X, cell.Y])
			{
				// if within occlusion zone, bounce off it
				if (bouncesLeft <= 0)
				{
					break;
				}
				else
				{
					// Backs up three half-steps, then reverses direction.
					pos -= mov / fact * 3;
					mov = -mov;
					--bouncesLeft;
				}
			}
			mov += GravityCache[cell.X, cell.Y];
			// Caps speed at 1. Start speeds above 1 shrink after the first gravity step.
			if (mov.Length() > 1)
			{
				mov = mov.Normalized();
			}
			// Border cells are never counted, because clamped off-map points pile up there.
			if (cell.X != 0 && cell.Y != 0 && cell.X < SIGNAL_CELLS_PER_SIDE - 1 && cell.Y < SIGNAL_CELLS_PER_SIDE - 1)
			{
				++Grid[cell.X, cell.Y];
			}
		}
	}
	private Color GenerateColorForCell(Vector2I cell)
	{
		// Example: TopVal=50, count=10 gives 0.2, so hue 0.32 and brightness 0.9. Ratios of 0.4
		// and above share one color; 1.5 and above turn white.
		float hue = Grid[cell.X, cell.Y] / TopVal;
		Color c = Color.FromHsv(Util.Clamp(hue, 0, 0.4f) * 1.6f, 0.6f, Util.Clamp(hue, 0, 0.4f) / 2 + 0.8f, 1);
		if (hue >= 1.5f)
		{
			c = Colors.White;
		}
		return c;
	}
	private void RegenerateTexture()
	{
		CurrentImage = Image.CreateEmpty(SIGNAL_CELLS_PER_SIDE, SIGNAL_CELLS_PER_SIDE, false, Image.Format.Rgba8);
		long maxVal = 0;
		HashSet<long> distinctVals = new HashSet<long>();
		for (int col = 0; col < CurrentImage.GetWidth(); ++col)
		{
			for (int row = 0; row < CurrentImage.GetHeight(); ++row)
			{
				// Indexed [x, y], matching SetPixel(x, y) below.
				maxVal = Math.Max(maxVal, Grid[row, col]);
				distinctVals.Add(Grid[row, col]);
			}
		}
		long[] arr = distinctVals.Order().ToArray();
		// With 20 distinct values this picks index 18, the 19th smallest.
		TopVal = arr[(arr.Length * 9) / 10];
		GD.Print($"maxVal={maxVal} TopVal={TopVal}");
		for (int col = 0; col < CurrentImage.GetWidth(); ++col)
		{
			for (int row = 0; row < CurrentImage.GetHeight(); ++row)
			{
				// only generate shade for location if it's been... "discovered" by the player, so his map has fog of war'n'all
				if (RevealedSquares[row, col])
				{
					CurrentImage.SetPixel(row, col, GenerateColorForCell(new Vector2I(row, col)));
				}
			}
		}
		// there's a 4096x4096 image;
		// heh... since the transforms stack against the image and generate weird shit, you _need_ to scale it down :/
		Scale /= (float)SIGNAL_CELLS_PER_SIDE / Texture.GetWidth();
		Visible = true;
		// Must follow the Scale change, which reads the old texture's width. On later calls that
		// width is already 256, so the factor is 1.
		Texture = ImageTexture.CreateFromImage(CurrentImage);
		Util.FindChildByName<CanvasItem>(GetTree().CurrentScene, "LoadingCover").Visible = false;
	}
	/// <summary>
	///  Reveal location to player on map (discover)
	/// </summary>
	/// <param name="pos">Position of the signal</param>
	public void RevealLocation(Vector2 pos)
	{
		Vector2I local = GlobalToLocal(pos);
		// Skipping known cells avoids rebuilding the texture.
		if (RevealedSquares[local.X, local.Y])
		{
			return;
		}
		RevealedSquares[local.X, local.Y] = true;
		if (CurrentImage != null)
		{
			// Changes one pixel but rebuilds the whole texture from the image.
			CurrentImage.SetPixel(local.X, local.Y, GenerateColorForCell(local));
			Texture = ImageTexture.CreateFromImage(CurrentImage);
		}
		else RegenerateTexture();
	}
	public void RevealMap()
	{
		for (int i = 0; i < SIGNAL_CELLS_PER_SIDE; ++i)
		{
			for (int j = 0; j < SIGNAL_CELLS_PER_SIDE; ++j)
			{
				RevealedSquares[j, i] = true;
			}
		}
		RegenerateTexture();
		foreach (Beacon child in Util.FindChildrenByType<Beacon>(GetTree().CurrentScene))
		{
			child.Visible = true;	// reveal all the beacons since likely used the cheat
		}
	}
	public override void _Input(InputEvent @event)
	{
		base._Input(@event);
		// Only debug builds respond to this action.
		if (OS.IsDebugBuild() && @event.IsActionPressed("cheat_reveal_whole_map"))
		{
			RevealMap();
		}
	}
}
