/*
 * Shows an on-screen frame rate averaged over each updateInterval and colored by speed.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour
{
	public float updateInterval = 0.5f;	
	float accum = 0;
	int frames = 0;
	float timeleft;
	
	string m_fps_text = "0";
	Color m_fps_color = Color.white;
	
	void Start()
    {
        this.timeleft = updateInterval;
    }

    void Update()
    {
        this.timeleft-= Time.deltaTime;
        // Adds each frame's instantaneous rate scaled by timeScale, so a paused game with
        // timeScale 0 reads 0.
        this.accum += Time.timeScale / Time.deltaTime;
        this.frames++;

        // Interval ended - update GUI text and start new interval
        if (this.timeleft <= 0.0)
        {
            // display two fractional digits (f2 format
            float fps = accum / frames;
            // Average of per-frame rates: 30 frames at 1/60 s each sum to 1800, which gives 60.00.
            m_fps_text = string.Format("{0:F2}", fps);
            // Above 30 shows green, above 10 up to 30 shows yellow, and anything else shows red.
            if(fps > 30)
                m_fps_color = Color.green;
            else if(fps > 10)
                m_fps_color = Color.yellow;
            else
                m_fps_color = Color.red;
            
            this.timeleft = updateInterval;
            this.accum = 0;
            this.frames = 0;
        }
    }
	
	void OnGUI()
	{
		GUI.color = m_fps_color;
		GUI.Label( new Rect(0 ,0 ,200, 25), m_fps_text);
	}
}
