/*
 * At Start, copies the camera background colour as fog colour, and any light texture, into the
 * shared materials of the scene's renderers.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class OutputMode : MonoBehaviour
{
    /// <summary>
    /// What light sources to use, if any.
    /// </summary>
	public Texture lightSource;

    void Start()
    {
		// Materials shared by several renderers are set once.
		HashSet<Material> seenMats = new HashSet<Material>();
		Camera cam = GetComponent<Camera>();
		
		foreach(Material mat in FindObjectsOfType<Renderer>().SelectMany(r => r.sharedMaterials))
		{
			if(seenMats.Contains(mat) == true)
				continue;
			
			seenMats.Add(mat);

			if(lightSource != null)
				mat.SetTexture("_LightInfo", lightSource);
			mat.SetColor("_FogColor", cam.backgroundColor);
		}
    }
}
