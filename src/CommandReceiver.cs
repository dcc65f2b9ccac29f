/*
 * Turns queued destinations into waypoint paths for the object's KineticObject component, which
 * does the actual movement. Each Update empties the destination queue. For each destination it
 * asks the scene's single Landscape for a path from the current position and copies that path into
 * the KineticObject's waypoint queue.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using UnityEngine;
using UnityEngine.Graphics;
using UnityEngine.Components;
using UnityEngine.Terrain;
using UnityEngine.Core;

namespace UnityEngine.Attributes
{
	/// <summary>
	/// command receiver indicates the object can receive a move/attack/etc. command
	/// </summary>
	public partial class CommandReceiver : Component
	{
		#region InternalData
		private Queue<Vector3> _MoveTarget;
		#endregion

		#region Data

		public Queue<Vector3> MoveTargets
		{
			get { return _MoveTarget; }
		}

		#endregion

		#region Constructor
		public CommandReceiver()
			: base()
		{
			_MoveTarget = new Queue<Vector3>();

			Reset();
		}

		public CommandReceiver( GameObject gameObject )
			: base( gameObject )
		{
			_MoveTarget = new Queue<Vector3>();

			Reset();
		}

		public void Reset()
		{
		}
		#endregion

		#region Methods

		public override void Update( GameTime gameTime )
		{
			Landscape[] terrains = GameObject.GameScene.GetComponentsInChildren<Landscape>();
			Debug.Assert( terrains.Length == 1 );

			// Every destination is pathed from the same current position, and each pass clears the
			// KineticObject queue first, so if several destinations are queued in one frame only
			// the last one's path remains.
			while ( _MoveTarget.Count > 0 )
			{
				// compute path
				Transform transform = GameObject.GetComponent<Transform>();
				KineticObject kineticObject = GameObject.GetComponent<KineticObject>();

				List<Vector3> result;
				terrains[0].WarCraftMapPath.RequestPaths( transform.Position, _MoveTarget.Peek(), out result );

				kineticObject.MoveTargets.Clear();
				foreach ( Vector3 v in result )
				{
					kineticObject.MoveTargets.Enqueue( v );
				}
				_MoveTarget.Dequeue();
			}
			// end while


			// base update
			base.Update( gameTime );
		}
		#endregion
	}
}
