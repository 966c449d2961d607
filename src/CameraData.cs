/*
 * Holds four Transform references, exposed in the Unity Inspector, with no logic of its own.
 */
using UnityEngine;

public class CameraData : MonoBehaviour {
	public Transform _startPosAndOri;
	public Transform _anchorPos;
	public Transform _evolvePos;
	public Transform _arrivePos;
}
