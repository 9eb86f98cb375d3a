/*
 * Base skinning component: subclasses override OnSkinUI. It runs in Awake and, inside the editor,
 * on every Update, so skin edits show at once.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FlexUI : MonoBehaviour {

	public FlexUIData Skin;

	protected virtual void OnSkinUI()
	{

	}

	public virtual void Awake() {
		OnSkinUI();
	}

	public virtual void Update() {
		if(Application.isEditor)
			OnSkinUI();
	}
}
