/*
 * Runs a level: pausing through the time scale with overlay and selection swaps, scene loading,
 * play time and counts of light pieces. Awake sizes the color and light render textures from the
 * quality level. Pieces register through AddPiece, and GotPiece raises PiecesChanged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class GameController : MonoBehaviour {

	public RenderTexture ColorTexture;

	public RenderTexture LightTexture;

	public Camera MainCamera;

	/// <summary>
	/// These are sets, so registering or collecting the same piece twice counts only once.
	/// </summary>
	private readonly HashSet<PieceOfLight> pieces = 
		new HashSet<PieceOfLight> ();
	private readonly HashSet<PieceOfLight> gotPieces =
		new HashSet<PieceOfLight> ();

	/// <summary>
	/// The arguments are the collected count, then the total count.
	/// </summary>
	public event Action<int, int> PiecesChanged;

	/// <summary>
	/// Sets how Awake rounds the scaled viewport: None leaves the textures unchanged, Free rounds
	/// up to a multiple of 16, and the other two pick a power of two.
	/// </summary>
	private enum PowerOfTwoMode {
		None,
		Free,
		LowerPower,
		UpperPower
	}

	private struct ScaleLevel {
		public readonly PowerOfTwoMode PowerOfTwo;
		public readonly float ScaleCoef;

		public ScaleLevel(PowerOfTwoMode mode, float coef) {
			PowerOfTwo = mode;
			ScaleCoef = coef;
		}

		public static ScaleLevel One() {
			return new ScaleLevel(PowerOfTwoMode.None, 0.0f);
		}

		public static ScaleLevel FreeScale(float coef) {
			return new ScaleLevel(PowerOfTwoMode.Free, coef);
		}

		public static ScaleLevel LowerPower(float coef) {
			return new ScaleLevel(PowerOfTwoMode.LowerPower, coef);
		}

		public static ScaleLevel UpperPower(float coef) {
			return new ScaleLevel(PowerOfTwoMode.UpperPower, coef);
		}
	}

	private struct LightDetail {
		public readonly bool AsScreen;
		public readonly int Width;
		public readonly int Height;

		public LightDetail(bool same, int w, int h) {
			AsScreen = same;
			Width = w;
			Height = h;
		}

		public static LightDetail SameAsScreen() {
			return new LightDetail (true, 0, 0);
		}

		public static LightDetail FixedSize(int width, int height) {
			return new LightDetail (false, width, height);
		}
	}

	/// <summary>
	/// Both arrays are indexed directly by the quality level, so each needs an entry for every
	/// quality level in use.
	/// </summary>
	private ScaleLevel[] Levels = new [] {
		ScaleLevel.LowerPower(0.9f), ScaleLevel.One(), ScaleLevel.UpperPower(1.2f)
	};
	private LightDetail[] LightDetails = new[] {
		LightDetail.FixedSize(256, 128), LightDetail.FixedSize(512, 256), LightDetail.SameAsScreen ()
	};
	private float playTime = 0.0f;
	private bool levelFinished = false;

	public GameObject NormalOverlay;
	public GameObject PausedOverlay;
	public bool enableMouse;

	public int TotalPieces {
		get { return pieces.Count; }
	}

	public int GotPieces {
		get { return gotPieces.Count; }
	}

	public float PlayTime {
		get { return playTime; }
	}
	// Use this for initialization
	void Start () {
		if (NormalOverlay != null) {
			NormalOverlay.SetActive (true);
		}
		if (PausedOverlay != null) {
			PausedOverlay.SetActive (false);
		}
		// This also resets timeScale to 1, which is global and would otherwise keep a pause from
		// an earlier scene.
		Pause (false);

		if (enableMouse) {
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (!levelFinished) {
			// Stops updating once FinishLevel is called; timeSinceLevelLoad follows scaled time,
			// so paused time is not counted.
			playTime = Time.timeSinceLevelLoad;
		}
		if (InputManager.Instance.WasButtonPressed("GamePad0.Start") ||
		    Input.GetKeyDown(KeyCode.Escape)) {
			// Toggles the pause: a running game (scale above epsilon) pauses and a stopped one
			// resumes.
			Pause (Time.timeScale > float.Epsilon);
		}
	}

	void OnApplicationPause(bool pauseStatus) {
		// Only pauses when the app is suspended; resuming the app leaves the game paused.
		if (pauseStatus) {
			Pause (true);
		}
	}

	public void ExitGame() {
		Application.Quit ();
	}

	public void StartNewGame() {
		Application.LoadLevel (Application.loadedLevel + 1);
	}

	public void ReturnToMenu() {
		Application.LoadLevel ("MainMenu");
	}

	public void RestartLevel() {
		Application.LoadLevel (Application.loadedLevel);
	}

	public void GameOver() {
		Debug.Log ("TODO: GAME OVER");
		ReturnToMenu ();
	}

	public void Pause(bool pause) {
		Time.timeScale = pause ? 0.0f : 1.0f;

		if (NormalOverlay != null) {
			NormalOverlay.SetActive (!pause);
		}
		if (PausedOverlay != null) {
			PausedOverlay.SetActive (pause);
		}

		var es = GetComponentInChildren<EventSystem> ();
		if (es != null) {
			if (pause && (PausedOverlay != null)) {
				// Selects a Button under the paused overlay so menu navigation without a mouse has
				// a starting point.
				es.SetSelectedGameObject (
					PausedOverlay.GetComponentInChildren<UnityEngine.UI.Button>().gameObject);
			} else {
				es.SetSelectedGameObject (null);
			}
		}
	}

	public void LevelOut() {
		Debug.Log ("TODO: LOAD NEXT LEVEL");
		Application.LoadLevel ("MainMenu");
	}

	public void GetStringTranslated(UnityEngine.UI.Text control, string id, string[] args) {
		// The id is used directly as the format string.
		control.text = string.Format(id, args);
	}
	void Awake() {
		var configuredLevel = QualitySettings.GetQualityLevel ();
		var lvl = Levels [configuredLevel];

		if (lvl.PowerOfTwo != PowerOfTwoMode.None) {
			var viewportSize = new Vector2 (MainCamera.pixelWidth, MainCamera.pixelHeight);

			// At 1280x720, UpperPower 1.2 turns 1536x864 into 2048x1024; LowerPower 0.9 turns
			// 1152x648 into 1024x512.
			viewportSize *= lvl.ScaleCoef;
			var w = 1;
			var h = 1;
			if (lvl.PowerOfTwo == PowerOfTwoMode.UpperPower) {
				while (w < viewportSize.x) w <<= 1;
				while (h < viewportSize.y) h <<= 1;
			} else if (lvl.PowerOfTwo == PowerOfTwoMode.LowerPower) {
				while ((w << 1) < viewportSize.x) w <<= 1;
				while ((h << 1) < viewportSize.y) h <<= 1;
			} else {
				// Rounds up to a multiple of 16, e.g. 1000 becomes 1008.
				w = ((int)viewportSize.x + 15) / 16 * 16;
				h = ((int)viewportSize.y + 15) / 16 * 16;
			}
			ColorTexture.width = w;
			ColorTexture.height = h;

			var ld = LightDetails [configuredLevel];
			// The light texture is only resized when the color texture was resized, so quality
			// level None leaves both untouched.
			if (ld.AsScreen) {
				LightTexture.width = ColorTexture.width;
				LightTexture.height = ColorTexture.height;
			} else {
				LightTexture.width = ld.Width;
				LightTexture.height = ld.Height;
			}
		}
	}

	public void AddPiece(PieceOfLight piece) {
		pieces.Add (piece);
	}

	public void GotPiece(PieceOfLight piece) {
		gotPieces.Add (piece);
		if (PiecesChanged != null) {
			PiecesChanged (gotPieces.Count, pieces.Count);
		}
	}

	public void FinishLevel() {
		// PlayTime then holds the time at which the level finished.
		levelFinished = true;
	}
}
