/*
 * Shows frame rate, play time and collected pieces in a UI Text. The values are read from the
 * object tagged GameController and refreshed at most ten times a second. Frame rate comes from a
 * ring of the last 60 frame timestamps.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class StatDisplay : MonoBehaviour
{
	Text text;
	float prevTime;

    GameController controller;
    int ctime;
    float[] times = new float[60]; // 60 Fps

    void Start()
	{
		text = GetComponent<Text>();
		prevTime = Time.unscaledTime;

        controller = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>();
        ctime = 0;
        for (int i = 0; i < times.Length; ++i)
        {
            times[i] = Time.unscaledTime;
        }
    }

	void Update()
	{
        float now = Time.unscaledTime;
        // Before it is overwritten, times[ctime] holds the timestamp from 60 frames ago, so 60
        // frames spanning 1.2 s give 60 / 1.2 = 50 fps.
        float oldest = times[ctime];
        times[ctime] = now;
        ctime = (ctime + 1) % times.Length;

        if (now - prevTime < .1) return; // Refresh at most 10 Hz

        float fps = (times.Length / (now - oldest));
		prevTime = now;

		StringBuilder sb = new StringBuilder();

        float t = controller.PlayTime;
        int min = Mathf.FloorToInt(t / 60);
        float sec = t - min * 60;

		sb.AppendFormat("FPS: {0:#.00}", fps);
		sb.AppendLine();
		sb.AppendFormat("Play time: {0:00}:{1:00.0}", min, sec);
		sb.AppendLine();
		sb.AppendFormat("Pieces Acquired: {0} / {1}", controller.GotPieces, controller.TotalPieces);
		sb.AppendLine();
		text.text = sb.ToString();
	}
}
