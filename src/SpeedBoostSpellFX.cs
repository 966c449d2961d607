using UnityEngine;

/// <summary>
/// The speed trail on a monster while the bezerker spell runs: plays its particle systems from
/// Begin to End. It stays active itself, so ActorVisualMonster finds it among the children.
/// </summary>
public class SpeedBoostSpellFX : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem[] _particles;

    private bool _isRunning;

    public bool _pIsRunning { get { return _isRunning; } }

    private void Awake()
    {
        // Without a list set, every particle system under this object is the effect.
        if (_particles == null || _particles.Length == 0)
        {
            _particles = GetComponentsInChildren<ParticleSystem>(true);
        }
    }

    public void Begin()
    {
        _isRunning = true;

        for (int i = 0; i < _particles.Length; ++i)
        {
            if (_particles[i] != null) { _particles[i].Play(); }
        }
    }

    public void End()
    {
        _isRunning = false;

        for (int i = 0; i < _particles.Length; ++i)
        {
            if (_particles[i] != null) { _particles[i].Stop(); }
        }
    }
}
