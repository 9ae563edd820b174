/*
 * Turns an XML document whose root is one treasure element into the public fields of an owned
 * treasure: name, colour, symbol, localized class text, one value and one text per effect child,
 * and the frame and picture sprites. The constructor runs LoadData at once, and SaveData writes
 * the same XML to PlayerPrefs under the treasure prefix plus saveID.
 */
using System;
using System.Xml;
using Global;
using UnityEngine;

/// <summary>
/// One treasure the player owns, read from its saved XML: an entry of the treasure table.
/// </summary>
public class TreasureItem : IData
{
	static readonly string[] frameNames = { "t_comun", "t_magico", "t_raro" };

	public int saveID;
	public string name;
	public string color;
	public string treasureType;
	public string expressionSymbol;
	public int numEffects;
	public float[] effectQuantity;
	public string[] effectDescription;

	public Sprite frameImage;
	public Sprite treasureImage;

	XmlDocument xmlInfo;

	public TreasureItem(int saveID, XmlDocument xml)
	{
		this.saveID = saveID;
		xmlInfo = xml;

		LoadData();
	}

	public void LoadData()
	{
		XmlElement treasure = xmlInfo.DocumentElement;
		// Throws unless the type attribute is a member name or number; its numeric value then
		// picks both the class text and the frame.
		GlobalMethods.TREASURE_TYPE type = (GlobalMethods.TREASURE_TYPE)Enum.Parse(typeof(GlobalMethods.TREASURE_TYPE), treasure.GetAttribute("type"));

		name = treasure.GetAttribute("name");
		color = treasure.GetAttribute("color");
		expressionSymbol = treasure.GetAttribute("symbol");
		treasureType = LM.GetText(GlobalConstants.T_OBJECTCLASSES, (int)type);

		XmlNodeList effects = treasure.GetElementsByTagName("effect");
		numEffects = effects.Count;
		effectQuantity = new float[numEffects];
		effectDescription = new string[numEffects];

		for (int i = 0; i < numEffects; i++)
		{
			// Invariant culture, so a value such as 1.5 reads as 1.5 whatever the device locale.
			effectQuantity[i] = float.Parse(effects[i].Attributes["value"].Value, System.Globalization.CultureInfo.InvariantCulture);
			effectDescription[i] = effects[i].InnerText;
		}

		frameImage = GlobalVariables.GetImageByString(frameNames[(int)type]);
		treasureImage = GlobalVariables.GetImageByString(treasure.GetAttribute("image"));
	}

	public void SaveData()
	{
		// An empty document writes nothing and leaves any earlier entry under this key as it was.
		if (xmlInfo.InnerXml != string.Empty)
		{
			PlayerPrefs.SetString(GlobalConstants.TRS_ID + saveID.ToString(), xmlInfo.InnerXml);
		}
	}
}
