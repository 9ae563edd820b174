using UnityEngine;

/// <summary>
/// Moves a popup panel onto the screen and off it.
/// </summary>
public class MoveMissionMenu : MonoBehaviour
{
	private Vector3 inside;
	private Vector3 outside;

	private void Start()
	{
		inside = new Vector3(0.0f, 0.0f);
		outside = new Vector3((float)Screen.width + this.GetComponent<RectTransform>().rect.width * 1.5f, 94.0f);
	}

	public bool SetVisible
	{
		set
		{
			transform.position = value ? inside : outside;
		}
	}
}
