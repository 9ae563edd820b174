// Stand-in for the Spine runtime's SkeletonAnimation renderer: only the name of the animation it plays.
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonAnimation : MonoBehaviour
	{
		public string AnimationName;
	}
}
