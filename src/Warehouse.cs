using Global;
using UnityEngine;

/// <summary>
/// The cargo boxes waiting in the warehouse, at most 5.
/// </summary>
public class Warehouse : MonoBehaviour, IData
{
	public delegate void WarehouseReady();
	public static event WarehouseReady OnWarehouseReadyEvent;

	public const int MAX_BOXES = 5;

	public static int currentBoxes = 0;

	bool isLoaded;

	private void Awake()
	{
		DataManager.DataObjects.Add(this);
	}

	/// <summary>Once loaded, tells whoever waits for the warehouse that it is ready.</summary>
	private void Update()
	{
		if (isLoaded && OnWarehouseReadyEvent != null)
			OnWarehouseReadyEvent();
	}

	public static void AddBox()
	{
		if (currentBoxes < MAX_BOXES)
		{
			currentBoxes++;
			Debug.Log("[Warehouse] Boxes: " + currentBoxes);
		}
	}

	public void LoadData()
	{
		currentBoxes = PlayerPrefs.GetInt(GlobalConstants.WAREHOUSE_BOXES);
		Debug.Log("[Warehouse] Ready with " + currentBoxes + " boxes");
		isLoaded = true;
	}

	public void SaveData()
	{
		PlayerPrefs.SetInt(GlobalConstants.WAREHOUSE_BOXES, currentBoxes);
	}
}
