// Stand-in for the host engine's terrain and for MdxLib's model, which are not in this repository.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace UnityEngine.Terrain
{
	public class Landscape : Component
	{
		public Landscape() { }

		public Landscape( GameObject gameObject ) : base( gameObject ) { }

		public MapPath WarCraftMapPath { get; } = new MapPath();
	}

	/// <summary>
	/// open ground whose height the host gives as a function of x and z; Y is up
	/// </summary>
	public class MapPath
	{
		public Func<float, float, float> Height { get; set; } = ( x, z ) => 0.0f;

		public void GetHeightAndRotation( Vector3 p, out Vector3 position, out Vector3 normal )
		{
			position = new Vector3( p.X, Height( p.X, p.Z ), p.Z );
			// slope from central differences one unit either side
			float dx = ( Height( p.X + 1, p.Z ) - Height( p.X - 1, p.Z ) ) / 2;
			float dz = ( Height( p.X, p.Z + 1 ) - Height( p.X, p.Z - 1 ) ) / 2;
			normal = Vector3.Normalize( new Vector3( -dx, 1, -dz ) );
		}

		public float Act( Vector3 from, Vector3 to )
		{
			return new Vector2( to.X - from.X, to.Z - from.Z ).Length();
		}

		public void RequestPaths( Vector3 from, Vector3 to, out List<Vector3> result )
		{
			result = new List<Vector3> { to };
		}
	}
}

namespace MdxLib.Model
{
	public class CModel
	{
		// the names of the model's sequences
		public List<string> Sequences { get; } = new List<string>();
	}
}
