/*
 * Moves an object over the scene's single Landscape along a queue of waypoints, turning and
 * walking at the same time. Each Update steps toward the head waypoint on the X-Z plane, with
 * speed scaled by how closely the facing matches the heading. While the scene is in Selecting mode
 * it adds WASD movement. The terrain path's Act then limits the step, and height and tilt are
 * taken from the ground. CommandReceiver fills MoveTargets, and PutOnSurface does the same ground
 * placement once at Startup.
 */
using System.Collections.Generic;
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using UnityEngine;
using UnityEngine.Graphics;
using UnityEngine.Components;
using Microsoft.Xna.Framework.Input;
using UnityEngine.Terrain;
using UnityEngine.Core;

namespace UnityEngine.Attributes
{
	/// <summary>
	/// kinetic object is an object that can move, face, and turn
	/// </summary>
	public partial class KineticObject : Component
	{
		#region InternalData
		private Queue<Vector3> _MoveTarget;
		private Vector3 _PreviousPosition;
		#endregion

		#region Data

		public Queue<Vector3> MoveTargets
		{
			get { return _MoveTarget; }
		}

		public float RotateTarget { get; set; }
		// direction where we facing
		public float FaceDirection { get; set; }

		// speed on X-Z plane, per second
		public float MoveSpeed { get; set; }

		// speed of turning left/right, per second
		public float TurnSpeed { get; set; }
		#endregion

		#region Constructor
		public KineticObject()
			: base()
		{
			_MoveTarget = new Queue<Vector3>();

			Reset();
		}

		public KineticObject( GameObject gameObject )
			: base( gameObject )
		{
			_MoveTarget = new Queue<Vector3>();

			Reset();
		}

		private void Reset()
		{
			// Angles are in radians, so at 60 frames per second one turn step is 24/60 = 0.4
			// radians. MoveSpeed works out to 2000 units per second.
			TurnSpeed = 24.0f;
			MoveSpeed = 250 * 4.0f * 2.0f;
			FaceDirection = 0.0f;
			_PreviousPosition = Vector3.Zero;

			_MoveTarget = new Queue<Vector3>();
			_MoveTarget.Clear();
		}
		#endregion

		#region Methods

		public override void Startup( GameTime time )
		{
			this.PutOnSurface();

			// set a default animation
			SequenceAnimationPlayer anim = GameObject.GetComponent<Renderer>().ModelRenderer.Player;
			anim.SetAnimationClip( 2 );
			anim.SequencePlayer.Start( 1.0f );
		}

		public void PutOnSurface()
		{
			// put onto the terrain and set its rotation to the normal
			Transform transform = GameObject.GetComponent<Transform>();
			Landscape[] terrains = GameObject.GameScene.GetComponentsInChildren<Landscape>();
			Debug.Assert( terrains.Length == 1 );

			Vector3 resultPosition, resultNormal;
			// Gives the ground point under the position and the surface normal there. The normal
			// is applied at once here, while Update eases toward it.
			terrains[0].WarCraftMapPath.GetHeightAndRotation( transform.Position, out resultPosition, out resultNormal );
			// position
			transform.Position = resultPosition;

			// rotation
			transform.RotationBefore = Matrix.CreateRotationZ( this.FaceDirection );
			transform.RotationAfterVector3 = resultNormal;

			// model orientation
			transform.Rotation = new Vector3( 0, -1.57f, -1.57f );
		}

		public override void Update( GameTime gameTime )
		{
			// init
			Transform transform = GameObject.GetComponent<Transform>();
			Landscape[] terrains = GameObject.GameScene.GetComponentsInChildren<Landscape>();
			Debug.Assert( terrains.Length == 1 );

			_PreviousPosition = transform.Position;

			float actRange = 0.0f;

			#region Compute Target
			actRange = 0.0f;

			// if we have move target
			if ( _MoveTarget.Count > 0 )
			{
				// compute proper turning
				float SpeedFactor = 1.0f;
				float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
				// Y is dropped so only horizontal distance counts, because height comes from the
				// terrain afterwards.
				Vector3 vecDistance = _MoveTarget.Peek() - transform.Position;
				vecDistance.Y = 0.0f;
				float Distance = vecDistance.Length();
				if ( vecDistance != Vector3.Zero )
				{
					vecDistance.Normalize();
					// find direction vector
					float direction = (float)Math.Atan2( vecDistance.X, vecDistance.Z );
					if ( direction < 0 )
						direction = MathHelper.TwoPi + direction;

					RotateTarget = direction;

					float RelaDirection = FaceDirection - direction;

					// Wraps the difference into (-π, π] so the turn takes the short way. Facing
					// 0.1 with heading 6.2 gives -6.1, which wraps to about 0.18, so FaceDirection
					// decreases.
					while ( RelaDirection > MathHelper.Pi )
						RelaDirection -= MathHelper.TwoPi;

					while ( RelaDirection < -MathHelper.Pi )
						RelaDirection += MathHelper.TwoPi;

					// Speed follows the cosine of the heading error and drops to zero below 0.75.
					// The object therefore turns in place until it is within roughly 41 degrees of
					// the heading.
					SpeedFactor = (float)Math.Cos( RelaDirection );
					if ( SpeedFactor < 0.75 )
						SpeedFactor = 0.0f;

					if ( SpeedFactor > 0 )
					{
						// If a full step would overshoot, the object is placed exactly on the
						// waypoint. The exact equality test further down relies on this to drop
						// the waypoint.
						if ( Distance > this.MoveSpeed * deltaTime * SpeedFactor )
						{
							actRange = this.MoveSpeed * deltaTime * SpeedFactor;
							transform.Position += vecDistance * this.MoveSpeed * deltaTime * SpeedFactor;
						}
						else
						{
							actRange = Distance;
							transform.Position = _MoveTarget.Peek();
						}
					}

					// turning happens simultaneously along movement
					if ( System.Math.Abs( RelaDirection ) > this.TurnSpeed * deltaTime )
					{
						if ( RelaDirection > 0 )
							FaceDirection -= this.TurnSpeed * deltaTime;
						else
							FaceDirection += this.TurnSpeed * deltaTime;
					}
					else
						FaceDirection = direction;
				}
				else
				{
					// Reached when the object already stands on the waypoint horizontally. It
					// keeps turning toward the last heading, and the waypoint is dropped below in
					// the same frame.
					if ( System.Math.Abs( RotateTarget - FaceDirection ) > 0.01f )
					{
						float direction = RotateTarget;

						float RelaDirection = FaceDirection - direction;

						while ( RelaDirection > MathHelper.Pi )
							RelaDirection -= MathHelper.TwoPi;

						while ( RelaDirection < -MathHelper.Pi )
							RelaDirection += MathHelper.TwoPi;

						// turning happens simultaneously along movement
						if ( System.Math.Abs( RelaDirection ) > this.TurnSpeed * deltaTime )
						{
							if ( RelaDirection > 0 )
								FaceDirection -= this.TurnSpeed * deltaTime;
							else
								FaceDirection += this.TurnSpeed * deltaTime;
						}
						else
						{
							FaceDirection = direction;
							RotateTarget = FaceDirection;
						}
					}
				}

				// once we reach the destination, drop the target
				vecDistance = transform.Position - _MoveTarget.Peek();
				vecDistance.Y = 0.0f;
				// The comparison is exact, so a waypoint is removed only after the snap above or
				// when the object already stands on it.
				if ( vecDistance == Vector3.Zero )
				{
					_MoveTarget.Dequeue();
				}
			}
			#endregion

			// face would be kept in the interval of [0,2PI)

			// for sanity check
			if ( FaceDirection < 0 )
				FaceDirection += MathHelper.TwoPi;
			if ( FaceDirection >= MathHelper.TwoPi )
				FaceDirection -= MathHelper.TwoPi;

			// if selected, use key input
			if ( GameObject.GameScene.Mode == UnityEngine.Core.SceneMode.Selecting )
			{
				UnityEngine.Core.InputManager input = GameObject.GameScene.Game.InputManager;
				// ok, we assume that the UI has correctly selected the object
				float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
				Vector3 keyMovement = Vector3.Zero;
				// A and D move along X and W and S along Z, each at MoveSpeed per second,
				// regardless of FaceDirection.
				if ( input.IsKeyDown( Keys.A ) )
				{
					keyMovement.X += deltaTime * MoveSpeed;
				}
				if ( input.IsKeyDown( Keys.D ) )
				{
					keyMovement.X -= deltaTime * MoveSpeed;
				}
				if ( input.IsKeyDown( Keys.W ) )
				{
					keyMovement.Z += deltaTime * MoveSpeed;
				}
				if ( input.IsKeyDown( Keys.S ) )
				{
					keyMovement.Z -= deltaTime * MoveSpeed;
				}
				transform.Position += keyMovement;
			}

			// now, transform, compute the height and normal
			Renderer renderer = GameObject.GetComponent<Renderer>();
			// Without a model renderer, the frame's whole movement is undone and base.Update is
			// skipped.
			if ( renderer.ModelRenderer == null )
			{
				transform.Position = _PreviousPosition;
			}
			else
			{
				// The terrain path decides how far the object may travel from the previous
				// position toward the new one. The result replaces the distance computed above.
				actRange = terrains[0].WarCraftMapPath.Act( _PreviousPosition, transform.Position );

				// act relevant displacement
				Vector3 relative = transform.Position - _PreviousPosition;
				relative.Y = 0;
				// The movement direction is kept and its length set to the allowed distance. With
				// no horizontal movement the position is left as is.
				if ( relative != Vector3.Zero )
				{
					relative.Normalize();
					// move the foot to the location along the terraformed ground
					transform.Position = _PreviousPosition + relative * actRange;
				}

				Vector3 resultPosition, resultNormal;
				terrains[0].WarCraftMapPath.GetHeightAndRotation( transform.Position, out resultPosition, out resultNormal );
				transform.Position = resultPosition;
				transform.RotationBefore = Matrix.CreateRotationZ( this.FaceDirection );

				// compute delta between normal vector
				Vector3 delta = resultNormal - transform.RotationAfterVector3;
				float diff = delta.Length();
				if ( delta != Vector3.Zero )
				{
					delta.Normalize();
					if ( (float)gameTime.ElapsedGameTime.TotalSeconds * 1.5f > diff )
						transform.RotationAfterVector3 = resultNormal;
					else
						transform.RotationAfterVector3 =
						   transform.RotationAfterVector3 + delta * (float)gameTime.ElapsedGameTime.TotalSeconds * 1.5f;
				}

				// turn the model into the engine's orientation
				transform.Rotation = new Vector3( 0, -1.57f, -1.57f );


				// base update
				base.Update( gameTime );
			}
		}
		#endregion
	}
}
