using System.Collections.Generic;
using System.Xml;
using Global;
using UnityEngine;

/// <summary>
/// The treasure canvas: opens the treasures waiting in the queue and puts them in the inventory.
/// </summary>
public class TreasuresManager : MonoBehaviour
{
	public delegate void FinishLoading();
	public static event FinishLoading OnFinishLoadingEvent;

	private static List<GlobalMethods.TREASURE_TYPE> treasuresQueue = new List<GlobalMethods.TREASURE_TYPE>();
	private static GameObject treasureCanvas;

	private void Start()
	{
		treasureCanvas = gameObject;
		Debug.Log("[TreasuresManager] Treasure canvas ready");

		if (OnFinishLoadingEvent != null)
			OnFinishLoadingEvent();
	}

	public static void AddBuyTreasureToQueue(GlobalMethods.TREASURE_TYPE type)
	{
		treasuresQueue.Add(type);
	}

	/// <summary>
	/// Opens every queued treasure: a random entry of its type from the treasure table. The canvas
	/// closes afterwards unless it is kept open.
	/// </summary>
	public static void CheckTreasuresInQueue(bool keepCanvasOpen)
	{
		XmlDocument table = new XmlDocument();
		table.LoadXml(((TextAsset)Resources.Load("XML/tesoros")).text);

		foreach (GlobalMethods.TREASURE_TYPE type in treasuresQueue)
		{
			List<XmlNode> entries = new List<XmlNode>();
			foreach (XmlNode entry in table.GetElementsByTagName("treasure"))
			{
				if (entry.Attributes["type"].Value == type.ToString())
					entries.Add(entry);
			}

			XmlDocument treasure = new XmlDocument();
			treasure.LoadXml(entries[Random.Range(0, entries.Count)].OuterXml);
			Debug.Log("[TreasuresManager] Opened a " + type + " treasure: " + treasure.DocumentElement.GetAttribute("name"));
			InventoryManager.AddTreasureToInventory(treasure);
		}

		treasuresQueue.Clear();

		if (!keepCanvasOpen && treasureCanvas != null)
			Destroy(treasureCanvas);
	}
}
