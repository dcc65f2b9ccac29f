// Stand-in for the host engine, which is not in this repository: objects, components and the scene's frame.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using UnityEngine.Graphics;

namespace UnityEngine
{
	public class Component
	{
		public GameObject GameObject { get; internal set; }

		public Component() { }

		public Component( GameObject gameObject )
		{
			gameObject.AddComponent( this );
		}

		public virtual void Startup( GameTime time ) { }

		public virtual void Update( GameTime time ) { }
	}

	public class GameObject
	{
		internal readonly List<Component> _Components = new List<Component>();

		public GameObject( Core.GameScene scene )
		{
			GameScene = scene;
			scene._Objects.Add( this );
		}

		public Core.GameScene GameScene { get; }

		public void AddComponent( Component component )
		{
			component.GameObject = this;
			_Components.Add( component );
		}

		public T GetComponent<T>() where T : class
		{
			return _Components.OfType<T>().FirstOrDefault();
		}
	}
}

namespace UnityEngine.Core
{
	public enum SceneMode { Default, Selecting }

	public class InputManager
	{
		public KeyboardState KeyboardState { get; set; }

		public bool IsKeyDown( Keys key )
		{
			return KeyboardState.IsKeyDown( key );
		}
	}

	public class Game
	{
		public InputManager InputManager { get; } = new InputManager();
	}

	public class GameScene
	{
		internal readonly List<GameObject> _Objects = new List<GameObject>();

		public SceneMode Mode { get; set; }

		public Game Game { get; } = new Game();

		public T[] GetComponentsInChildren<T>()
		{
			return _Objects.SelectMany( o => o._Components ).OfType<T>().ToArray();
		}

		public void Startup( GameTime time )
		{
			foreach ( Component component in GetComponentsInChildren<Component>() )
				component.Startup( time );
		}

		public void Update( GameTime time )
		{
			foreach ( Component component in GetComponentsInChildren<Component>() )
				component.Update( time );
		}
	}

	public class SceneManager
	{
		public static SceneManager Instance { get; } = new SceneManager();

		public PaletteRendererManager PaletteRendererManager { get; } = new PaletteRendererManager();

		public List<RendererInstance> Instances { get; } = new List<RendererInstance>();

		public void AddInstance( RendererInstance instance )
		{
			Instances.Add( instance );
		}
	}
}
