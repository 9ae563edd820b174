// The game's scene, as the Unity editor holds it: objects at the paths the scripts look up, their components,
// inspector values and the buttons' inspector listeners.
using System;
using System.Collections.Generic;
using System.Reflection;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
	/// <summary>
	/// Builds the scene in code rather than loading it. Build fills the roots and components lists,
	/// Make appends to them, and Set reads from them.
	/// </summary>
	public static class Scene
	{
		/// <summary>
		/// Top-level objects, looked up here by name rather than through the scene. Each one is
		/// made inactive and only switched on at the end of Build.
		/// </summary>
		static readonly List<GameObject> roots = new List<GameObject>();
		/// <summary>
		/// Every component Make has added, in order. Set finds its targets here by exact type name.
		/// </summary>
		static readonly List<Component> components = new List<Component>();

		/// <summary>
		/// Builds the scene with every root off, sets the inspector values, then switches the roots on, so each
		/// Awake sees its inspector values. Each setting "Component.field=value" changes that inspector value.
		/// </summary>
		public static void Build(params string[] settings)
		{
			// Scripts run with the invariant culture, as in the Unity player.
			System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			// Clearing lets a second Build start with fresh lists. Objects from an earlier Build
			// are left as they are.
			roots.Clear();
			components.Clear();

			// All ten components go on one object in the listed order, so that one object answers
			// GetComponent for each controller.
			GameObject controllers = Make("Controllers/GameController", typeof(BackEndManager), typeof(StoreController), typeof(LoginController),
				typeof(NotificationsController), typeof(DataManager), typeof(DailyPrizeController), typeof(GameController), typeof(LevelController),
				typeof(InternetChecker), typeof(UseCloudScript));
			controllers.GetComponent<BackEndManager>().playfabTitleID = "9C7E";
			StoreController store = controllers.GetComponent<StoreController>();
			store.virtualCurrencyCode = "GM";
			store.RealCurrencyCode = "RM";
			store.consumableItemClass = "consumable";
			store.nonConsumableItemClass = "durable";
			store.gemsItemClass = "gems";
			store.slotItemClass = "slot";
			store.packItemClass = "pack";
			store.skillItemClass = "skill";
			controllers.GetComponent<NotificationsController>().notificationsURL = OneSignal.StartLocalApi();
			// Five boat positions, 200 apart from -400 to 400 along x, all at y 120.
			controllers.GetComponent<DailyPrizeController>().boat_positions = new[] { new Vector3(-400, 120), new Vector3(-200, 120), new Vector3(0, 120), new Vector3(200, 120), new Vector3(400, 120) };

			var crew = new List<GameObject>();
			foreach (string sailor in new[] { "Captain", "Gunner", "Cook" })
			{
				GameObject member = Make("Crew/" + sailor, typeof(Tripulation));
				// crew.Count is read before Add, so Captain gets 0, Gunner 1 and Cook 2, each
				// matching its place in crewMembersGO.
				member.GetComponent<Tripulation>().index = crew.Count;
				crew.Add(member);
			}
			controllers.GetComponent<GameController>().crewMembersGO = crew.ToArray();

			// Make reuses the parents already made by the first call, so this loop adds only Skill
			// 0 to Skill 4 under a single Content object.
			for (int i = 0; i < 5; i++)
				Make("Menu/UI/Bottom/Menu/Layers/Canvas Deck/layer 0/ScrollView/Content/Skill " + i, typeof(SkillController));

			BuildInventory();

			Transform confirmation = Make("BuyConfirmation", typeof(BuyConfirmation)).transform;
			BuyConfirmation buy = confirmation.GetComponent<BuyConfirmation>();
			buy.loadingGO = Make("BuyConfirmation/Loading", typeof(Text));
			buy.loadingGO.GetComponent<Text>().text = "...";
			buy.confirmScreenGO = Make("BuyConfirmation/ConfirmScreen");
			buy.confirmButton = Make("BuyConfirmation/ConfirmScreen/ConfirmButton", typeof(Button)).GetComponent<Button>();
			buy.cancelButton = Make("BuyConfirmation/ConfirmScreen/CancelButton", typeof(Button)).GetComponent<Button>();
			// These children stay off after the roots are switched on. BuyConfirmation.ShowLoading
			// and ShowScreen are what turn them on.
			buy.loadingGO.SetActive(false);
			buy.confirmScreenGO.SetActive(false);

			GameObject popup = Make("CloudPopup", typeof(CloudSync), typeof(MoveMissionMenu));
			// Parked off screen as a 900-wide panel until MoveMissionMenu.SetVisible moves it in.
			OffScreen(popup, 900);
			Make("CloudPopup/InfoText", typeof(Text)).SetActive(false);
			Make("CloudPopup/CloseMenuButton", typeof(Button));
			Make("CloudPopup/ReUploadButton", typeof(Button));
			CloudSync cloud = popup.GetComponent<CloudSync>();
			cloud.FacebookLogin = Make("CloudPopup/FacebookButton", typeof(Button)).GetComponent<Button>();
			cloud.GoogleLogin = Make("CloudPopup/GoogleButton", typeof(Button)).GetComponent<Button>();
			OptionsMenu options = Make("OptionsMenu", typeof(OptionsMenu)).GetComponent<OptionsMenu>();
			// The options menu gets the same CloudSync component that sits on the popup.
			options.cloudSync = cloud;
			options.uploadButton = Make("OptionsMenu/UploadButton", typeof(Button)).GetComponent<Button>();
			options.downloadButton = Make("OptionsMenu/DownloadButton", typeof(Button)).GetComponent<Button>();

			Make("Menu/UI/Top/StoreButton", typeof(Button), typeof(ButtonStoreControl));
			GameObject video = Make("Menu/UI/Top/GoldVideoButton", typeof(Button), typeof(GoldVideo));
			video.GetComponent<GoldVideo>().videoButton = video.GetComponent<Button>();
			Make("Menu/UI/Top/Compass", typeof(Rotate)).transform.eulerAngles = new Vector3(0, 45, 0);
			Make("Warehouse", typeof(Warehouse));
			Make("Reporter", typeof(Reporter), typeof(ReporterGUI));

			AudioManager audio = Make("AudioManager", typeof(AudioManager)).GetComponent<AudioManager>();
			audio.musicAS = Make("AudioManager/Music", typeof(AudioSource)).GetComponent<AudioSource>();
			audio.sfxAS = Make("AudioManager/SFX", typeof(AudioSource)).GetComponent<AudioSource>();
			audio.wheelAS = Make("AudioManager/Wheel", typeof(AudioSource)).GetComponent<AudioSource>();
			// Reflection gives every public AudioClip field of AudioManager a clip named after the
			// field, so none of those fields is left null.
			foreach (FieldInfo clip in typeof(AudioManager).GetFields())
				if (clip.FieldType == typeof(AudioClip))
					clip.SetValue(audio, new AudioClip(clip.Name));

			// Settings run after every component exists and before any root is active. A setting
			// can therefore reach any component and overrides the values assigned above.
			foreach (string setting in settings)
				Set(setting);

			// Roots switch on in the order they were first made, starting with Controllers.
			foreach (GameObject root in roots)
				root.SetActive(true);
		}

		static void BuildInventory()
		{
			GameObject canvas = Make("InventoryCanvas", typeof(InventoryManager));
			OffScreen(canvas, 1000);
			InventoryManager inventory = canvas.GetComponent<InventoryManager>();
			inventory.slotPrefabGO = (GameObject)Resources.Load("Prefabs/UI/Slot");
			inventory.emptySlotPlaceholderGO = (GameObject)Resources.Load("Prefabs/UI/EmptySlot");
			inventory.buySlotPlaceholderGO = (GameObject)Resources.Load("Prefabs/UI/BuySlot");

			inventory.selectedTreasureGO = Make("InventoryCanvas/SelectedTreasure", typeof(Image));
			Make("InventoryCanvas/SelectedTreasure/Frame/Art", typeof(Image));
			Make("InventoryCanvas/SelectedTreasure/Canvas/LvlText", typeof(Text));
			inventory.treasureFXGO = Make("InventoryCanvas/SelectedTreasure/TreasureFX", typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();

			inventory.descriptionContainerGO = Make("InventoryCanvas/Description");
			// Nine text objects go under Description. Only the two labels below get fixed text
			// here.
			foreach (string text in new[] { "TreasureName", "TreasureType", "EffectsText", "TreasureEffectsText", "MaxLvlLabel", "MaxLvlText", "NextLvlLabel", "NextLvlText", "DescriptionText" })
				Make("InventoryCanvas/Description/" + text, typeof(Text));
			Label("InventoryCanvas/Description/MaxLvlLabel", "Max. level");
			Label("InventoryCanvas/Description/NextLvlLabel", "Per level");

			inventory.lvlUpBtnGO = Make("InventoryCanvas/LvlUpButton", typeof(Button));
			Make("InventoryCanvas/LvlUpButton/Label", typeof(Text));

			inventory.artifactsScrollView = Make("InventoryCanvas/ArtifactsScrollView");
			inventory.artifactsContainerGO = Make("InventoryCanvas/ArtifactsScrollView/Content", typeof(GridLayoutGroup));
			inventory.treasuressScrollView = Make("InventoryCanvas/TreasuresScrollView");
			inventory.treasuresContainerGO = Make("InventoryCanvas/TreasuresScrollView/Content", typeof(GridLayoutGroup));

			// Each lambda captures inventory, so all four buttons drive the same InventoryManager.
			// The first two buttons are also handed to it.
			inventory.artifactsButtonGO = Listen("InventoryCanvas/ArtifactsButton", () => inventory.SwitchScrollView = true);
			inventory.treasuresButtonGO = Listen("InventoryCanvas/TreasuresButton", () => inventory.SwitchScrollView = false);
			Listen("InventoryCanvas/CloseButton", () => inventory.SetVisible = false);
			Listen("Menu/UI/Bottom/Menu/InventoryButton", () => inventory.SetVisible = true);
		}

		/// <summary>Finds the object at the path, making it and its parents, with these components, where missing.</summary>
		static GameObject Make(string path, params Type[] types)
		{
			string[] names = path.Split('/');
			// Only the first path segment is matched against roots. Deeper segments go through
			// Transform.Find on the current object.
			GameObject current = roots.Find(root => root.name == names[0]);
			if (current == null)
			{
				current = new GameObject(names[0]);
				// New roots start inactive, which keeps every object under them from waking until
				// Build ends.
				current.SetActive(false);
				roots.Add(current);
			}
			for (int i = 1; i < names.Length; i++)
			{
				// Reusing an existing child lets paths with a shared prefix build one hierarchy.
				Transform child = current.transform.Find(names[i]);
				if (child == null)
				{
					child = new GameObject(names[i]).transform;
					child.SetParent(current.transform);
				}
				current = child.gameObject;
			}
			foreach (Type type in types)
				components.Add(current.AddComponent(type));
			return current;
		}

		/// <summary>
		/// Expects a Text already on the object, because Make is called here with no types.
		/// </summary>
		static void Label(string path, string text) => Make(path).GetComponent<Text>().text = text;

		static Button Listen(string path, Action call)
		{
			Button button = Make(path, typeof(Button)).GetComponent<Button>();
			button.onClick.AddListener(() => call());
			return button;
		}

		/// <summary>A panel of that width that waits off the screen until it is shown.</summary>
		static void OffScreen(GameObject panel, float width)
		{
			((RectTransform)panel.transform).rect = new Rect(0, 0, width, 1600);
			// x is the screen width plus 1.5 panel widths, the same outside position
			// MoveMissionMenu computes. For a 900-wide panel on a 1920-pixel screen this gives
			// 3270, so Describe leaves the panel out.
			panel.transform.position = new Vector3(UnityEngine.Screen.width + width * 1.5f, 94);
		}

		/// <summary>"Component.field=value": sets that inspector value on every such component of the scene.</summary>
		static void Set(string setting)
		{
			int dot = setting.IndexOf('.'), equals = setting.IndexOf('=');
			// Example: "GoldVideo.cooldownSeconds=60" gives dot 9 and equals 25, so type
			// GoldVideo, field cooldownSeconds and value 60. The setting needs a dot before the
			// equals sign.
			string type = setting.Substring(0, dot), field = setting.Substring(dot + 1, equals - dot - 1), value = setting.Substring(equals + 1);
			// Matched by exact runtime type name, so a subclass is not set under its base type's
			// name.
			foreach (Component component in components.FindAll(c => c.GetType().Name == type))
			{
				FieldInfo info = component.GetType().GetField(field);
				// GetField sees public fields only. The text is converted to the field's type with
				// the invariant culture, so "60" becomes a long for cooldownSeconds.
				info.SetValue(component, Convert.ChangeType(value, info.FieldType, System.Globalization.CultureInfo.InvariantCulture));
			}
		}
	}
}
