using UnityEngine;

// Disable the wall if it's between camera and character
public class RendererWall : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	}

	// Testing if it's a wall with the name
	void OnTriggerEnter(Collider c)
	{
		// Spawned walls are found by their clone name, so renaming the prefab stops them hiding.
		if(c.collider.gameObject.name == "Wall(Clone)")
		{
			if(c.renderer)
			{
				c.renderer.enabled = false;
			}
		}

		// In the case there is a gate, we check the parent's name
		if(c.collider.gameObject.transform.parent)
		{
			if(c.collider.gameObject.transform.parent.name == "gate")
			{
				if(c.renderer)
				{
					c.renderer.enabled = false;
				}
			}
		}

		// Gate and fort pieces are matched by their parent's name.
		if(c.collider.gameObject.transform.parent)
		{
			if(c.collider.gameObject.transform.parent.name == "fort")
			{
				if(c.renderer)
				{
					c.renderer.enabled = false;
				}
			}
		}
	}

	/// <summary>
	/// Mirrors OnTriggerEnter, turning back on exactly the renderers it turned off.
	/// </summary>
	void OnTriggerExit(Collider c)
	{
		if(c.collider.gameObject.name == "Wall(Clone)")
		{
			if(c.renderer)
			{
				c.renderer.enabled = true;
			}
		}

		// In the case there is a gate, we check the parent's name
		if(c.collider.gameObject.transform.parent)
		{
			if(c.collider.gameObject.transform.parent.name == "gate")
			{
				if(c.renderer)
				{
					c.renderer.enabled = true;
				}
			}
		}

		if(c.collider.gameObject.transform.parent)
		{
			if(c.collider.gameObject.transform.parent.name == "fort")
			{
				if(c.renderer)
				{
					c.renderer.enabled = true;
				}
			}
		}
	}
}
