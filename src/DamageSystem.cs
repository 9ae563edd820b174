/// <summary>
/// Artifact effects on damage, set by ArtifactItem.LoadEffect.
/// </summary>
public static class DamageSystem
{
	public static float TapDamageArtifactEffect;
	public static float BossLifeArtifactEffect;
}
