using UnityEngine;

/// <summary>
/// Measures the frame rate over windows of real time: Update counts a frame, and at the end of
/// each window _pCurrentFps becomes the frames per second of that window.
/// </summary>
public class FrameRateTracker
{
    private readonly float _measurePeriod;

    private int _frameCount;
    private float _elapsedTime;
    private float _currentFps;

    public FrameRateTracker(float measurePeriod)
    {
        _measurePeriod = measurePeriod;
    }

    /// <summary>
    /// The rate of the last finished window; 0 until the first window ends.
    /// </summary>
    public float _pCurrentFps
    {
        get { return _currentFps; }
    }

    public void Update()
    {
        _frameCount++;
        _elapsedTime += Time.unscaledDeltaTime;

        if (_elapsedTime >= _measurePeriod && _elapsedTime > 0f)
        {
            _currentFps = _frameCount / _elapsedTime;
            _frameCount = 0;
            _elapsedTime = 0f;
        }
    }

    public void Reset()
    {
        _frameCount = 0;
        _elapsedTime = 0f;
        _currentFps = 0f;
    }
}
