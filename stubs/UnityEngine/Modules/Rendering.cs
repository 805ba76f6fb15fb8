// Stand-in for UnityEngine.Camera, SpriteRenderer, ParticleSystem, Gizmos and the texture/sprite asset types.
namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Camera : Behaviour
    {
        /// <summary>The first active camera.</summary>
        public static Camera main => FindObjectOfType(typeof(Camera)) as Camera;

        public float orthographicSize { get; set; } = 5;
        /// <summary>Screen size in pixels (set by the host).</summary>
        public int pixelWidth { get; set; } = 1920;
        public int pixelHeight { get; set; } = 1080;

        /// <summary>Orthographic mapping: the screen spans 2 * orthographicSize vertically around
        /// the camera position; z is the distance in front of the camera. Rotation is ignored.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float h = orthographicSize, w = h * pixelWidth / pixelHeight;
            Vector3 c = transform.position;
            return new Vector3(c.x + (2f * p.x / pixelWidth - 1) * w, c.y + (2f * p.y / pixelHeight - 1) * h, c.z + p.z);
        }
    }

    /// <summary>Counts as playing for duration seconds of game time after Play, or until Stop.</summary>
    public class ParticleSystem : Component
    {
        float started;
        bool running;

        public float duration { get; set; } = 1;
        public bool isPlaying => running && Time.time - started < duration;

        ParticleSystem[] Systems(bool withChildren) => withChildren ? gameObject.GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public void Play(bool withChildren = true) { foreach (var p in Systems(withChildren)) { p.running = true; p.started = Time.time; } }
        public void Stop(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.running = false; }
        /// <summary>Removes live particles; nothing is drawn here, so there is nothing to remove.</summary>
        public void Clear(bool withChildren = true) { }
    }

    /// <summary>Editor drawing: nothing to draw at run time.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
