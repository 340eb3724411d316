/*
 * After this camera renders, ColorSource is copied to the screen and its contents are discarded.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DrawPost : MonoBehaviour {

	public RenderTexture ColorSource;
	
	void OnPostRender() {
		if (!enabled) {
			return;
		}
		Graphics.Blit (ColorSource, null);
		ColorSource.DiscardContents ();
	}
}
