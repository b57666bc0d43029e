/*
 * Unity component whose Awake and OnDestroy hooks run no code.
 */
using UnityEngine;
using UnityEngine.Video;

namespace Briteto
{
	public class MobileVideoPlayer : MonoBehaviour
	{
		void Awake()
		{
		}
		void OnDestroy()
		{
		}
	}
}
