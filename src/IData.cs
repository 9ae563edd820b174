/// <summary>
/// Saved game state. DataManager loads and saves every registered object in its sorted order.
/// </summary>
public interface IData
{
	void LoadData();
	void SaveData();
}
