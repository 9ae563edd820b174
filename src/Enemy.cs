/// <summary>
/// Artifact effects on enemies, set by ArtifactItem.LoadEffect. GoldValueArtifactEffect is the share added
/// to an enemy's coin value.
/// </summary>
public static class Enemy
{
	public static float MimicGoldQuantityArtifactEffect;
	public static int BossTimeArtifactEffect;
	public static float GoldValueArtifactEffect;
	public static float BoxProbalityArtifactEffect;
}
