/*
 * Mesh extensions that scan blend shape names in index order. They return the first index whose
 * name ends with, or contains, the given text, or -1 when no name matches.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace Mibeza.Utility
{
	public static class MyExtensions
	{
		public static int GetBlendShapeIndexEndingWith(this Mesh mesh, string name)
		{
			int index = -1;

			for (int i = 0; i < mesh.blendShapeCount; i++)
			{
				if (mesh.GetBlendShapeName(i).EndsWith(name))
				{
					return i;
				}
			}

			return index;
		}

		public static int GetBlendShapeIndexContains(this Mesh mesh, string name)
		{
			int index = -1;

			for (int i = 0; i < mesh.blendShapeCount; i++)
			{
				if (mesh.GetBlendShapeName(i).Contains(name))
				{
					return i;
				}
			}

			return index;
		}
	}
}
