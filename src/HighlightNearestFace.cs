using System;
using UnityEngine;
using ProBuilder2.MeshOperations;
using ProBuilder2.Common;

public class HighlightNearestFace : MonoBehaviour
{
	private pb_Object target;
	private pb_Face nearest;

	public float travel = 50f;
	public float speed = 0.2f;

	// Use this for initialization
	void Start ()
	{
		// The plane is travel by travel with 25 subdivisions each way; Update assumes it has at
		// least one face, since faces[0] is read unguarded.
		target = pb_ShapeGenerator.PlaneGenerator(travel, travel, 25, 25, Axis.Up, false);
		target.SetFaceMaterial(target.faces, pb_Constant.DefaultMaterial);
		// Offsetting by half the size lines the plane up with the 0..travel range the Perlin
		// motion covers, e.g. 0..50 on X and Z for travel 50.
		target.transform.position = new Vector3(travel * .5f, 0f, travel * .5f);
		target.ToMesh();
		target.Refresh();

		// Zoom the camera out a little bit
		Camera cam = Camera.main;
		cam.transform.position = new Vector3(25f, 40f, 0f);
		cam.transform.localRotation = Quaternion.Euler(new Vector3(65f, 0f,0f));
	}

	// Update is called once per frame
	void Update ()
	{
		float time = Time.time * speed;
		// PerlinNoise returns roughly 0..1, so scaling by travel keeps the object over the plane;
		// the +1 offset decorrelates Z from X.
		Vector3 pos = new Vector3( Mathf.PerlinNoise(time, time) * travel, 2f, Mathf.PerlinNoise(time + 1f, time + 1f) * travel);
		transform.position = pos;

		if(target == null)
		{
			Debug.LogWarning("Missing the ProBuilder Mesh target!");
			return;
		}

		// Convert the world position into local space - the face centers
		// are computed in local space
		Vector3 position = target.transform.InverseTransformPoint(transform.position);

		// reset the color of the highlighted face
		if(nearest != null)
			target.SetFaceColor(nearest, Color.white);

		int cnt = target.faces.Length;
		// Starting from infinity means the first face checked always wins, so nearest is never
		// left at the seeded faces[0] by mistake.
		float lastDist = float.PositiveInfinity;
		nearest = target.faces[0];

		for(int i = 0; i < cnt; i++)
		{
			float dist = Vector3.Distance(position, FaceCenter(target, target.faces[i]));

			if(dist < lastDist)
			{
				lastDist = dist;
				nearest = target.faces[i];
			}
		}

		target.SetFaceColor(nearest, Color.blue);

		// Refresh colors compiles only vertex color change lines in the Mesh's
		// update buffer - so it is less resource intensive to call than Refresh()
		target.RefreshColors();
	}

	/// <summary>
	/// Averages distinct indices so vertices shared within a face are counted once, keeping the
	/// center unbiased.
	/// </summary>
	Vector3 FaceCenter(pb_Object pb, pb_Face face)
	{
		Vector3[] v = pb.vertices;
		Vector3 c = Vector3.zero;

		foreach(int i in face.distinctIndices)
		{
			c.x += v[i].x;
			c.y += v[i].y;
			c.z += v[i].z;
		}

		// A face with no distinct indices would divide by zero and give NaN components.
		float div = (float)face.distinctIndices.Length;
		c.x /= div;
		c.y /= div;
		c.z /= div;

		return c;
	}
}
