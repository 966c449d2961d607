using UnityEngine;

/// <summary>
/// The gold glow on a monster while its gold counts double: a one-off burst of start particles,
/// then loop particles until End.
/// </summary>
public class GoldSpellFX : MonoBehaviour
{
    [SerializeField]
    private GameObject _startParticles;
    [SerializeField]
    private GameObject _loopParticles;

    private bool _isRunning;

    public GameObject _pStartParticles { get { return _startParticles; } }
    public GameObject _pLoopParticles { get { return _loopParticles; } }
    public bool _pIsRunning { get { return _isRunning; } }

    public void Begin()
    {
        _isRunning = true;

        Play(_startParticles);
        Play(_loopParticles);
    }

    public void End()
    {
        _isRunning = false;

        // The start burst is left to finish; only the loop stops.
        if (_loopParticles != null)
        {
            ParticleSystem particles = _loopParticles.GetComponent<ParticleSystem>();
            if (particles != null)
            {
                particles.Stop();
            }

            _loopParticles.SetActive(false);
        }
    }

    private static void Play(GameObject particlesObject)
    {
        if (particlesObject == null) { return; }

        particlesObject.SetActive(true);

        ParticleSystem particles = particlesObject.GetComponent<ParticleSystem>();
        if (particles != null)
        {
            particles.Play();
        }
    }
}
