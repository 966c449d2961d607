/*
 * Stores an icon AnimationCurve that is editable in the Inspector; its Awake, OnEnable, Update,
 * OnDisable and OnDestroy bodies contain no statements.
 */
using UnityEngine;

public class SpeedBuffButtonAnimator : MonoBehaviour
{
    private const string DEBUG_LOG_PREFIX = "[SpeedBuffButtonAnimator] ";
	
	[SerializeField] private AnimationCurve _iconAnimation;
    
    void Awake()
    {
    }
    
    void OnEnable()
    {
    }
    
    void Update()
    {
    }

    void OnDisable()
    {
    }

    void OnDestroy()
    {
    }
}
