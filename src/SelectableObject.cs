using Microsoft.Xna.Framework;
using UnityEngine;
using UnityEngine.Graphics;
using UnityEngine.Components;
using UnityEngine.Core;

namespace UnityEngine.Attributes
{
	/// <summary>
	/// selectable object is an object the player can select, shown with a selection circle
	/// </summary>
	public partial class SelectableObject : Component
	{
		#region InternalData
		// the name the selection circle's model is registered under
		public const string RENDER_NAME = "SelectionCircle";
		private bool _IsSelected;
		#endregion

		#region Data

		/// <summary>
		/// if this object is selected by the player
		/// </summary>
		public bool IsSelected
		{
			get { return _IsSelected; }
			set { _IsSelected = value; }
		}

		public RendererInstance Instance
		{
			get;
			set;
		}

		private ModelRenderer CircleRenderer
		{
			get;
			set;
		}
		#endregion

		#region Constructor
		public SelectableObject()
			: base()
		{
			Reset();
		}

		public SelectableObject( GameObject gameObject )
			: base( gameObject )
		{
			Reset();
		}

		private void Reset()
		{
		}
		#endregion

		#region Methods

		public override void Startup( GameTime time )
		{
			// load a MDX renderer
			CircleRenderer = SceneManager.Instance.PaletteRendererManager.GetPaletteRenderer( EPaletteRendererType.ModelRenderer, RENDER_NAME ) as ModelRenderer;
			// The circle follows this object's Transform at 1.5 times its scale.
			Instance = new RendererInstance( GameObject.GetComponent<Transform>(), this.CircleRenderer, Vector3.Zero, Vector3.One * 1.5f );
			// Linking the unit's renderer lets the circle instance be handled with the unit.
			Instance.Renderer = GameObject.GetComponent<Renderer>();
			Instance.IsMovable = true;
			SceneManager.Instance.AddInstance( Instance );

			// set a default animation
			var player = this.CircleRenderer.Player;
			// The clip is looked up by name, so the circle model must contain a sequence called
			// Friendly.
			player.SetAnimationClip( player.FindName( "Friendly" ) );
			player.SequencePlayer.Start( 1.0f );

			// base
			base.Startup( time );
		}

		public override void Update( GameTime time )
		{
			// update instance first
			var renderer = GameObject.GetComponent<Renderer>();
			// When the unit cannot be drawn, the circle is only culled. Its position is not
			// updated and base.Update is skipped.
			if ( !renderer.IsValid || !renderer.Visibility )
				Instance.IsInBoundingFrustum = false;
			else
			{
				var transform = GameObject.GetComponent<Transform>();
				Instance.Position = transform.Position;
				// The circle is shown only while selected. It still follows the unit when it is
				// hidden.
				if ( _IsSelected )
					Instance.IsVisible = true;
				else
					Instance.IsVisible = false;
				base.Update( time );
			}
		}
		#endregion
	}
}
