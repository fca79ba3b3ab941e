/*
 * Base for per-projectile hooks: OnFire does nothing and OnImpact returns true unless overridden.
 */
using UnityEngine;

public abstract class ProjectileBehaviour : MonoBehaviour
{
    public virtual void OnFire(Projectile a_Projectile) { }
    public virtual bool OnImpact(Projectile a_Projectile, GameObject a_HitObject, Vector3 a_HitPosition, Vector3 a_HitNormal) { return true; }
}
