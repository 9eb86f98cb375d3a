/*
 * Shows skid trails from a ring of ten TrailRenderer copies that Start makes from TrailPrefab.
 * ShowTrails attaches one copy under the car's parent. When trails stop or the surface type
 * changes, it moves that copy to the scene root so the drawn trail stays behind while a fresh copy
 * takes over. Each trail's color comes from the Coloring list by trail type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CarTrails : MonoBehaviour {
	private const int Poolsize = 10;

	[Serializable]
	public enum TrailType {
		Asphalt = 0,
		Grass = 1,
		Sand = 2,
		Boost = 3,
		Snow = 4,
	};

	[Serializable]
	public struct TrailTypeColors {
		public TrailType Type;
		public Gradient TrailColor;
	};

	public List<TrailTypeColors> Coloring;
	public GameObject TrailPrefab;

	private TrailRenderer _trailObject;
	private TrailType     _currentTrailType;

	private List<TrailRenderer> _pool;
	private int                 _poolCounter;

	private Transform _sceneRoot;

	void Start() {
		_sceneRoot = FindObjectOfType<SceneRoot>().transform;

		_pool = new List<TrailRenderer>(Poolsize);

		for (int i = 0; i < Poolsize; i++) {
			// Copies share the prefab's parent. The prefab itself is then deactivated and used
			// only for its local pose.
			var newObj = Instantiate(TrailPrefab, TrailPrefab.transform.position, TrailPrefab.transform.rotation, TrailPrefab.transform.parent);
			var trail = newObj.GetComponent<TrailRenderer>();
			trail.enabled = false;
			_pool.Add(trail);
		}

		TrailPrefab.SetActive(false);
	}

	public void ShowTrails(bool enable, TrailType trailType = TrailType.Asphalt) {
		if (_trailObject != null) {
			if (_currentTrailType != trailType || !enable) {
				_currentTrailType = trailType;
				_trailObject.transform.parent = _sceneRoot;
				_trailObject = null;
			}
		}

		if (_trailObject == null && enable) {
			_currentTrailType = trailType;
			_trailObject = _pool[_poolCounter];
			_trailObject.transform.parent = transform.parent;
			_trailObject.transform.localPosition = TrailPrefab.transform.localPosition;
			_trailObject.transform.localRotation = TrailPrefab.transform.localRotation;
			_trailObject.enabled = true;

			_poolCounter++;
			if (_poolCounter >= Poolsize) {
				_poolCounter = 0;
			}

			// After the counter advances, the slot used next is cleared, which is the oldest
			// trail: from slot 9 the counter wraps to 0 and slot 0 is wiped.
			_pool[_poolCounter].Clear();

			_trailObject.colorGradient = GetTrailColor(trailType);
		}
	}

	private Gradient GetTrailColor(TrailType type) {
		for (int i = 0; i < Coloring.Count; i++) {
			if (Coloring[i].Type == type) {
				return Coloring[i].TrailColor;
			}
		}

		// Unlisted types fall back to the first entry, so Coloring needs at least one entry.
		return Coloring[0].TrailColor;
	}

}
