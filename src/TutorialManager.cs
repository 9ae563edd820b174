using UnityEngine;

namespace Global
{
	public static class TutorialManager
	{
		public enum TUTORIAL_IDS
		{
			accept_OnGetBonus = 0,
			activate_GemsCounter = 18
		}

		public enum TUTORIAL_TYPES
		{
			TUT_ARTIFACTS3
		}

		public delegate void ActivateGemsCounter();
		public static event ActivateGemsCounter OnActivateGemsCounterEvent;

		/// <summary>
		/// Records a completed tutorial step. The gems counter step shows the gems counter.
		/// </summary>
		public static void CompleteStep(int id)
		{
			Debug.Log("[TutorialManager] Step completed: " + id);
			PlayerPrefs.SetInt(GlobalConstants.TUTORIAL_STATUS_ + id, 1);

			if (id == (int)TUTORIAL_IDS.activate_GemsCounter && OnActivateGemsCounterEvent != null)
				OnActivateGemsCounterEvent();
		}
	}
}
