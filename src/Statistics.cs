using UnityEngine;

namespace Jalledex
{
    public class Statistics : MonoBehaviour
    {
        public bool Show_Stats = true;
        /// <summary>
        /// Holds the sum of per-frame rates, not a count of frames.
        /// </summary>
        private float accum = 0; // FPS accumulated over the interval

        private int frames = 0; // Frames drawn over the interval

        private float timeleft; // Left time for current interval

        public float updateInterval = 0.5f;
        public float fps;
        private GUIStyle style;
        // Use this for initialization
        private void Start()
        {

            timeleft = updateInterval;

            style = new GUIStyle();
            style.normal.background = null;
            style.normal.textColor = Color.red;
            style.fontSize = 20;

        }

        // Update is called once per frame
        private void Update()
        {
            timeleft -= Time.unscaledDeltaTime;
            // Scaling by timeScale gives 0 fps while the game is paused. Example: unscaledDeltaTime
            // 0.02 with timeScale 1 adds 50.
            accum += Time.timeScale / Time.unscaledDeltaTime;
            ++frames;
            if (timeleft <= 0.0)
            {
                // This is the mean of the per-frame rates over the interval, for example
                // (50+50+25)/3 ≈ 41.7.
                fps = (accum / frames);
                timeleft = updateInterval;
                accum = 0.0f;
                frames = 0;
            }
        }

        private void OnGUI()
        {
            if (Show_Stats)
            {
                ShowStatistics();
            }
        }

        private void ShowStatistics()
        {
            GUI.color = Color.red;
            GUILayout.BeginArea(new Rect(0, 0, Screen.width, 200));
            GUILayout.Label(string.Format("{0:F2} fps", fps), style);
            // processorFrequency is in MHz, so dividing by 1000 gives GHz, for example 2400 shown
            // as 2.40G.
            GUILayout.Label(string.Format("CPU:{0} Cores:{1},{2:F2}G \nSystem Ram:{3}MB \nGPU:{4} Ram:{5}MB", SystemInfo.processorType, SystemInfo.processorCount, SystemInfo.processorFrequency / 1000f, SystemInfo.systemMemorySize, SystemInfo.graphicsDeviceName, SystemInfo.graphicsMemorySize), style);
            GUILayout.EndArea();
            GUI.color = Color.white;
        }
    }
}
