/// <summary>
/// Artifact effects on enemies, set by ArtifactItem.LoadEffect. GoldValueArtifactEffect multiplies an
/// enemy's coin value, so it starts at 1.
/// </summary>
public static class Enemy
{
	public static float MimicGoldQuantityArtifactEffect;
	public static int BossTimeArtifactEffect;
	public static float GoldValueArtifactEffect = 1;
	public static float BoxProbalityArtifactEffect;
}
