using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mibeza.Utility
{
	public static class Math
	{
		public static Vector3 Multiply(this Vector3 v1, Vector3 v2)
		{
			return new Vector3(v1.x * v2.x, v1.y * v2.y, v1.z * v2.z);
		}

		public static Vector3 FlattenY(this Vector3 v)
		{
			return new Vector3(v.x, 0, v.z);
		}

		public static Vector3 FlattenX(this Vector3 v)
		{
			return new Vector3(0, v.y, v.z);
		}

		public static Vector3 FlattenZ(this Vector3 v)
		{
			return new Vector3(v.x, v.y, 0);
		}

		public static Vector3 CopyY(this Vector3 v, Vector3 y)
		{
			return new Vector3(v.x, y.y, v.z);
		}

		public static Vector3 CopyX(this Vector3 v, Vector3 y)
		{
			return new Vector3(y.x, v.y, v.z);
		}

		public static Vector3 CopyZ(this Vector3 v, Vector3 y)
		{
			return new Vector3(v.x, v.y, y.z);
		}

		/// <summary>
		/// Wraps into [0, 360), e.g. 725 -&gt; 5 and -30 -&gt; 330. Each loop pass removes one full
		/// turn, so huge inputs loop many times.
		/// </summary>
		public static float Angle360(float angle)
		{
			while (angle >= 360)
				angle -= 360;
			while (angle < 0)
				angle += 360;
			return angle;
		}

		public static float OffsetAngle(float angle, float offset)
		{
			angle += offset;
			// keep angle within 360
			return Angle360(angle);
		}

		//convert from 360 angle to 
		public static float AbsAngle(float angle)
		{
			//let's fold it into the left hand side
			if (angle > 180)
			{
				// Expects input in [0, 360). Folds it to a distance from 0 in [0, 180], e.g. 270
				// -> 90.
				return 360 - angle;
			}

			//looks like it's good
			return angle;
		}

		/*
		 returns true if checkAngle is within errorThreshold degrees away from sourceAngle. all angles clockwise, as per
		 Unity standards. saves you having to do all the wraparound calculations, just pass it the angle you WANT to be
		 facing, and it tells you whether you are or not.
		*/
		public static bool IsAngleNearAngle(float sourceAngle, float checkAngle, float errorThreshold)
		{
			//offset them so we can make sourceAngle 0 (easier to work with)
			checkAngle = OffsetAngle(checkAngle, -sourceAngle);
			// e.g. source 350 and check 10 give an offset of 20, which passes a threshold of 30.
			return AbsAngle(checkAngle) <= errorThreshold;
		}

		public static float RayDistanceToPoint(Ray ray, Vector3 point)
		{
			var lineVec = ray.direction;
			var pointVec = point - ray.origin;
			// Ray keeps its direction normalized, so the cross product's length is the
			// perpendicular distance to the ray's infinite line. Points behind the origin are
			// measured too.
			return Vector3.Cross(lineVec, pointVec).magnitude;
		}

		public static float RayDistanceToPoint(Vector3 rayOrigin, Vector3 rayDirection, Vector3 point)
		{
			var lineVec = rayDirection;
			var pointVec = point - rayOrigin;
			// rayDirection is not normalized here, so the result scales with its length.
			return Vector3.Cross(lineVec, pointVec).magnitude;
		}


		//A simple function for getting a smooth curve from any given points.
		//The 'smoothness' variable defines how many points are sampled along the curve per input point.
		public static Vector3[] GetSmoothCurve(Vector3[] arrayToCurve, float smoothness)
		{
			//This function was created because most curves (NGUI, GUI Draw Curve etc) only allow for 4 points. 
			//There's also the Unity animation curve, however it lacks efficiency and requires custom shaders to flip the texture.

			List<Vector3> pointList;
			Vector3[] curvedPoints;
			int pointsLength = 0;
			int numberOfSmoothCurvedPoints = 0;

			//Clamp smoothness to a minimum of 1
			if (smoothness < 1.0f)
			{
				smoothness = 1.0f;
			}

			//Assign values
			pointsLength = arrayToCurve.Length;
			// Smoothness is rounded first. With 4 points and smoothness 3 this is 11, and the loop
			// takes 12 samples from t = 0 to t = 1, so the first and last samples equal the input
			// endpoints.
			numberOfSmoothCurvedPoints = pointsLength * Mathf.RoundToInt(smoothness) - 1;
			pointList = new List<Vector3>(numberOfSmoothCurvedPoints);

			List<Vector3> pointListCopy;
			float percent = 0;
			for (int pointInTimeOnCurve = 0; pointInTimeOnCurve < numberOfSmoothCurvedPoints + 1; pointInTimeOnCurve++)
			{
				percent = Mathf.InverseLerp(0, numberOfSmoothCurvedPoints, pointInTimeOnCurve);

				pointListCopy = new List<Vector3>(arrayToCurve);
				// De Casteljau: each pass lerps neighbours and uses one fewer point, until element
				// 0 holds the Bezier point at percent. Each sample costs O(n²).
				for (int j = pointsLength - 1; j > 0; j--)
				{
					for (int i = 0; i < j; i++)
					{
						pointListCopy[i] =
							(1 - percent) * pointListCopy[i] +
							percent * pointListCopy[i + 1]; // Interpolate point based on progress
					}
				}

				pointList.Add(pointListCopy[0]);
			}

			//You can use the array or list, most built in functions need arrays
			curvedPoints = pointList.ToArray();
			return curvedPoints;
		}

		// Returns the highest perfect power of two lower than n
		public static int HighestPowerof2(int n)
		{
			if (n < 1)
				return 0;

			// Largest power of two not above n, e.g. 10 -> 8, 8 -> 8, 1 -> 1. n below 1 gives 0.
			int res = 1;
			for (int i = 0; i < 32; i++)
			{
				int curr = 1 << i;
				if (curr > n)
					break;

				res = curr;
			}

			return res;
		}

		public static float RootMeanSquare(System.Collections.Generic.IReadOnlyList<float> samples)
		{
			var count = samples.Count;
			var rms = 0.0f;

			for (var i = 0; i < count; ++i)
				rms = rms + samples[i] * samples[i];

			// An empty list divides 0 by 0 and returns NaN.
			rms = rms / count;
			rms = Mathf.Sqrt(rms);
			return rms;
		}

		public static float Max(float[] samples)
		{
			var count = samples.Length;
			// Starts at 0, so an empty array or all-negative samples return 0.
			var max = 0.0f;

			for (var i = 0; i < count; ++i)
				max = Mathf.Max(max, samples[i]);

			return max;
		}

		public static void Resample(in float[] source, ref float[] destination)
		{
			// Handle the edge case
			if (source.Length == 0 || destination.Length == 0)
			{
				// If the destination is empty, or the input is
				// empty, then bail early
				return;
			}

			int sourceLength = source.Length;
			int destinationLength = destination.Length;

			// Manually map the first and last points to keep their values
			destination[0] = source[0];
			// Endpoints are copied exactly. With destination length 1, both writes hit index 0 and
			// the source's last value wins.
			destination[destinationLength - 1] = source[sourceLength - 1];

			// Loop through the output array's elements, give each one
			// "evenly-spaced" value from the source array
			for (int i = 1; i < (destinationLength - 1); ++i)
			{
				// Figure out how far "through" the output array we're at
				float ratio = (float)i * (sourceLength - 1) / (destinationLength - 1);

				// This value will *only* be referenced by values for just
				// a portion of the input, which gives us our interpolation
				int firstSourceIndex = (int)ratio;

				// Interpolate between the two points without going out of bounds
				destination[i] = source[firstSourceIndex] + ((source[firstSourceIndex + 1] - source[firstSourceIndex])) * (ratio - firstSourceIndex);
			}
		}

		public static void CalculateStandardDeviation(float[] inputValues, out float average, out float deviation)
		{
			if (inputValues == null || inputValues.Length == 0)
			{
				average = 0;
				deviation = 0;
				return;
			}

			// Population deviation, dividing by N rather than N - 1: {2, 4} gives average 3 and
			// deviation 1. Null or empty input gives 0 and 0.
			var av = inputValues.Average();
			var sum = inputValues.Sum(d => (d - av) * (d - av));
			var standardDeviation = Mathf.Sqrt(sum / inputValues.Count());

			average = av;
			deviation = standardDeviation;
		}
	}
}
