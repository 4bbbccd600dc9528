/*
 * Extends ParticleTrail with six trail looks, each built in Awake as a disabled child from its
 * prefab. Initialise stores the type, places the trail at its start and hands the base a callback
 * that reports to the mediator's OnParticleTrailFinished. It then starts the inherited movement
 * coroutine toward the end position over moveTime. The overrides of StartParticleSystem, Stop and
 * Shutdown act on every system of the chosen type, then call the base class for Stop and Shutdown.
 * The base class decides when these overrides are called.
 */
using UnityEngine;

namespace HSecrets
{
public class HOSParticleTrail : ParticleTrail
{
    [SerializeField]
    private GameObject m_scoreTrailPrefab;

    [SerializeField]
    private GameObject m_comboTrailPrefab;

    [SerializeField]
    private GameObject m_timeTrailPrefab;

    [SerializeField]
    private GameObject m_blueTrailPrefab;

    [SerializeField]
    private GameObject m_goldTrailPrefab;

    [SerializeField]
    private GameObject m_superScoreTrailPrefab;

    /// <summary>
    /// Each array holds every particle system under its prefab instance, so all parts of a trail
    /// are switched together.
    /// </summary>
    private ParticleSystem [] m_scoreParticleSystems;
    private ParticleSystem [] m_comboParticleSystems;
    private ParticleSystem [] m_timeParticleSystems;
    private ParticleSystem [] m_blueTrailParticleSystems;
    private ParticleSystem [] m_goldTrailParticleSystems;
    private ParticleSystem [] m_superScoreTrailParticleSystems;

    /// <summary>
    /// Set by Initialise and read by the overrides; it is Score until then.
    /// </summary>
    private TrailType m_trailType;
    private HOSMediator m_hosMediator;

    public TrailType ParticleTrailType
    {
        get { return m_trailType; }
    }

    protected override void Awake()
    {
        // Instantiate our particles as children
        GameObject particleGameObject = null;
        // The same steps are repeated for each of the six prefabs.
        particleGameObject = Instantiate(m_scoreTrailPrefab) as GameObject;
        particleGameObject.transform.parent = transform;
        m_scoreParticleSystems = particleGameObject.GetComponentsInChildren<ParticleSystem>();

        particleGameObject = Instantiate(m_comboTrailPrefab) as GameObject;
        particleGameObject.transform.parent = transform;
        m_comboParticleSystems = particleGameObject.GetComponentsInChildren<ParticleSystem>();

        particleGameObject = Instantiate(m_timeTrailPrefab) as GameObject;
        particleGameObject.transform.parent = transform;
        m_timeParticleSystems = particleGameObject.GetComponentsInChildren<ParticleSystem>();

        particleGameObject = Instantiate(m_blueTrailPrefab) as GameObject;
        particleGameObject.transform.parent = transform;
        m_blueTrailParticleSystems = particleGameObject.GetComponentsInChildren<ParticleSystem>();

        particleGameObject = Instantiate(m_goldTrailPrefab) as GameObject;
        particleGameObject.transform.parent = transform;
        m_goldTrailParticleSystems = particleGameObject.GetComponentsInChildren<ParticleSystem>();

        particleGameObject = Instantiate(m_superScoreTrailPrefab) as GameObject;
        particleGameObject.transform.parent = transform;
        m_superScoreTrailParticleSystems = particleGameObject.GetComponentsInChildren<ParticleSystem>();

        // turn them off
        DisableParticleSystems(m_scoreParticleSystems);
        // Disabling all systems means nothing shows until StartParticleSystem enables the selected
        // type.
        DisableParticleSystems(m_comboParticleSystems);
        DisableParticleSystems(m_timeParticleSystems);
        DisableParticleSystems(m_blueTrailParticleSystems);
        DisableParticleSystems(m_goldTrailParticleSystems);
        DisableParticleSystems(m_superScoreTrailParticleSystems);

        // Make sure the base is initialised correctly
        base.Awake();
    }

    public void Initialise(Vector3 startPosition, Vector3 endPosition, TrailType trailType, float moveTime, HOSMediator mediator, bool hasImpactAtStart, bool hasImpactAtEnd, bool scaleInOut)
    {
        m_hosMediator = mediator;
        m_trailType = trailType;

        // The position is set before the base is initialised, so the trail starts at
        // startPosition. The callback's cast yields null if the finished trail is not an
        // HOSParticleTrail.
        transform.position = startPosition;

        // Make sure the base is initialised correctly
        Initialise(particleTrail => m_hosMediator.OnParticleTrailFinished(particleTrail as HOSParticleTrail), hasImpactAtStart, hasImpactAtEnd, iTween.EaseType.easeInExpo, scaleInOut);

        // Movement starts only after the base has its finish callback.
        StartCoroutine(TransitionCoroutine(endPosition, moveTime));
    }

    protected override void StartParticleSystem()
    {
        switch (m_trailType)
        {
            case TrailType.Score:
                EnableParticleSystems(m_scoreParticleSystems);
                break;
            case TrailType.Combo:
                EnableParticleSystems(m_comboParticleSystems);
                break;
            case TrailType.Time:
                EnableParticleSystems(m_timeParticleSystems);
                break;
            case TrailType.BlueTrail:
                EnableParticleSystems(m_blueTrailParticleSystems);
                break;
            case TrailType.GoldTrail:
                EnableParticleSystems(m_goldTrailParticleSystems);
                break;
            case TrailType.SuperScoreTrail:
                EnableParticleSystems(m_superScoreTrailParticleSystems);
                break;
        }
    }

    public override void Stop(bool stopOnlyTrailParticles)
    {
        // The selected group is stopped whatever stopOnlyTrailParticles says; only the base call
        // receives the flag.
        switch (m_trailType)
        {
            case TrailType.Score:
                StopParticleSystems(m_scoreParticleSystems);
                break;
            case TrailType.Combo:
                StopParticleSystems(m_comboParticleSystems);
                break;
            case TrailType.Time:
                StopParticleSystems(m_timeParticleSystems);
                break;
            case TrailType.BlueTrail:
                StopParticleSystems(m_blueTrailParticleSystems);
                break;
            case TrailType.GoldTrail:
                StopParticleSystems(m_goldTrailParticleSystems);
                break;
            case TrailType.SuperScoreTrail:
                StopParticleSystems(m_superScoreTrailParticleSystems);
                break;
        }

        // The type's own systems are stopped before the base stops its part.
        base.Stop(stopOnlyTrailParticles);
    }

    public override void Shutdown()
    {
        switch (m_trailType)
        {
            case TrailType.Score:
                ShutdownParticleSystems(m_scoreParticleSystems);
                break;
            case TrailType.Combo:
                ShutdownParticleSystems(m_comboParticleSystems);
                break;
            case TrailType.Time:
                ShutdownParticleSystems(m_timeParticleSystems);
                break;
            case TrailType.BlueTrail:
                ShutdownParticleSystems(m_blueTrailParticleSystems);
                break;
            case TrailType.GoldTrail:
                ShutdownParticleSystems(m_goldTrailParticleSystems);
                break;
            case TrailType.SuperScoreTrail:
                ShutdownParticleSystems(m_superScoreTrailParticleSystems);
                break;
        }

        // The type's own systems are shut down before the base shuts down its part.
        base.Shutdown();
    }

    public enum TrailType
    {
        Score,
        Combo,
        Time,
        BlueTrail,
        GoldTrail,
        SuperScoreTrail,
    }
}
}
