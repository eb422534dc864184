// Stand-in for the game, not the game: the classes that PitSave finds by name, with the members it
// reads and calls. The host builds the level from them; nothing here moves on its own.
using System.Collections.Generic;
using UnityEngine;

// A grabbable item. The host adds its Rigidbody and impact detector before it.
public class PhysGrabObject : MonoBehaviour
{
    public Rigidbody rb;
    public PhysGrabObjectImpactDetector impactDetector;
    // One entry for each player holding it.
    public List<GameObject> playerGrabbing = new List<GameObject>();
    public GameObject deathPitEffect;

    private void Awake()
    {
        rb = gameObject.GetComponent<Rigidbody>();
        impactDetector = gameObject.GetComponent<PhysGrabObjectImpactDetector>();
    }

    // Makes the item's pit effect, a child carrying the effect and its particles, unless it has one.
    public void DeathPitEffectCreate()
    {
        if (deathPitEffect != null) return;
        deathPitEffect = new GameObject("Death Pit Save Effect");
        deathPitEffect.transform.parent = transform;
        deathPitEffect.AddComponent<DeathPitSaveEffect>();
        deathPitEffect.AddComponent<ParticleSystem>();
    }

    public void Teleport(Vector3 position, Quaternion rotation)
    {
        transform.position = position;
        transform.rotation = rotation;
    }
}

public class ValuableObject : MonoBehaviour
{
    public float dollarValueCurrent;
}

public class EnemyValuable : MonoBehaviour
{
}

public class PhysGrabObjectImpactDetector : MonoBehaviour
{
    // While true, impacts do not break the item.
    public bool destroyDisable;
}

public class DeathPitSaveEffect : MonoBehaviour
{
    public float timeCurrent;

    // Starts the effect over: its particles play.
    public void Reset()
    {
        foreach (ParticleSystem p in gameObject.GetComponentsInChildren<ParticleSystem>(true)) p.Play();
    }
}

public static class SemiFunc
{
    // Set by the host while it plays a client that joined another's game; single-player otherwise.
    public static bool joinedClient;

    public static bool IsMasterClientOrSingleplayer() { return !joinedClient; }
}

public class TruckSafetySpawnPoint : MonoBehaviour
{
    public static TruckSafetySpawnPoint instance;

    private void Awake() { instance = this; }
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;

    private void Awake() { instance = this; }
}
