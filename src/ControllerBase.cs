/*
 * Base class for menu controllers. Each one starts hidden, registers with Main when Main exists,
 * and survives scene loads.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControllerBase : MonoBehaviour
{
	public MenuType          Type;
	public GameObject        DebugEventSystem;

	public virtual void Awake()
	{
		gameObject.SetActive(false);

		if(Main.Instance != null)
			Main.Instance.AddMenuBase(this);

		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Deactivates the panel through MenuPanel and makes every Button under it, inactive ones
	/// included, non-interactable.
	/// </summary>
	public void DisablePanel(GameObject panel)
	{
		panel.GetComponent<MenuPanel>().Activate(false);
		foreach (var button in panel.GetComponentsInChildren<Button>(true))
		{
			button.interactable = false;
		}
	}


	/// <summary>
	/// Only restores interactivity; it does not reactivate the panel.
	/// </summary>
	public void EnablePanel(GameObject panel)
	{
		foreach (var button in panel.GetComponentsInChildren<Button>(true))
		{
			button.interactable = true;
		}
	}
}
