/*
 * Tracks which artifact ids the player owns and the summed DPS percent of the artifacts, and
 * counts the artifacts in the bundled XML table. The count is parsed once and cached. DPSEffect
 * changes only when UpdateDPSEffect rebuilds it from InventoryManager.allArtifacts.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public static class ArtifactsManager
{
	public static List<int> IDsOwned = new List<int>();

	/// <summary>Total DPS percent of the owned artifacts.</summary>
	public static int DPSEffect;

	/// <summary>
	/// -1 means not yet counted. The getter loads and parses the XML only on first use, so even an
	/// empty table is cached as 0.
	/// </summary>
	static int numTotalArtifacts = -1;

	/// <summary>Artifacts in the bundled artifact table.</summary>
	public static int NUM_TOTAL_ARTIFACTS
	{
		get
		{
			if (numTotalArtifacts < 0)
			{
				XmlDocument xml = new XmlDocument();
				xml.LoadXml(((TextAsset)Resources.Load("XML/artefactos")).text);
				numTotalArtifacts = xml.GetElementsByTagName("artifact").Count;
			}

			return numTotalArtifacts;
		}
	}

	public static Sprite GetImageByID(int id)
	{
		return Global.GlobalVariables.GetImageByString("artifact_" + id);
	}

	public static void UpdateDPSEffect()
	{
		DPSEffect = 0;
		foreach (ArtifactItem artifact in InventoryManager.allArtifacts)
			DPSEffect += artifact.currentDPS;

		Debug.Log("[ArtifactsManager] DPS effect: " + DPSEffect + "%");
	}
}
