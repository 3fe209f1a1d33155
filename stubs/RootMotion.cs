// Stand-in for the physics-blending plug-in's namespace, which BlendingTester.cs imports and uses nothing of.
namespace RootMotion.BlendablePhysics
{
}
