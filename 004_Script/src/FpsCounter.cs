/*
 * Shows a frames-per-second label in an immediate-mode GUI overlay. Update runs once per frame,
 * adding each frame's instantaneous rate, and when the interval ends it publishes the average as
 * label text. The label's rectangle is placed as a fraction of the screen size and clamped to stay
 * on screen. The screen size is re-checked only when an interval ends, so a resize moves the label
 * up to one interval late.
 */
using UnityEngine;

public class FpsCounter : MonoBehaviour 
{
	double updateInterval = 1.0;      // Interval(seconds) to calculate FPS. 'One' means on second.

	double accum = 0.0; // Storing sum of fps.
	int frames = 0;     // Amount of frames.
	double timeleft;    // Left time for currenct interval.
	double lastSample;  // Last time point.
	double fps = 15;    // FPS value.
	/// <summary>
	/// Counts completed intervals; HasFPS reports true only once more than two have passed.
	/// </summary>
	int gotIntervals = 0;

    public Vector2 topLeftCornerPercent = new Vector2(0,0);
    private Rect _labelRect;
    private float _epsilon = 0.0000001f;

    private Vector2 _screenSize;

    private string _labelString = "FPS: N/A";

    void Start( ) 
    {
	    timeleft = updateInterval;
        lastSample = Time.realtimeSinceStartup;
	    _screenSize = new Vector2(Screen.width, Screen.height);
	    
        _labelRect.width = 100;
        _labelRect.height = 20;

	    UpdateLabelRectPosition();
    }

    double GetFPS( )
    {
	    return fps;
    }

    bool HasFPS( )
    {
	    return gotIntervals > 2;
    }

    void Update()
    {
        ++frames;
        double newSample = Time.realtimeSinceStartup;
        double deltaTime = newSample - lastSample;
        lastSample = newSample;
        timeleft -= deltaTime;
        // Sums per-frame rates rather than counting frames over time, so frames of 0.01 s and 0.03
        // s give (100 + 33.3) / 2 = 66.7, not 2 / 0.04 = 50.
        accum += 1 / deltaTime;

	    // Interval ended - update GUI text and start new interval

        if( timeleft <= 0.0 )
	    {
            // display two fractional digits (f2 format)
            fps = accum / frames;
            _labelString = "FPS: " + string.Format("{0:F2}", fps);

            // Resets to the full interval instead of carrying over any overshoot below zero.
            timeleft = updateInterval;
            accum = 0.0;
            frames = 0;

    		++gotIntervals;

            if (DidScreenSizeChange()) {
				_screenSize = new Vector2(Screen.width, Screen.height);
        		UpdateLabelRectPosition();
    		}

	    }
    }

    void OnValidate(){
        UpdateLabelRectPosition();
    }

    bool DidScreenSizeChange(){
	    return Mathf.Abs(_screenSize.x - Screen.width) > _epsilon || Mathf.Abs(_screenSize.y - Screen.height) > _epsilon;
    }

    void UpdateLabelRectPosition() {
		float width  = _screenSize.x;
		float height = _screenSize.y;

		// With an 800-pixel-wide screen and x = 0.95, the label starts at 760; 760 + 100 passes
		// 800, so it is pulled back to 700 to keep the whole label visible.
		_labelRect.x = width * topLeftCornerPercent.x;
		if (_labelRect.x + _labelRect.width > width) {
			_labelRect.x = width - _labelRect.width;
		} 
		else if (_labelRect.x < 0) {
			_labelRect.x = 0;
		}

		_labelRect.y = height * topLeftCornerPercent.y;
		if (_labelRect.y + _labelRect.height > height) {
			_labelRect.y = height - _labelRect.height;
		} 
		else if (_labelRect.y < 0) {
			_labelRect.y = 0;
		}
    }


    void OnGUI()
    {
        GUI.Label(_labelRect, _labelString);
    }

}
