/*
 * Class-only attribute whose DontLoadOnPlayMode flag defaults to false.
 */
using UnityEngine;

namespace Melvezo
{
	[System.AttributeUsage(System.AttributeTargets.Class)]
	public class RegisterOnLoadAttribute : System.Attribute
	{
		public bool DontLoadOnPlayMode = false;
	}
}
