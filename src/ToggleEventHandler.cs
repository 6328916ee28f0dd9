/*
 * Gives parameterless public methods that switch parts of this GameObject on or off: the object
 * itself, renderers on it and its children, particle emission and its box collider. The particle
 * and collider methods return without effect when that component is missing.
 */
using UnityEngine;
using ParticlePlayground;

public class ToggleEventHandler : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void EnableObject(){
		gameObject.SetActive(true);
	}

	public void DisableObject(){
		gameObject.SetActive(false);	
	}

	public void SetVisible(){
		ToggleVisibility(true);
	}

	public void SetInvisible(){
		ToggleVisibility(false);
	}

	void ToggleVisibility(bool state){
		if(GetComponent<Renderer>() != null)
			GetComponent<Renderer>().enabled = state;
		// Passing true includes inactive children, and the result also contains this object's own
		// Renderer, so it is set twice.
		var renderers = GetComponentsInChildren<Renderer>(true);
		foreach(var r in renderers){
			if(r != null)
				r.enabled = state;
		}
	}

	public void EnableParticleEmit(){
		var ppc = GetComponent<PlaygroundParticlesC>();
		if(ppc == null)
			return;
		ppc.Emit(true);
	}

	public void DisableParticleEmit(){
		var ppc = GetComponent<PlaygroundParticlesC>();
		if(ppc == null)
			return;
		ppc.Emit(false);
	}

	public void EnableBoxCollider(){
		var c = GetComponent<BoxCollider>();
		if(c == null)
			return;
		c.enabled = true;	
	}

	public void DisableBoxCollider(){
		var c = GetComponent<BoxCollider>();
		if(c == null)
			return;
		c.enabled = false;	
	}

}
