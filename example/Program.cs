/*
 * Builds a scene with a sloped ground and one unit that carries transform, renderer, command
 * receiver, kinetic and selectable components, then steps it at 1/30 s and prints the unit's
 * state. The arguments are parsed first: --select marks the unit selected and puts the scene in
 * selecting mode, --keys gives keys held for the whole run, and every other argument must be a
 * number, read in x z pairs as move orders. Orders go to the receiver one every 15 frames, and the
 * run goes on for 60 frames after the last order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MdxLib.Model;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using UnityEngine;
using UnityEngine.Attributes;
using UnityEngine.Components;
using UnityEngine.Core;
using UnityEngine.Graphics;
using UnityEngine.Terrain;

// The host's part: a scene with a sloped terrain and one unit, orders and keys from the command line, frames of 1/30 s.
bool select = false;
var keys = new List<Keys>();
var orders = new List<Vector3>();
var numbers = new List<float>();
for ( int i = 0; i < args.Length; i++ )
{
	if ( args[i] == "--select" )
		select = true;
	else if ( args[i] == "--keys" && i + 1 < args.Length )
	{
		// The ++i takes the next argument as the key string, and upper-casing it means "wd" is
		// read as W and D; any other letter exits with 2.
		foreach ( char c in args[++i].ToUpperInvariant() )
		{
			if ( "WASD".IndexOf( c ) < 0 )
				return Usage();
			keys.Add( Enum.Parse<Keys>( c.ToString() ) );
		}
	}
	else if ( float.TryParse( args[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float number ) )
		numbers.Add( number );
	else
		return Usage();
}
// The numbers pair up as x then z, so "10 20 30" leaves a lone coordinate and is rejected.
if ( numbers.Count % 2 != 0 )
	return Usage();
for ( int i = 0; i < numbers.Count; i += 2 )
	orders.Add( new Vector3( numbers[i], 0, numbers[i + 1] ) );

var scene = new GameScene();
var ground = new GameObject( scene );
// Height 0.05x + 0.02z gives 9 at (100, 200).
new Landscape( ground ).WarCraftMapPath.Height = ( x, z ) => 0.05f * x + 0.02f * z;

var circleModel = new CModel();
circleModel.Sequences.Add( "Friendly" );
// SceneManager.Instance is static, so this registration is shared and outlives the scene.
SceneManager.Instance.PaletteRendererManager.Renderers[SelectableObject.RENDER_NAME] = new ModelRenderer( circleModel );

var unitModel = new CModel();
unitModel.Sequences.AddRange( new[] { "Stand", "Walk", "Stand Ready" } );
var unit = new GameObject( scene );
var transform = new Transform( unit );
new Renderer( unit ).ModelRenderer = new ModelRenderer( unitModel );
var receiver = new CommandReceiver( unit );
var kinetic = new KineticObject( unit );
var selectable = new SelectableObject( unit );
selectable.IsSelected = select;
if ( select )
	scene.Mode = SceneMode.Selecting;
// This keyboard state is set once and is read on every frame.
scene.Game.InputManager.KeyboardState = new KeyboardState( keys.ToArray() );

var step = TimeSpan.FromSeconds( 1.0 / 30 );
scene.Startup( new GameTime( TimeSpan.Zero, TimeSpan.Zero ) );
Print( "startup" );
// Three orders give 15 * 2 + 60 = 90 frames, so the last order, which arrives at frame 30, gets 60
// frames of its own.
int frames = orders.Count == 0 ? 60 : 15 * ( orders.Count - 1 ) + 60;
for ( int frame = 0; frame < frames; frame++ )
{
	// Order k is queued before the update of frame 15k, for example order 2 at frame 30.
	if ( frame % 15 == 0 && frame / 15 < orders.Count )
		receiver.MoveTargets.Enqueue( orders[frame / 15] );
	// The total time is the end of this frame, so frame 0 passes 1/30 s total with 1/30 s elapsed.
	scene.Update( new GameTime( step * ( frame + 1 ), step ) );
	if ( frame % 10 == 0 )
		Print( "frame " + frame );
}
Print( "end" );
return 0;

void Print( string when )
{
	var circle = selectable.Instance;
	// Invariant formatting keeps a dot as the decimal mark whatever the current culture is.
	Console.WriteLine( FormattableString.Invariant(
		$"{when}: position {Show( transform.Position )} facing {kinetic.FaceDirection:0.00}, {kinetic.MoveTargets.Count} waypoints left, circle {( circle.IsVisible ? "visible" : "hidden" )} at {Show( circle.Position )}" ) );
}

static string Show( Vector3 v )
{
	return FormattableString.Invariant( $"({v.X:0.0}, {v.Y:0.0}, {v.Z:0.0})" );
}

static int Usage()
{
	Console.Error.WriteLine( "usage: dotnet run --project example -- [--select] [--keys KEYS (of W, A, S, D)] x z [x z ...]" );
	// The top-level return becomes the process exit code, so bad arguments end with 2.
	return 2;
}
