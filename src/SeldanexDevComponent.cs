/*
 * Forwards Unity's OnDrawGizmos callback to whatever action is assigned to it.
 */
using System;
using UnityEngine;

public class SeldanexDevComponent : MonoBehaviour
{
	public Action OnDrawGizmosAction = null;

	public void OnDrawGizmos()
	{
		if (this.OnDrawGizmosAction != null)
		{
			this.OnDrawGizmosAction();
		}
	}
}
