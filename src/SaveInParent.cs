/*
 * Marker attribute for classes, inherited by subclasses and applied at most once.
 */
using System;

namespace BrisaFen.Editor.Prefabs
{
	[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
	public class SaveInParent : Attribute {}
}
