// Stand-in for the engine's Unity.Transforms and Unity.Jobs, and for Burst, Rendering and Scenes, which give the
// game nothing: a namespace exists only with a type in it.
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Transforms
{
    public struct Translation : IComponentData { public float3 Value; }

    public struct Rotation : IComponentData { public quaternion Value; }
}

namespace Unity.Jobs
{
    public struct JobHandle { }
}

namespace Unity.Burst { class Placeholder { } }

namespace Unity.Rendering { class Placeholder { } }

namespace Unity.Scenes { class Placeholder { } }
