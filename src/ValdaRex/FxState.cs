/*
 * Plain data for one effect: its host object, component, particle systems and two time values.
 */
using UnityEngine;

namespace ValdaRex;

internal class FxState
{
    public GameObject       Host;
    public Component        Effect;
    public ParticleSystem[] Particles;
    public float            Until;
    public float            NextReset;
}
