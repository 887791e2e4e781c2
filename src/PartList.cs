/*
 * Spawns short-lived particle effects at world positions: a feedback effect chosen by a rating
 * string, or a damage effect whose texture offset is set from the damage amount. Every spawned
 * object is destroyed after two seconds.
 */
using UnityEngine;

public class PartList : MonoBehaviour {

	/// <summary>
	/// Assigned only in Start, so it is null until this component's Start has run; with several
	/// instances the last one to start wins.
	/// </summary>
	public static PartList Instance
	{
		get;
		private set;
	}

	public GameObject partGood;
	public GameObject partBad;
	public GameObject partPerf;
	public GameObject partDamage;

	// Use this for initialization
	void Start () {
		Instance = this;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void CreatePart(string s, Vector3 pos)
	{
		GameObject p = null;	
		// Only "good", "bad" and "perfect" select a prefab, and the callers in Knight_TUTO pass
		// only these three.
		if(s == "good")
		{
			p = (GameObject) Instantiate(partGood);
		}
		else if(s == "bad")
		{
			p = (GameObject) Instantiate(partBad);
		}	
		else if(s == "perfect")
		{
			p = (GameObject) Instantiate(partPerf);
		}

		p.transform.position = pos;
		Destroy(p, 2.0f);
	}

	public void PartDamage(int d, Vector3 pos)
	{
		GameObject p = null;
		float x = 0.0f;
		float y = 0.0f;

		// Picks an offset on the particle texture: d = 2 gives (0.5, 0.75) and d = 5 gives (1.25,
		// 0.5).
		if(d <= 3)
		{
			y = 0.75f;
			x = d * 0.25f;
		}
		else
		{
			y = 0.5f;
			x = d * 0.25f;
		}

		p = (GameObject) Instantiate(partDamage);
		p.transform.position = pos;

		ParticleSystem ps = p.GetComponent<ParticleSystem>();
		ps.renderer.material.mainTextureOffset = new Vector2(x, y);

		Destroy(p, 2.0f);

	}
}
