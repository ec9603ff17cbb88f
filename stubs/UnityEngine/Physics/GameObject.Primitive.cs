// Stand-in for UnityEngine.GameObject.CreatePrimitive: a new GameObject named after the primitive with a MeshFilter
// (an empty mesh of that name), a MeshRenderer and the collider Unity gives it (none for Plane and Quad, whose mesh
// colliders are not stood in for).
namespace UnityEngine
{
	public partial class GameObject
	{
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
			go.AddComponent<MeshRenderer>();
			switch (type) {
				case PrimitiveType.Sphere:
					go.AddComponent<SphereCollider>();
					break;
				case PrimitiveType.Capsule:
					go.AddComponent<CapsuleCollider>();
					break;
				case PrimitiveType.Cylinder:
					// Unity gives the cylinder (height 2, radius 0.5) a capsule collider of the same size.
					go.AddComponent<CapsuleCollider>();
					break;
				case PrimitiveType.Cube:
					go.AddComponent<BoxCollider>();
					break;
			}
			return go;
		}
	}
}
