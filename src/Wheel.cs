/// <summary>
/// Artifact effect on the spinning wheel's gold prize, set by ArtifactItem.LoadEffect.
/// </summary>
public static class Wheel
{
	public static float GoldQuantityArtifactEffect;
}
