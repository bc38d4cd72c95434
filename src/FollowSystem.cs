/*
 * Eases each entity with Follow, Translation and Rotation toward a pose taken from its target, in
 * a scheduled job each frame. Followers whose target lacks either Translation or Rotation are left
 * unchanged.
 */
using Unity.Entities;
using Unity.Transforms;
using Unity.Physics;
using Unity.Mathematics;
using Unity.Burst;
using UnityEngine;

public class FollowSystem : SystemBase
{
    protected override void OnUpdate()
    {
        var dt = Time.DeltaTime;

        Entities.WithAll<Translation, Rotation, Follow>().ForEach((Entity e, in Follow follow) =>
        {
            if (HasComponent<Translation>(follow.target) && HasComponent<Rotation>(follow.target))
            {
                var myPos = GetComponent<Translation>(e).Value;
                var myRot = GetComponent<Rotation>(e).Value;
                var newPos = GetComponent<Translation>(follow.target).Value;
                quaternion newRot = GetComponent<Rotation>(follow.target).Value;
                // The follower is set back by distance along the target's forward axis.
                newPos = newPos + (math.mul(newRot, new float3(0f, 0f, 1f))*(-follow.distance));
                // The offset is added in world space and is not rotated with the target.
                newPos = newPos + follow.offset;
                // A frozen axis keeps the follower's current coordinate, so the follower never
                // moves along that axis.
                newPos.x = follow.freezeXPos ? myPos.x : newPos.x;
                newPos.y = follow.freezeYPos ? myPos.y : newPos.y;
                newPos.z = follow.freezeZPos ? myPos.z : newPos.z;
                newRot = follow.freezeRot ? myRot : newRot;
                // The blend factor is dt times speedMove. With dt 0.02 and speedMove 5, the
                // follower closes 10% of the remaining gap this frame.
                newPos = math.lerp(myPos, newPos, dt * follow.speedMove);
                // The rotation is blended component by component, then normalised.
                newRot = math.normalize(math.lerp(myRot.value, newRot.value, dt * follow.speedMove));

                SetComponent(e,
                    new Translation { Value = newPos });
                SetComponent(e,
                    new Rotation { Value = newRot });
            }
        }).Schedule();
    }
}
