using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts the cloud save popup with the options menu's upload and download buttons.
/// </summary>
public class OptionsMenu : MonoBehaviour
{
	[Header("Cloud Save")]
	public CloudSync cloudSync;
	public Button uploadButton;
	public Button downloadButton;

	private void Start()
	{
		cloudSync.Init(uploadButton, downloadButton);
	}
}
