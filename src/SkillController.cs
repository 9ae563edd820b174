using UnityEngine;

/// <summary>
/// One skill of the deck. Artifacts change its cooldown and duration.
/// </summary>
public class SkillController : MonoBehaviour
{
	[Header("Artifact Effects")]
	public float TargetCooldownDecreasePercentageLocal;
	public float AllCooldownDecreasePercentageLocal;
	public float DurationLocal;
}
