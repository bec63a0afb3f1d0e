/*
 * Collects named debug gizmos in a static dictionary and draws them through Unity's gizmo
 * callback. OnRegistered creates a scene object whose SeldanexDevComponent forwards OnDrawGizmos
 * to this module, and it creates the dictionary. The static Draw methods create or update an entry
 * by name, and RemoveGizmo deletes one. On each callback, every stored gizmo's Draw is called.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Melvezo;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class SeldanexDevModule : Module
{
	public override void OnRegistered()
	{
		Debug.Log("SeldanexDevModule Registered.");

		Transform dev = TransformEx.Create("SeldanexDev");

		var component = dev.GetOrAddComponent<SeldanexDevComponent>();
		// Links the component's callback to this module.
		component.OnDrawGizmosAction += this.OnDrawGizmos;

		// GetGizmo returns null until this dictionary exists, so draw calls made earlier store
		// nothing.
		SeldanexDevModule.Gizmos = new Dictionary<string, GizmoBase>();
	}

	/// <summary>
	/// Calls to these methods are removed from builds that do not define BUILDHOST_SELDANEX.
	/// </summary>
	[Conditional("BUILDHOST_SELDANEX")]
	public static void DrawGuideLine(string name, bool horizontal, float pos, Color color)
	{
		var gizmo = GetGizmo<GuideLine>(name);

		if (gizmo==null)
		{
			return;
		}

		gizmo.Horizontal = horizontal;
		gizmo.Pos = pos;
		gizmo.Color = color;
	}

	[Conditional("BUILDHOST_SELDANEX")]
	public static void DrawRect(string name, float left, float right, float top, float bottom, Color color)
	{
		var gizmo = GetGizmo<Rect>(name);

		if (gizmo==null)
		{
			return;
		}

		gizmo.Left = left;
		gizmo.Right = right;
		gizmo.Top = top;
		gizmo.Bottom = bottom;
		gizmo.Color = color;
	}

	[Conditional("BUILDHOST_SELDANEX")]
	public static void DrawRect(string name, Vector2 center, Vector2 size, Color color)
	{
	}

	[Conditional("BUILDHOST_SELDANEX")]
	public static void DrawRect(string name, RectF rect, Color color)
	{
	}

	[Conditional("BUILDHOST_SELDANEX")]
	public static void DrawSphere(string name, Vector2 center, float radius, Color color, bool wire = false)
	{
	}

	[Conditional("BUILDHOST_SELDANEX")]
	public static void RemoveGizmo(string name)
	{
		SeldanexDevModule.Gizmos.Remove(name);
	}

	public abstract class GizmoBase
	{
		public Color Color;
		public virtual void Draw()
		{
			// The base class sets the color before subclasses draw.
			UnityEngine.Gizmos.color = this.Color;
		}
	}

	public class GuideLine : GizmoBase
	{
		public bool Horizontal;
		public float Pos;
		public override void Draw()
		{
			base.Draw();

		}
	}

	public class Rect : GizmoBase
	{
		public float Left;
		public float Right;
		public float Top;
		public float Bottom;
		public override void Draw()
		{
			base.Draw();
		}
	}

	public class Sphere : GizmoBase
	{
		public Vector3 Center;
		public float Radius;
		public bool Wire;
		public override void Draw()
		{
			base.Draw();

			if (this.Wire == true)
			{
				// Wire chooses an outline sphere over a solid one.
				UnityEngine.Gizmos.DrawWireSphere(this.Center, this.Radius);
			}
			else
			{
				UnityEngine.Gizmos.DrawSphere(this.Center, this.Radius);
			}
		}
	}

	private static T GetGizmo<T>(string name) where T : GizmoBase, new()
	{
		if (Gizmos==null)
		{
			return null;
		}

		T gizmo;

		// An entry is reused only when it has the requested type; otherwise a new T replaces it,
		// so DrawRect after DrawGuideLine with the same name swaps the entry.
		if (Gizmos.ContainsKey(name) && Gizmos[name] is T)
		{
			gizmo = (T)Gizmos[name];
		}
		else

		{
			gizmo = new T();
			Gizmos[name] = gizmo;
		}
		return gizmo;
	}

	private void OnDrawGizmos()
	{
		if (Gizmos == null)
		{
			return;
		}

		foreach (var gizmo in Gizmos.Values)
		{
			gizmo.Draw();
		}
	}

	public static Dictionary<string, GizmoBase> Gizmos;
}
