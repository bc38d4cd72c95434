/*
 * Turns the collision lists into health loss, death and removal in three ordered passes. The first
 * pass applies damage from colliding Damage entities. The second counts down invincibility and
 * tags dead entities with Kill. The third counts down Kill timers, then awards points, spawns a
 * replacement and queues destruction. Entity destruction and spawning go through a command buffer
 * that is played back at the end.
 */
using Unity.Entities;
using Unity.Collections;
using Unity.Transforms;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Burst;
using Unity.Jobs;

public class DamageSystem : SystemBase
{
    protected override void OnUpdate()
    {
        float dt = Time.DeltaTime;
        var ecb = new EntityCommandBuffer(Allocator.TempJob);

        Entities
            .WithoutBurst()
            .ForEach((DynamicBuffer<CollisionBuffer> col, ref Health hp) =>
            {
                for (int i = 0; i < col.Length; i++)
                {
                    // We have a health hit.
                    if (hp.invincibleTimer <= 0 && HasComponent<Damage>(col[i].entity) == true)
                    {
                        var dmg = GetComponent<Damage>(col[i].entity);
                        hp.value -= dmg.value;
                        hp.invincibleTimer = 1.0f;
                        AudioManager.instance.PlaySfxRequest(hp.damageSfx.ToString());
                    }
                }
               
            }).Run();

        // WithNone<Kill> makes the death sound and the Kill tag happen once. Adding the tag
        // immediately means the third pass picks up this entity in the same frame.
        Entities
            .WithStructuralChanges()
            .WithoutBurst()
            .WithNone<Kill>()
            .ForEach((Entity e, ref Health hp) =>
            {
    			hp.invincibleTimer -= dt;

                if(hp.value <= 0) 
                {
                    AudioManager.instance.PlaySfxRequest(hp.deathSfx.ToString());
                    EntityManager.AddComponentData<Kill>(e, new Kill { timer = hp.killTimer });
                }
            }).Run();

        Entities
           .WithoutBurst()
           .ForEach((Entity e, ref Kill kill, in Translation trans, in Rotation rot) =>
           {
               kill.timer -= dt;
               if (kill.timer <= 0)
               {
                   if (HasComponent<OnKill>(e))
                   {
                       var onKill = GetComponent<OnKill>(e);

                        // Add on death points
                        // AUDIO!
                        AudioManager.instance.PlaySfxRequest(onKill.sfxName.ToString());
                        GameManager.instance.AddPoints(onKill.pointValue);

                       // A replacement is spawned only when the prefab entity itself carries
                       // OnKill. It takes the dying entity's position and rotation.
                       if (EntityManager.HasComponent<OnKill>(onKill.spawnPrefab))
                       {
                           // Its a prefab, duh, but also, spawn it.
                           var spawnE = ecb.Instantiate(onKill.spawnPrefab);
                           ecb.AddComponent(spawnE, trans);
                           ecb.AddComponent(spawnE, rot);
                       }
                   }

                   ecb.DestroyEntity(e);
               }
           }).Run();

        // The command buffer is played back only after all pending jobs complete. It must then be
        // disposed because it was allocated with TempJob.
        this.CompleteDependency();
        ecb.Playback(EntityManager);
        ecb.Dispose();
    }
}
