/*
 * Turns a texture's alpha into a signed distance ramp, with alpha above 0.5 counting as inside.
 * Apply runs the vertical pass, then the horizontal pass, over one shared Distances array, and
 * maps each distance back to alpha. Distances are in pixels, negative outside and zero or positive
 * inside.
 */
using UnityEngine;

public static class DistanceField
{
	public static void Apply(Texture2D texture)
	{
		Color[] pixels = texture.GetPixels();

		Generator generator = new Generator(texture.width, texture.height, pixels);
		generator.Pass1();
		generator.Pass2();

		for (int i = 0; i < generator.Pixels.Length; i++)
		{
			// Distance 0 gives alpha 0.7, -32 gives 0.45, -89.6 or less gives 0, and 38.4 or more
			// gives 1.
			pixels[i].a = Mathf.Clamp01(generator.Distances[i] / 128f + 0.7f);
		}

		// generator.Pixels is the same array as pixels, so the new alphas are what gets stored.
		texture.SetPixels(generator.Pixels);
	}

	private class Generator
	{
		/// <summary>
		/// Given to every pixel of a transparent column that has no alpha 0.5 transition; an opaque
		/// one gets its negation.
		/// </summary>
		public const float MaxDistance = -1000;

		public readonly int Width;
		public readonly int Height;
		public readonly Color[] Pixels;
		public float[] Distances;

		public Generator(int width, int height, Color[] pixels)
		{
			Width = width;
			Height = height;
			Pixels = pixels;
			Distances = new float[pixels.Length];
		}

		public void Pass0()
		{
			for (int x = 0; x < Width; x++)
			{
				for (int y = 0; y < Height; y++)
				{
					int index = ToIndex(x, y);
					Color color = Pixels[index];
					Distances[index] = color.a < 0.5f ? MaxDistance : 0f;
				}
			}
		}

		/// <summary>
		/// Gives each pixel its vertical distance to the nearest in/out boundary of its column,
		/// e.g. an inside run from y=5 to 10 above an outside pixel at 11 gets 0,1,2,3,2,1, with
		/// the midpoint loop recounting the lower half from the bottom edge.
		/// </summary>
		public void Pass1()
		{
			for (int x = 0; x < Width; x++)
			{
				int start = 0;
				bool transparentStart = false;

				int y = 0;
				while (y < Height)
				{
					// While the current run began at y=0, its top is the texture edge rather than
					// a boundary, so it is only skipped here and the loop below counts it from its
					// bottom boundary.
					if (start == 0)
					{
						for (; y < Height && (Pixels[ToIndex(x, y)].a > 0.5f) == transparentStart; y++)
						{
						}
					}
					else
					{
						for (; y < Height && (Pixels[ToIndex(x, y)].a > 0.5f) == transparentStart; y++)
						{
							Distances[ToIndex(x, y)] = (y - start) * (transparentStart ? 1 : -1);
						}

						if (y < Height)
						{
							start = (y + start) / 2;
						}
						else
						{
							start = y;
						}
					}

					if (y < Height)
					{
						for (; start < y; start++)
						{
							Distances[ToIndex(x, start)] = (start - y) * (transparentStart ? -1 : 1);
						}

						transparentStart = !transparentStart;
					}
				}

				// Reached with start below Height only when the whole column is one state.
				for (; start < Height; start++)
				{
					Distances[ToIndex(x, start)] = transparentStart ? -MaxDistance : MaxDistance;
				}
			}
		}

		/// <summary>
		/// Writes a ramp from x that steps one further from zero per pixel, stops at a pixel
		/// already nearer zero and returns that index; the Min helpers write outside (negative)
		/// ramps, the Max helpers inside ones.
		/// </summary>
		private int PropagateMinLeft(int x, int y, float v)
		{
			for (; x >= 0; x--)
			{
				if (Distances[ToIndex(x, y)] > v)
				{
					break;
				}

				Distances[ToIndex(x, y)] = v--;
			}
			return x;
		}

		private int PropagateMaxLeft(int x, int y, float v)
		{
			for (; x >= 0; x--)
			{
				if (Distances[ToIndex(x, y)] < v)
				{
					break;
				}

				Distances[ToIndex(x, y)] = v++;
			}
			return x;
		}

		private int PropagateMinRight(int x, int y, float v)
		{
			for (; x < Width; x++)
			{
				if (Distances[ToIndex(x, y)] > v)
				{
					break;
				}

				Distances[ToIndex(x, y)] = v--;
			}
			return x;
		}

		private int PropagateMaxRight(int x, int y, float v)
		{
			for (; x < Width; x++)
			{
				if (Distances[ToIndex(x, y)] < v)
				{
					break;
				}

				Distances[ToIndex(x, y)] = v++;
			}
			return x;
		}

		/// <summary>
		/// Row by row, pulls each value toward the horizontal distance to the nearest state change,
		/// keeping whichever value is nearer zero.
		/// </summary>
		public void Pass2()
		{
			for (int y = 0; y < Height; y++)
			{
				for (int x = 0; x < Width - 1; x++)
				{
					var left = Distances[ToIndex(x, y)];
					var right = Distances[ToIndex(x + 1, y)];

					if (left < 0)
					{
						if (right >= 0)
						{
							PropagateMinLeft(x, y, -1);
							// x resumes just before where the ramp stopped, so the next compared
							// pair is the last written pixel and the one that stopped it.
							x = Mathf.Max(x, PropagateMaxRight(x + 1, y, 0) - 2); // skip forwards
						}
						else if (right <= left + 1)
						{
							x = Mathf.Max(x, PropagateMinRight(x + 1, y, left - 1) - 2); // skip forwards
						}
						else if (right >= left - 1)
						{
							PropagateMinLeft(x, y, right - 1);
						}
					}
					else
					{
						if (right < 0)
						{
							PropagateMaxLeft(x, y, 0);
							x = Mathf.Max(x, PropagateMinRight(x + 1, y, -1) - 2); // skip forwards
						}
						else if (right >= left - 1)
						{
							x = Mathf.Max(x, PropagateMaxRight(x + 1, y, left + 1) - 2); // skip forwards
						}
						else if (right <= left + 1)
						{
							PropagateMaxLeft(x, y, right + 1);
						}
					}
				}
			}
		}

		public void Pass2HQ()
		{
			for (int x = 0; x < Width; x++)
			{
				for (int y = 0; y < Height; y++)
				{
					var distance = Distances[ToIndex(x, y)];
					var inside = Pixels[ToIndex(x, y)].a > 0.5f;

					int min = (distance < 0f) ? 0 : Mathf.FloorToInt(distance);
					int max = distance < 0 ? Mathf.CeilToInt(-distance) : 256;
					max = Mathf.Min(max, 128);

					if (min > max)
					{
						continue;
					}

					int sx = Mathf.Max(x - max, 0);
					int sy = Mathf.Max(y - max, 0);
					int psx = Mathf.Min(x + max, Width - 1);
					int psy = Mathf.Min(y + max, Height - 1);

					int max2 = max * max;
					for (int px = sx; px <= psx; px++)
					{
						for (int py = sy; py <= psy; py++)
						{
							int d = (px - x) * (px - x) + (py - y) * (py - y);

							if (d > max2)
							{
								continue;
							}

							var inside2 = Pixels[ToIndex(px, py)].a > 0.5f;
							if (inside != inside2)
							{
								max2 = d;
							}
						}
					}

					if (max2 < max * max)
					{
						Distances[ToIndex(x, y)] = Mathf.Sqrt(max2) * (inside ? 1 : -1);
					}
				}
			}
		}

		private int ToIndex(int x, int y)
		{
			return x + y * Width;
		}
	}
}
