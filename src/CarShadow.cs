/*
 * Moves and fades a shadow object under the car from a distance passed in by the caller, writing
 * its alpha into the material's _TintColor.
 */
using UnityEngine;

public class CarShadow : MonoBehaviour
{
	public Material CarshadowMaterial;
	public GameObject shadowObject;
	public Color shadowColor;

	private Vector3 localPos;

	private float shadowAlpha = 0.2f;

	void Start()
	{
		CarshadowMaterial = shadowObject.GetComponent<Renderer>().material;
		localPos = shadowObject.transform.localPosition;
	}


	public void UpdateShadow(float dist)
	{
		if (dist > -1 && dist < 0.2f)
		{
			// At distance 0.05 the shadow sits at -0.1 + 0.081 = -0.019 on the local y axis.
			localPos.y = -0.1f + (0.131f - dist);
			shadowObject.transform.localPosition = localPos;
			if (shadowAlpha < 0.1f)
			{
				shadowAlpha += Time.deltaTime;
				shadowColor.a = shadowAlpha;
				CarshadowMaterial.SetColor("_TintColor", shadowColor);
			}
		}
		else if(shadowAlpha > 0)
		{
			// In this branch a distance of -1 or less fades 20 alpha per second. Otherwise the
			// rate equals the distance, so 0.5 fades 0.5 per second.
			shadowAlpha -= ((dist < 0) ? 20f : 0.2f * (dist * 5) )  * Time.deltaTime;
			shadowColor.a = shadowAlpha;
			CarshadowMaterial.SetColor("_TintColor", shadowColor);
		}
	}

}
