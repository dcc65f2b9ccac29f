/*
 * Checks how the unit's command receiver, kinetic and selectable components behave once they are
 * joined to the stub engine as the host joins them: orders becoming paths, turning and walking,
 * key nudges, following the ground and tilting, and the selection circle. Each test calls Build,
 * which also runs Startup, and then steps the scene with Frame, which always passes 1/30 s. xUnit
 * makes a new class instance per test, so the fields start fresh each time. SceneManager.Instance
 * is static, however, so its instance list and the circle entry carry over between tests.
 */
using System;
using MdxLib.Model;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using UnityEngine;
using UnityEngine.Attributes;
using UnityEngine.Components;
using UnityEngine.Core;
using UnityEngine.Graphics;
using UnityEngine.Terrain;
using Xunit;

namespace Tests
{
	public class ComponentTests
	{
		private static readonly TimeSpan _Step = TimeSpan.FromSeconds( 1.0 / 30 );
		/// <summary>
		/// This is the same 1/30 s as _Step, so one frame of walking is MoveSpeed * _Dt.
		/// </summary>
		private const float _Dt = 1.0f / 30;

		private GameScene _Scene;
		private MapPath _Ground;
		private Transform _Transform;
		private Renderer _Renderer;
		private CommandReceiver _Receiver;
		private KineticObject _Kinetic;
		private SelectableObject _Selectable;
		private ModelRenderer _Circle;

		// the scene and unit as the host joins them, already started
		private void Build( Vector3 start, Func<float, float, float> height = null )
		{
			_Scene = new GameScene();
			_Ground = new Landscape( new GameObject( _Scene ) ).WarCraftMapPath;
			if ( height != null )
				_Ground.Height = height;
			var circleModel = new CModel();
			// "Friendly" sits at index 1, which is the clip the circle is expected to play.
			circleModel.Sequences.AddRange( new[] { "Stand", "Friendly" } );
			_Circle = new ModelRenderer( circleModel );
			SceneManager.Instance.PaletteRendererManager.Renderers[SelectableObject.RENDER_NAME] = _Circle;
			var unitModel = new CModel();
			// "Stand Ready" sits at index 2, which is the clip the unit is expected to hold after
			// Startup.
			unitModel.Sequences.AddRange( new[] { "Stand", "Walk", "Stand Ready" } );
			var unit = new GameObject( _Scene );
			_Transform = new Transform( unit ) { Position = start };
			_Renderer = new Renderer( unit ) { ModelRenderer = new ModelRenderer( unitModel ) };
			_Receiver = new CommandReceiver( unit );
			_Kinetic = new KineticObject( unit );
			_Selectable = new SelectableObject( unit );
			_Scene.Startup( new GameTime() );
		}

		private void Frame()
		{
			// Only the elapsed time matters here, so the total time is left at zero.
			_Scene.Update( new GameTime( TimeSpan.Zero, _Step ) );
		}

		[Fact]
		public void MoveOrderBecomesThePathAndOnlyTheLastOrderOfAFrameSurvives()
		{
			Build( Vector3.Zero );
			// After one frame the receiver's queue is empty and its order has become the whole
			// path, because the stub's RequestPaths returns just the target.
			_Receiver.MoveTargets.Enqueue( new Vector3( 0, 0, 5000 ) );
			Frame();
			Assert.Empty( _Receiver.MoveTargets );
			Assert.Equal( new[] { new Vector3( 0, 0, 5000 ) }, _Kinetic.MoveTargets.ToArray() );

			_Receiver.MoveTargets.Enqueue( new Vector3( 3000, 0, 0 ) );
			_Receiver.MoveTargets.Enqueue( new Vector3( -3000, 0, 0 ) );
			Frame();
			Assert.Equal( new[] { new Vector3( -3000, 0, 0 ) }, _Kinetic.MoveTargets.ToArray() );
		}

		[Fact]
		public void WalkingTurnsTheShortWayInPlaceThenWalksAndLandsOnTheWaypoint()
		{
			Build( Vector3.Zero );
			var target = new Vector3( -100, 0, -1000 );
			// The argument order here is Atan2(X, Z), which gives about -3.04; adding 2π gives
			// about 3.24, just past π.
			float direction = (float)Math.Atan2( -100, -1000 ) + MathHelper.TwoPi;
			_Kinetic.MoveTargets.Enqueue( target );

			// the target lies just past Pi, so the short way turns down through 0 and wraps
			Frame();
			// Facing starts at 0 and turns at 24 rad/s, so one frame takes it down to 2π - 0.8
			// without any step being taken.
			Assert.Equal( MathHelper.TwoPi - 24.0f * _Dt, _Kinetic.FaceDirection, 4 );
			Assert.Equal( Vector3.Zero, _Transform.Position );

			int frames = 1;
			bool walkedFull = false;
			// The loop runs until the path is empty, capped at 100 frames.
			while ( _Kinetic.MoveTargets.Count > 0 && frames++ < 100 )
			{
				Vector3 before = _Transform.Position;
				// When cos(offset) is below 0.75, that is, more than about 41° off, the unit must
				// stay in place.
				float offset = _Kinetic.FaceDirection - direction;
				// A full step is only expected while the waypoint is more than one step away; the
				// last step may be shorter so the unit lands on the waypoint.
				bool remaining = ( target - before ).Length() > _Kinetic.MoveSpeed * _Dt;
				Frame();
				float moved = ( _Transform.Position - before ).Length();
				if ( Math.Cos( offset ) < 0.75 )
					Assert.Equal( before, _Transform.Position );
				if ( Math.Abs( offset ) < 1e-4 && remaining )
				{
					Assert.Equal( _Kinetic.MoveSpeed * _Dt, moved, 2 );
					walkedFull = true;
				}
				// Facing must stay in [0, 2π).
				Assert.InRange( _Kinetic.FaceDirection, 0, MathHelper.TwoPi - 1e-6f );
			}
			Assert.True( walkedFull );
			Assert.Empty( _Kinetic.MoveTargets );
			Assert.Equal( target.X, _Transform.Position.X, 2 );
			Assert.Equal( target.Z, _Transform.Position.Z, 2 );

			// now the next target lies just short of Pi the other way round: it turns up, not down
			float facing = _Kinetic.FaceDirection;
			// From about 3.24, the direction to (-50, 0, 0) is Atan2(50, 1000) ≈ 0.05, that is,
			// 6.33 after wrapping, which is 3.09 ahead. That is shorter than π, so the unit turns
			// up.
			_Kinetic.MoveTargets.Enqueue( new Vector3( -50, 0, 0 ) );
			Frame();
			Assert.Equal( facing + 24.0f * _Dt, _Kinetic.FaceDirection, 4 );
		}

		[Fact]
		public void KeysNudgeTheUnitOnlyInSelectingMode()
		{
			Build( Vector3.Zero );
			float step = _Kinetic.MoveSpeed * _Dt;
			InputManager input = _Scene.Game.InputManager;
			_Scene.Mode = SceneMode.Selecting;
			// W with D gives (-step, step) in X and Z. Then two frames of A with S move by (+step,
			// -step) each, so each key moves one full step along its own axis, and a diagonal
			// moves both axes.
			input.KeyboardState = new KeyboardState( Keys.W, Keys.D );
			Frame();
			Assert.Equal( -step, _Transform.Position.X, 3 );
			Assert.Equal( step, _Transform.Position.Z, 3 );
			input.KeyboardState = new KeyboardState( Keys.A, Keys.S );
			Frame();
			Frame();
			Assert.Equal( step, _Transform.Position.X, 3 );
			Assert.Equal( -step, _Transform.Position.Z, 3 );

			Vector3 before = _Transform.Position;
			// In Default mode the held W must be ignored.
			_Scene.Mode = SceneMode.Default;
			input.KeyboardState = new KeyboardState( Keys.W );
			Frame();
			Assert.Equal( before, _Transform.Position );
		}

		[Fact]
		public void GroundCarriesTheUnitAndItsTiltEasesTowardTheNormal()
		{
			// The start height is 0.05 * 100 + 0.02 * 200 = 9. The stub's normal is the normalised
			// (-0.05, 1, -0.02), which Startup applies at once with no easing.
			Build( new Vector3( 100, 0, 200 ), ( x, z ) => 0.05f * x + 0.02f * z );
			Vector3 normal = Vector3.Normalize( new Vector3( -0.05f, 1, -0.02f ) );
			Assert.Equal( 9.0f, _Transform.Position.Y, 3 );
			Assert.Equal( 0, ( _Transform.RotationAfterVector3 - normal ).Length(), 4 );
			Assert.Equal( 2, _Renderer.ModelRenderer.Player.AnimationClip );

			// a steeper slope: the height follows at once, the tilt by 1.5 a second
			_Ground.Height = ( x, z ) => 0.5f * x;
			Vector3 steep = Vector3.Normalize( new Vector3( -0.5f, 1, 0 ) );
			_Kinetic.MoveTargets.Enqueue( new Vector3( 2000, 0, 200 ) );
			for ( int i = 0; i < 20; i++ )
			{
				Vector3 tilt = _Transform.RotationAfterVector3;
				Frame();
				Assert.Equal( 0.5f * _Transform.Position.X, _Transform.Position.Y, 2 );
				Vector3 change = _Transform.RotationAfterVector3 - tilt;
				// Each frame the tilt may change by at most 1.5 * 1/30 = 0.05, and it must get
				// strictly closer to the steep normal until it reaches it.
				Assert.InRange( change.Length(), 0.0f, 1.5f * _Dt + 1e-5f );
				Assert.True( ( _Transform.RotationAfterVector3 - steep ).Length() < ( tilt - steep ).Length() || tilt == steep );
			}
			Assert.Equal( steep, _Transform.RotationAfterVector3 );

			// without a model nothing moves it
			Vector3 before = _Transform.Position;
			// Without a model the stub Renderer's IsValid turns false.
			_Renderer.ModelRenderer = null;
			_Kinetic.MoveTargets.Enqueue( new Vector3( -2000, 0, 0 ) );
			Frame();
			Assert.Equal( before, _Transform.Position );
		}

		[Fact]
		public void SelectionCircleFollowsTheUnitShowsWhileSelectedAndIsCulledWhenTheUnitIsNot()
		{
			Build( Vector3.Zero );
			RendererInstance circle = _Selectable.Instance;
			Assert.Contains( circle, SceneManager.Instance.Instances );
			Assert.Same( _Circle, circle.ModelRenderer );
			Assert.Same( _Renderer, circle.Renderer );
			// The circle is scaled 1.5 on each axis.
			Assert.Equal( Vector3.One * 1.5f, circle.Scale );
			Assert.Equal( 1, _Circle.Player.AnimationClip );

			_Kinetic.MoveTargets.Enqueue( new Vector3( 0, 0, 1000 ) );
			Frame();
			// While unselected, the circle is hidden, yet its position still follows the unit.
			Assert.False( circle.IsVisible );
			Assert.Equal( _Transform.Position, circle.Position );
			Assert.NotEqual( Vector3.Zero, circle.Position );

			_Selectable.IsSelected = true;
			Frame();
			Assert.True( circle.IsVisible );
			Assert.Equal( _Transform.Position, circle.Position );
			Assert.True( circle.IsInBoundingFrustum );

			Vector3 shown = circle.Position;
			// Once the unit is not visible, the circle is culled and stops following, while the
			// unit keeps walking.
			_Renderer.Visibility = false;
			Frame();
			Assert.False( circle.IsInBoundingFrustum );
			Assert.Equal( shown, circle.Position );
			Assert.NotEqual( shown, _Transform.Position );
		}
	}
}
