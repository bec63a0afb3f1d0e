/*
 * Each frame, the arrow keys move the main camera up or down, one unit per second.
 */
using UnityEngine;

public class SelvirenDevComponent : MonoBehaviour
{
	private void Update()
	{
		// 화면 스크롤.

		// 카메라.
		var cam = Camera.main;
		var camTr = cam.transform;

		if (Input.GetKey(KeyCode.UpArrow))
		{
			camTr.localPosition += new Vector3(0.0f, 1.0f, 0.0f) * Time.deltaTime;
		}
		if (Input.GetKey(KeyCode.DownArrow))
		{
			camTr.localPosition -= new Vector3(0.0f, 1.0f, 0.0f) * Time.deltaTime;
		}
	}
}
