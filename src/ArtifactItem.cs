/*
 * Builds one artifact from a per-save XML document and the shared "XML/artefactos" resource table,
 * then pushes the artifact's current effect into static fields of other game classes or into five
 * skill controllers found in the scene. The constructor finds the skill controllers, loads the
 * table and calls LoadData. LvlUp raises the level, rewrites the matching nodes of the per-save
 * document, then calls LoadEffect and ArtifactsManager.UpdateDPSEffect. SaveData writes that same
 * document to PlayerPrefs, so it is the state every method shares.
 */
using System.Xml;
using UnityEngine;
using System;

public class ArtifactItem : IData {

	/// <summary>
	/// Members are matched by name against text in the artifact XML through Enum.Parse, which is
	/// case-sensitive and throws on unknown text, so renaming a member breaks saved data.
	/// </summary>
	enum CATEGORY
	{
		SKILL_COOLDOWN,
		ALL_SKILL_COOLDOWN,
		SKILL_DURATION,
		TAP_DAMAGE,

		GOLD_ENEMY_QUANTITY,
		GOLD_ENEMY_APPEAR,

		BOSS_TIME,
		BOSS_LIFE,
		BOSS_FAME_PROBABILITY,
		BOSS_FAME_QUANTITY,

		TRIPULATION_COST,

		ENEMY_PER_LVL,
		ENEMY_GOLD_VALUE,
		INITIAL_LEVEL,

		TAP_CRITICAL_CHANCE,
		TAP_CRITICAL_DAMAGE,

		CARGO_BOX_APPEAR,

		ROULETTE_GOLD,

		DPS
	}

	public ArtifactItem(int saveID, XmlDocument xml)
	{
		// The skill controllers must be resolved before LoadData runs, because LoadEffect writes
		// into them; a missing hierarchy path gives null and GetComponent then throws.
		skillAutoTap = GameObject.Find("Menu/UI/Bottom/Menu/Layers/Canvas Deck/layer 0/ScrollView/Content/Skill 0").GetComponent<SkillController>();
		skillDpsIncrease = GameObject.Find("Menu/UI/Bottom/Menu/Layers/Canvas Deck/layer 0/ScrollView/Content/Skill 1").GetComponent<SkillController>();
		skillCriticalChanceIncrease = GameObject.Find("Menu/UI/Bottom/Menu/Layers/Canvas Deck/layer 0/ScrollView/Content/Skill 2").GetComponent<SkillController>();
		skillCriticalDamageIncrease = GameObject.Find("Menu/UI/Bottom/Menu/Layers/Canvas Deck/layer 0/ScrollView/Content/Skill 3").GetComponent<SkillController>();
		skillTapDamageIncrease = GameObject.Find("Menu/UI/Bottom/Menu/Layers/Canvas Deck/layer 0/ScrollView/Content/Skill 4").GetComponent<SkillController>();

		this.saveID = saveID;

		xmlInfo = xml;

		// The table is reloaded for each artifact and read by position, with the artifact id as
		// the index.
		xmlArtifacts = (TextAsset)Resources.Load("XML/artefactos");
		xmlData = new XmlDocument();
		xmlData.LoadXml(xmlArtifacts.text);


		LoadData();
	}

    /// <summary>
    /// Raised only by the TAP_DAMAGE case of LoadEffect.
    /// </summary>
    public delegate void OnDPTArtifactUpdate();
    public static event OnDPTArtifactUpdate OnDPTArtifactUpdated;

	public int id;
	public int saveID;
	public string name;
	public string expressionSymbol;
	public string effectDescription;
	public string influence;
	public string optionalInfo;

	public float effectQuantity;
	public int upgradeCost = 1;
	public int maxLvl;
	public int currentLvl;
	public float currentEffectQuantity;
	public int baseDPS;
	public int currentDPS;

	SkillController skillAutoTap;
	SkillController skillDpsIncrease;
	SkillController skillCriticalChanceIncrease;
	SkillController skillCriticalDamageIncrease;
	SkillController skillTapDamageIncrease;

	public Sprite frameImage;
	public Sprite artifactImage;

	XmlDocument xmlData;
	TextAsset xmlArtifacts;
	CATEGORY categoryEnum;

	XmlDocument xmlInfo;

	/// <summary>
	/// Fields are read by child position under the first node of the per-save document: child 2 is
	/// the category, 3 the influence, 5 the symbol, 6 the description, 9 the upgrade cost, 11 the
	/// level and 12 the optional info. Reordering the XML breaks this.
	/// </summary>
	public void LoadData()
	{
		XmlNodeList xmlNodes = xmlInfo.ChildNodes;
		XmlNodeList tableArtifacts = xmlData.GetElementsByTagName("artifact");

		name = xmlNodes.Item(0).FirstChild.InnerText;
		id = int.Parse(xmlNodes.Item(0).Attributes["id"].Value);
		currentLvl = int.Parse(xmlNodes.Item(0).ChildNodes.Item(11).InnerText);
		categoryEnum = (CATEGORY)Enum.Parse(typeof(CATEGORY), xmlNodes.Item(0).ChildNodes.Item(2).InnerText);
		influence = xmlNodes.Item(0).ChildNodes.Item(3).InnerText;
		optionalInfo = xmlNodes.Item(0).ChildNodes.Item(12).InnerText;

		// Item(id) treats the id as a zero-based index, so table order must follow ids. Invariant
		// culture makes "0.05" parse the same on any device locale.
		effectQuantity = float.Parse(tableArtifacts.Item(id).FirstChild.InnerText, System.Globalization.CultureInfo.InvariantCulture);
		expressionSymbol = xmlNodes.Item(0).ChildNodes.Item(5).InnerText;
		effectDescription = xmlNodes.Item(0).ChildNodes.Item(6).InnerText;

		// The total effect scales linearly with level, e.g. 0.05 per level at level 4 gives 0.2;
		// LvlUp keeps this by adding one step per level.
		currentEffectQuantity = effectQuantity * currentLvl;


		upgradeCost = int.Parse(xmlNodes.Item(0).ChildNodes.Item(9).InnerText);

		baseDPS = int.Parse(tableArtifacts.Item(id).FirstChild.Attributes["basedps"].Value);
		// Same linear rule, e.g. basedps 10 at level 3 gives 30.
		currentDPS = baseDPS * currentLvl;

		// A maxlevel value that is not an integer stores -1 instead of throwing.
		if (!int.TryParse(tableArtifacts.Item(id).FirstChild.Attributes["maxlevel"].Value, out maxLvl))
		{
			maxLvl = -1;
		}

		artifactImage = ArtifactsManager.GetImageByID(id);

		// Every artifact gets the same frame sprite.
		frameImage = Global.GlobalVariables.GetImageByString("t_legendario");
	}

	/// <summary>
	/// Updates the in-memory values first, then mirrors them into the per-save document by element
	/// name so SaveData persists them.
	/// </summary>
	public void LvlUp()
	{
		currentLvl++;
		currentEffectQuantity += effectQuantity;

		currentDPS += baseDPS;

		XmlNodeList xmlNodes = xmlInfo.ChildNodes;

		foreach (XmlNode node in xmlNodes)
		{
			XmlNodeList childNodes = node.ChildNodes;

			foreach (XmlNode n in childNodes)
			{
				switch (n.Name)
				{
					case "currentlvl": n.InnerText = currentLvl.ToString(); break;
					case "currenteffect": n.InnerText = currentEffectQuantity.ToString(); break;
					case "upgradecost":

						// "n" means the cost goes up by one per level. Any other text is an
						// exponent applied to the new level and truncated, e.g. exponent 1.5 at
						// level 4 gives 8.
						if (n.InnerText == "n")
						{
							upgradeCost++;
						}
						else
						{
							upgradeCost = (int)Mathf.Pow(currentLvl, float.Parse(n.InnerText, System.Globalization.CultureInfo.InvariantCulture));
						}
						break;
					// Children are visited in document order, so the new cost is written only if
					// upgradecost comes before currentupgradecost; otherwise the previous cost is
					// stored.
					case "currentupgradecost": n.InnerText = upgradeCost.ToString(); break;
					case "currentdps": n.InnerText = currentDPS.ToString(); break;
				}
			}
		}

		// Runs after the totals change so every target receives the new level's value.
		LoadEffect();
		ArtifactsManager.UpdateDPSEffect();
	}

	/// <summary>
	/// Assigns the artifact's total rather than adding to it, so calling this again replaces the
	/// earlier value instead of stacking it.
	/// </summary>
	public void LoadEffect()
	{
		switch (categoryEnum)
		{
			case CATEGORY.SKILL_COOLDOWN:
				{
					// "0" to "4" pick the controllers in the same order as the Skill 0 to Skill 4
					// lookups. An empty or other value changes nothing.
					if (optionalInfo != string.Empty)
					{
						if (optionalInfo == "0")
						{
							skillAutoTap.TargetCooldownDecreasePercentageLocal = currentEffectQuantity;
						}
						else if (optionalInfo == "1")
						{
							skillDpsIncrease.TargetCooldownDecreasePercentageLocal = currentEffectQuantity;
						}
						else if (optionalInfo == "2")
						{
							skillCriticalChanceIncrease.TargetCooldownDecreasePercentageLocal = currentEffectQuantity;
						}
						else if (optionalInfo == "3")
						{
							skillCriticalDamageIncrease.TargetCooldownDecreasePercentageLocal = currentEffectQuantity;
						}
						else if (optionalInfo == "4")
						{
							skillTapDamageIncrease.TargetCooldownDecreasePercentageLocal = currentEffectQuantity;
						}
					}

				}
				break;
			case CATEGORY.ALL_SKILL_COOLDOWN:
				{
					// One artifact reduces the cooldown of all five skills by the same amount.
					skillAutoTap.AllCooldownDecreasePercentageLocal = currentEffectQuantity;
					skillDpsIncrease.AllCooldownDecreasePercentageLocal = currentEffectQuantity;
					skillCriticalChanceIncrease.AllCooldownDecreasePercentageLocal = currentEffectQuantity;
					skillCriticalDamageIncrease.AllCooldownDecreasePercentageLocal = currentEffectQuantity;
					skillTapDamageIncrease.AllCooldownDecreasePercentageLocal = currentEffectQuantity;
				}
				break;
			case CATEGORY.SKILL_DURATION:
				{
					if (optionalInfo != string.Empty)
					{
						if (optionalInfo == "0")
						{
							skillAutoTap.DurationLocal = currentEffectQuantity;
						}
						else if (optionalInfo == "1")
						{
							skillDpsIncrease.DurationLocal = currentEffectQuantity;
						}
						else if (optionalInfo == "2")
						{
							skillCriticalChanceIncrease.DurationLocal = currentEffectQuantity;
						}
						else if (optionalInfo == "3")
						{
							skillCriticalDamageIncrease.DurationLocal = currentEffectQuantity;
						}
						else if (optionalInfo == "4")
						{
							skillTapDamageIncrease.DurationLocal = currentEffectQuantity;
						}
					}
				}
				break;
			case CATEGORY.TAP_DAMAGE:
				{
					// The value is set before the event fires, so subscribers read the new amount.
					DamageSystem.TapDamageArtifactEffect = currentEffectQuantity;

					if(OnDPTArtifactUpdated != null)
						OnDPTArtifactUpdated();
				}
				break;
			case CATEGORY.GOLD_ENEMY_QUANTITY:
				{
					Enemy.MimicGoldQuantityArtifactEffect = currentEffectQuantity;
				}
				break;
			case CATEGORY.GOLD_ENEMY_APPEAR:
				{
					GameController.GoldEnemyChanceArtifactEffect = currentEffectQuantity;
				}
				break;
			case CATEGORY.BOSS_TIME:
				{
					// Truncated to int, e.g. 2.9 becomes 2; ENEMY_PER_LVL and INITIAL_LEVEL do the
					// same.
					Enemy.BossTimeArtifactEffect = (int)currentEffectQuantity;
				}
				break;
			case CATEGORY.BOSS_LIFE:
				{
					DamageSystem.BossLifeArtifactEffect = currentEffectQuantity;
				}
				break;
			case CATEGORY.BOSS_FAME_PROBABILITY:
				{
					LevelController.FameProbabilityArtifactEffect = currentEffectQuantity;
				}
				break;
			case CATEGORY.BOSS_FAME_QUANTITY:
				{
					LevelController.FameQuantityArtifactEffect = currentEffectQuantity;
				}
				break;
			case CATEGORY.TRIPULATION_COST:
				{
					GameController.TripulationCostArtifactEffect = currentEffectQuantity;
				}
				break;
			case CATEGORY.ENEMY_PER_LVL:
				{
					LevelController.MaxSubLevelArtifactEffect = (int)currentEffectQuantity;

				}
				break;
			case CATEGORY.ENEMY_GOLD_VALUE:
				{
					Enemy.GoldValueArtifactEffect = currentEffectQuantity;
				}
				break;
			case CATEGORY.INITIAL_LEVEL:
				{
					LevelController.InitialLevelArtifactEffect = (int)currentEffectQuantity;
				}
				break;
			case CATEGORY.TAP_CRITICAL_CHANCE:
				{
					GameController.TapCriticalChanceArtifactEffect = currentEffectQuantity;
				}
				break;
			case CATEGORY.TAP_CRITICAL_DAMAGE:
				{
					GameController.TapCriticalDamageArtifactEffect = currentEffectQuantity;
				}
				break;
			case CATEGORY.CARGO_BOX_APPEAR:
				{
					Enemy.BoxProbalityArtifactEffect = currentEffectQuantity;
				}
				break;
			case CATEGORY.ROULETTE_GOLD:
				{
					Wheel.GoldQuantityArtifactEffect = currentEffectQuantity;
				}
				break;
			case CATEGORY.DPS:
				{
                    GameController.IncreaseDPSArtifactEffect = currentEffectQuantity;
				}
				break;
				
		}
	}

	public void SaveData()
	{
		// An empty document is not written, so it cannot overwrite a stored entry. The key is
		// ART_ID followed by saveID, e.g. saveID 3 appends "3".
		if (xmlInfo.InnerXml != string.Empty)
		{
			PlayerPrefs.SetString(Global.GlobalConstants.ART_ID + saveID.ToString(), xmlInfo.InnerXml);
		}
	}
}
