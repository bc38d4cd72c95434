/*
 * Each frame, sets every movable entity's linear velocity to direction times speed.
 */
using Unity.Entities;
using Unity.Physics;

public class MovableSystem : SystemBase
{
    protected override void OnUpdate()
    {
        Entities.ForEach((ref PhysicsVelocity velocity, in Movable movable) =>
        {
            velocity.Linear = movable.direction * movable.speed;
        }).Schedule();
    }
}
