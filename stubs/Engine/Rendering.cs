// Stand-in for UnityEngine's Camera, Renderer, SpriteRenderer, ParticleSystemRenderer, CanvasGroup and Rigidbody2D: state only, nothing drawn or simulated.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> cameras = new List<Camera>();

        Camera()
        {
            cameras.Add(this);
        }

        public float orthographicSize { get; set; } = 5f;

        // The first active camera tagged MainCamera, else the first active camera.
        public static Camera main
        {
            // Unity returns null when no enabled camera is tagged MainCamera; this stub then falls
            // back to the first active camera, so scenes without the tag still get one here.
            get
            {
                cameras.RemoveAll(camera => camera.isDestroyed);
                Camera any = null;
                foreach (Camera camera in cameras)
                {
                    if (!camera.isActiveAndEnabled || camera.go.IsAsset)
                    {
                        continue;
                    }
                    if (camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                    any = any ?? camera;
                }
                return any;
            }
        }

        // Orthographic projection of the fixed screen around the camera's position.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // The camera's rotation is ignored and z passes through unchanged, whereas Unity adds
            // the camera's depth, so z 10 with the camera at -10 gives 0 there but 10 here.
            float aspect = (float)Screen.width / Screen.height;
            Vector3 center = transform.position;
            return new Vector3(
                center.x + (position.x / Screen.width - 0.5f) * 2f * orthographicSize * aspect,
                center.y + (position.y / Screen.height - 0.5f) * 2f * orthographicSize,
                position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float aspect = (float)Screen.width / Screen.height;
            Vector3 center = transform.position;
            return new Vector3(
                ((position.x - center.x) / (2f * orthographicSize * aspect) + 0.5f) * Screen.width,
                ((position.y - center.y) / (2f * orthographicSize) + 0.5f) * Screen.height,
                position.z - center.z);
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        public int sortingOrder { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public bool flipX { get; set; }

        public bool flipY { get; set; }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class Rigidbody2D : Component
    {
        /// <summary>
        /// Does nothing here, unlike Unity, which pushes and spins the body.
        /// </summary>
        public void AddForceAtPosition(Vector2 force, Vector2 position)
        {
        }
    }
}
