/*
 * Shows frame time and frame rate in the lower left corner, smoothed by moving the average a tenth
 * of the way toward each new frame time.
 */
using UnityEngine;

public class ShowFPS : MonoBehaviour
{
	float deltaTime;

	void Update()
	{
		deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
	}

	void OnGUI()
	{
		int w = Screen.width, h = Screen.height;

		GUIStyle style = new GUIStyle();

		Rect rect = new Rect(0, 0, w, h);
		style.alignment = TextAnchor.LowerLeft;
		// Text height is 5 percent of screen height, so 54 on a 1080-pixel screen.
		style.fontSize = h * 5 / 100;
		style.normal.textColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		float msec = deltaTime * 1000.0f;
		float fps = 1.0f / deltaTime;
		string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
		GUI.Label(rect, text, style);
	}
}
