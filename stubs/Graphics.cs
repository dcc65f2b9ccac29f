// Stand-in for the host engine, which is not in this repository: its renderers, Transform and Renderer; nothing is loaded or drawn.
using System.Collections.Generic;
using MdxLib.Model;
using Microsoft.Xna.Framework;
using UnityEngine.Components;
using UnityEngine.Graphics;

namespace UnityEngine.Graphics
{
	public enum EPaletteRendererType { ModelRenderer }

	public class PaletteRendererManager
	{
		// the renderers the host registered, by name
		public Dictionary<string, ModelRenderer> Renderers { get; } = new Dictionary<string, ModelRenderer>();

		public object GetPaletteRenderer( EPaletteRendererType type, string name )
		{
			return Renderers[name];
		}
	}

	public class ModelRenderer
	{
		public ModelRenderer( CModel model )
		{
			Model = model;
			Player = new SequenceAnimationPlayer( model );
		}

		public CModel Model { get; }

		public SequenceAnimationPlayer Player { get; }
	}

	public class SequenceAnimationPlayer
	{
		private readonly CModel _Model;

		public SequenceAnimationPlayer( CModel model )
		{
			_Model = model;
		}

		public int AnimationClip { get; private set; } = -1;

		public SequencePlayer SequencePlayer { get; } = new SequencePlayer();

		public int FindName( string name )
		{
			return _Model.Sequences.IndexOf( name );
		}

		public void SetAnimationClip( int clip )
		{
			AnimationClip = clip;
		}
	}

	public class SequencePlayer
	{
		public float Speed { get; private set; }

		public void Start( float speed )
		{
			Speed = speed;
		}
	}

	public class RendererInstance
	{
		public RendererInstance( Transform transform, ModelRenderer modelRenderer, Vector3 offset, Vector3 scale )
		{
			ModelRenderer = modelRenderer;
			Scale = scale;
		}

		public ModelRenderer ModelRenderer { get; }

		public Vector3 Scale { get; }

		public Renderer Renderer { get; set; }

		public bool IsMovable { get; set; }

		public bool IsInBoundingFrustum { get; set; } = true;

		public Vector3 Position { get; set; }

		public bool IsVisible { get; set; }
	}
}

namespace UnityEngine.Components
{
	public class Transform : Component
	{
		public Transform() { }

		public Transform( GameObject gameObject ) : base( gameObject ) { }

		public Vector3 Position { get; set; }

		public Vector3 Rotation { get; set; }

		public Matrix RotationBefore { get; set; }

		public Vector3 RotationAfterVector3 { get; set; }
	}

	public class Renderer : Component
	{
		public Renderer() { }

		public Renderer( GameObject gameObject ) : base( gameObject ) { }

		public ModelRenderer ModelRenderer { get; set; }

		public bool IsValid
		{
			get { return ModelRenderer != null && ModelRenderer.Model != null; }
		}

		public bool Visibility { get; set; } = true;
	}
}
