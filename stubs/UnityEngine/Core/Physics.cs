// Stand-in for UnityEngine physics (Physics, colliders, Rigidbody2D) and WebCamTexture: nothing is simulated, ray casts hit nothing.
namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public partial struct RaycastHit
    {
        public Collider collider { get; set; }
    }

    public static partial class Physics
    {
        /// <summary>
        /// Every ray cast reports no hit, unlike Unity, which tests the scene's colliders.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = default; return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction) => false;
    }

    public partial class Collider : Component
    {
    }
    public partial class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    public sealed partial class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);
        /// <summary>
        /// Velocity changes at once rather than in Unity's next physics step.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode) { velocity += mode == ForceMode2D.Impulse ? force / mass : force * Time.fixedDeltaTime / mass; }
    }

    public partial struct WebCamDevice
    {
    }
    public sealed partial class WebCamTexture : Texture
    {
        public static WebCamDevice[] devices => new WebCamDevice[0];
        public WebCamTexture() { }
        public WebCamTexture(string deviceName) { this.deviceName = deviceName; }
        public WebCamTexture(int w, int h) { }
        public WebCamTexture(string deviceName, int w, int h) { this.deviceName = deviceName; }
        public string deviceName { get; set; }
        public bool isPlaying { get; private set; }
    }
}
