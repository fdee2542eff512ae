/*
 * Gathers the distinct main textures of every UITexture in the scene into list_t, from a context
 * menu command. Inactive objects under go_root are switched on first so their UITextures are
 * found, then switched off again afterwards.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextureUsingChecker : MonoBehaviour {

	public GameObject go_root;

	public List<Texture> list_t;

	[ContextMenu("Search UI Button Offset")]
	void searchUIButtonOffset(){
		
		Component[] components = go_root.GetComponentsInChildren(typeof(Transform), true);

		List<GameObject> list = new List<GameObject>();
		
		for (int i = 0; i < components.Length; i++) {
			if (!components[i].gameObject.activeSelf){
				list.Add(components[i].gameObject);
				components[i].gameObject.SetActive(true);
			}
		}

		list_t = new List<Texture>();
		// FindObjectsOfType returns only active objects, which is why the inactive ones were
		// activated above; the search covers the whole scene, not just go_root.
		UITexture[] uit = (UITexture[])FindObjectsOfType(typeof(UITexture));
		
		for (int i = 0; i < uit.Length; i++) {
			if (!list_t.Contains(uit[i].mainTexture)){
				list_t.Add(uit[i].mainTexture);
			}
		}

		// Only the objects this method turned on are turned off again.
		for (int i = 0; i < list.Count; i++) {
			list[i].SetActive(false);
		}
	}
}
