/*
 * Simulates a water surface as a row of evenly spaced columns along the top edge of a rectangle
 * and draws it as a strip mesh. SpawnWater must run before anything else, because MakeSprings
 * sizes the shared position, velocity and acceleration arrays that MakeMesh, FixedUpdate and
 * Splash all index. Each physics step, every column acts as a damped spring toward the rest height
 * and passes height differences to its neighbours, and then the mesh vertices are rewritten.
 * Rigidbodies touching the trigger push velocity into the nearest column through Splash. Entering
 * the trigger also spawns a short-lived particle splash.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Water : MonoBehaviour {

	// CONSTANTS
	const float springconstant = 0.02f;
	const float damping = 0.04f;
	const float spread = 0.05f;


	//  VARIABLES
	public LayerMask ignoreLayers;
	public bool orientParticles;
	
	public GameObject splash;
	
	// Water Info
	public Vector2 center = new Vector2(0,0);
    public Vector2 size = new Vector2(1,1);
    /// <summary>
    /// Columns per local unit of width; a width of 1 at density 100 gives 101 columns.
    /// </summary>
    public float meshDensity = 100f;
    public float colliderDensity = 10f;
    public float splashyness = 1;
    /// <summary>
    /// When set, both end columns are pinned to the rest height after every step.
    /// </summary>
    public bool forceEnds = true;

	// Mesh
	float[] xpositions;
	float[] ypositions;
	float[] velocities;
	float[] accelerations;
	
	Mesh mesh;
	
	// Water Behavior
	float baseheight;
	float bottom;

    bool needsRecreate;
	
	// Use this for initialization
	void Start () {
		SpawnWater();
	}

	public void SpawnWater () {
		MakeSprings();
		MakeCollider();
		MakeMesh();
	}

	void MakeSprings() {
		Rect bounds = new Rect(center.x - size.x/2, center.y - size.y/2, size.x, size.y);
		// The +1 keeps both edges: a width of 1 at density 100 gives 101 points.
		int edgecount = Mathf.RoundToInt(bounds.width * meshDensity) + 1;
		// Initialize variables
		xpositions = new float[edgecount];
		ypositions = new float[edgecount];
		velocities = new float[edgecount];
		accelerations = new float[edgecount];
		
		
		baseheight = bounds.yMax;
		bottom = bounds.yMin;
		
		// Fill the arrays
		for (int i = 0; i < edgecount; i++) {
			ypositions[i] = bounds.yMax;
			// Spreads x evenly, so i = 0 lands on xMin and the last index lands on xMax.
			xpositions[i] = bounds.xMin + bounds.width * i / (edgecount - 1f);
			accelerations[i] = 0;
			velocities[i] = 0;
		}
	}

	void MakeCollider () {
		int edgecount = Mathf.RoundToInt(size.x * colliderDensity) + 1;

		// The path runs along the surface left to right, back along the bottom right to left, then
		// repeats the first point to close.
		Vector2[] edgePoints = new Vector2[edgecount * 2 + 1];
		
		for (int i = 0; i < edgecount; i++) {
			// Maps a collider point onto a column; with 101 columns and 11 points, j = i*100/10 =
			// 10i.
			int j = i * (xpositions.Length - 1) / (edgecount - 1);
			edgePoints[i] = new Vector2(xpositions[j], ypositions[j]);
		} 
		
		for (int i = 0; i < edgecount; i++) {
			int j = i * (xpositions.Length - 1) / (edgecount - 1);
			edgePoints[edgecount + i] = new Vector2(xpositions[xpositions.Length-1 -j], bottom);
		}
		
		// Close the collider polygon
		edgePoints[edgecount * 2] = edgePoints[0];
		
		// Set the new collider
		PolygonCollider2D polygonCollider = GetComponent<PolygonCollider2D>();
		polygonCollider.pathCount = 1;
		polygonCollider.SetPath(0, edgePoints);
	}
	
	void MakeMesh () {
		int edgecount = xpositions.Length;
		
		if(mesh != null)
			DestroyImmediate(mesh);
		mesh = new Mesh();
		// Two vertices per column: the surface at the even index and the floor at the odd index.
		Vector3[] vertices = new Vector3[2 * (edgecount + 1)];
		Vector2[] uvs = new Vector2[2 * (edgecount + 1)];
		Color32[] colors = new Color32[2 * (edgecount + 1)];
		int[] triangles = new int[6 * (edgecount)];
		int j = 0;
		
		for (int i = 0; i < edgecount; i++) {
			float t = i / (edgecount - 1f);
			vertices[i*2] = new Vector3(xpositions[i], ypositions[i], 0);
			vertices[i*2 + 1] = new Vector3(xpositions[i], bottom, 0);
			uvs[i*2] = new Vector2(t, 1);
			uvs[i*2 + 1] = new Vector2(t, 0);

			byte colorValue = (byte)(t * 255); 
			colors[i*2] = new Color32(colorValue, 0,0, 255);
			colors[i*2 + 1] = new Color32(colorValue, 255,0, 255);

			if(i > 0) {
				// k is the previous column's top vertex, and two triangles fill the quad between
				// it and the current column.
				int k = (i-1) * 2;
				triangles[j++] = k;
				triangles[j++] = k + 2;
				triangles[j++] = k + 3;
				triangles[j++] = k;
				triangles[j++] = k + 3;
				triangles[j++] = k + 1;
			}
		}
		
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.colors32 = colors;

		mesh.triangles = triangles;
		GetComponent<MeshFilter>().mesh = mesh;
	}
	
	void UpdateMeshes () {
		int edgecount = xpositions.Length;
		// Only positions change, so the triangles set in MakeMesh stay valid.
		Vector3[] vertices = mesh.vertices;
		
		for (int i = 0; i < edgecount; i++) {
			vertices[i*2] = new Vector3(xpositions[i], ypositions[i], 0);
			vertices[i*2 + 1] = new Vector3(xpositions[i], bottom, 0);
		}
		
		mesh.vertices = vertices;
	}

	void FixedUpdate() {
        if(needsRecreate) {
            Debug.Log("F");
            needsRecreate = false;
            SpawnWater();
            return;
        }

		//	Water displacement simulation
		for (int i = 0; i < xpositions.Length; i++) {
			// The position moves by the old velocity before this step's acceleration is added.
			float force = springconstant * (ypositions[i] - baseheight) + velocities[i] * damping;
			accelerations[i] = -force;
			ypositions[i] += velocities[i];
			velocities[i] += accelerations[i];
		}
		
		// Wave propagation
		float[] leftDeltas = new float[xpositions.Length];
		float[] rightDeltas = new float[xpositions.Length];
		
		// We loop a few times to propagate the wave
		for (int j = 0; j < 8; j++) {
			for (int i = 0; i < xpositions.Length; i++ ) {
				if (i > 0) {
					leftDeltas[i] = spread * (ypositions[i] - ypositions[i-1]);
					velocities[i - 1] += leftDeltas[i];
				}
				if (i < xpositions.Length - 1) {
					rightDeltas[i] = spread * (ypositions[i] - ypositions[i+1]);
					velocities[i + 1] += rightDeltas[i];
				}
			}
			
			for (int i = 0; i < xpositions.Length; i++) {
				if(i > 0)
					ypositions[i-1] += leftDeltas[i];
				if(i < xpositions.Length - 1) 
					ypositions[i+1] += rightDeltas[i];
			}
		}
		
		// Update the mesh
		if (forceEnds) {
			ypositions[0] = baseheight;
			ypositions[xpositions.Length - 1] = baseheight;
	}
		UpdateMeshes();
	}

	public void SplashWithParticles (float xpos, float velocity) {
		// Spawn the splash effect
		int index = Splash(xpos, velocity);
		if(index < 0) return;
		// Particle lifetime: |velocity| 1 gives 1.0 s, and the clone is destroyed 0.3 s later.
		float lifetime = 0.93f + Mathf.Abs(velocity) * 0.07f;
		splash.GetComponent<ParticleSystem>().startSpeed = 8f + 2*Mathf.Pow(Mathf.Abs(velocity), 0.5f);
		splash.GetComponent<ParticleSystem>().startSpeed = 9f + 2*Mathf.Pow(Mathf.Abs(velocity), 0.5f);
		splash.GetComponent<ParticleSystem>().startLifetime = lifetime;
		// Placed 0.35 below the struck column's surface at local z 5, then converted to world
		// space.
		Vector3 splashpos = transform.TransformPoint(new Vector3(xpositions[index], ypositions[index]-0.35f, 5));
		GameObject go;
		if(orientParticles) {
			// Points the splash toward a spot 8 above the rest height over the middle column.
			Quaternion splashrotation = Quaternion.LookRotation(transform.TransformPoint(new Vector3(xpositions[Mathf.FloorToInt(xpositions.Length/2)],baseheight+8,5)) - splashpos);
			go = Instantiate(splash, splashpos, splashrotation) as GameObject;
		} else {
			go = Instantiate(splash, splashpos, Quaternion.identity) as GameObject;
		}

		Destroy(go, lifetime + 0.3f);
	}

	public int Splash (float xpos, float velocity) {
		// Normalize
		if (!(xpos >= xpositions[0] && xpos <= xpositions[xpositions.Length-1])) {
			Debug.Log("ignore " + xpos);
			return -1;
		}
		xpos -= xpositions[0];
		
		// Picks the nearest column: with 101 columns over width 1, an offset of 0.234 rounds 23.4
		// to index 23.
		int index = Mathf.RoundToInt( (xpositions.Length - 1) * (xpos / (xpositions[xpositions.Length-1] - xpositions[0])));
		
		// Affect the water velocity
		velocities[index] += velocity / transform.lossyScale.y;
		return index;
	}

	void OnTriggerEnter2D(Collider2D other) {

		// Skips any object whose layer bit is set in ignoreLayers.
		if ((ignoreLayers & (1 << other.gameObject.layer)) != 0) return;

		if(other.GetComponent<Rigidbody2D>() != null) {
			// Impulse is local vertical velocity × mass × splashyness / 40; velocity −10 with mass
			// 2 and splashyness 1 gives −0.5.
			SplashWithParticles(transform.InverseTransformPoint(other.transform.position).x, transform.InverseTransformVector(other.GetComponent<Rigidbody2D>().velocity).y * other.GetComponent<Rigidbody2D>().mass * splashyness/40);
		}
	}
	
	void OnTriggerStay2D(Collider2D other) {

		if ((ignoreLayers & (1 << other.gameObject.layer)) != 0) return;

		if(other.GetComponent<Rigidbody2D>() != null) {
			// Keeps stirring the surface every physics step while a body stays inside, with no
			// particles.
			Splash(transform.InverseTransformPoint(other.transform.position).x, transform.InverseTransformVector(other.GetComponent<Rigidbody2D>().velocity).y * other.GetComponent<Rigidbody2D>().mass * splashyness/40);
		}
	}
	void OnDrawGizmosSelected() {
        Gizmos.DrawWireCube(transform.position + Vector3.Scale(center, transform.lossyScale), Vector3.Scale(size, transform.lossyScale));
	}

    /// <summary>
    /// Rebuilds the arrays and the mesh right away.
    /// </summary>
    public void NeedsRecreate () {
        SpawnWater();
    }
}
