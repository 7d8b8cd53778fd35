/*
 * Draws a flat, blinking disc around an NPC that shows its attack reach, cut short wherever an
 * obstacle blocks the view. Awake builds a triangle-fan mesh and its buffers once. LateUpdate then
 * reshapes the rim about twenty times a second by raycasting outward from the eye. Outside code
 * calls SetActivationProgress to blink the alpha faster as progress rises, until it turns solid at
 * 1.
 */
using Bralezo.Scripts.Utils.Configuration;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Common
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class AttackRangeVisionMesh : MonoBehaviour
    {
        private static readonly int MainColor = Shader.PropertyToID("_Main_Color");

        [SerializeField] public float Range = 5f;
        [SerializeField, Range(8, 360)] private int _segments = 64;
        [SerializeField] private float _meshHeight = 0.05f;
        [SerializeField] private LayerMaskVariable _obstacleMask;
        [SerializeField] private float _minAlpha = 0.1f;
        [SerializeField] private float _maxAlpha = 0.9f;
        [SerializeField] private float _startBlinkRate = 2f;
        [SerializeField] private float _endBlinkRate = 12f;

        [SerializeField] private Transform _eye;

        private Mesh _mesh;
        private Renderer _renderer;
        private Material _material;

        private float _nextUpdate;
        private Vector3[] _vertices;
        private int[] _triangles;
        
        private void Awake()
        {
            _mesh = new Mesh
            {
                name = "NPC Vision Mesh"
            };
            _renderer = GetComponent<MeshRenderer>();
            // Renderer.material returns a material instance owned by this renderer, so alpha
            // changes leave other NPCs' discs untouched.
            _material = _renderer.material;
            GetComponent<MeshFilter>().sharedMesh = _mesh;
            CreateMeshData();
        }

        public void SetActivationProgress(float normalizedTime)
        {
            var clampedTime = Mathf.Clamp01(normalizedTime);
            
            if (clampedTime >= 1f)
            {
                SetAlpha(1f);
                return;
            }
            
            // The phase is the integral of a blink rate that rises linearly from _startBlinkRate
            // to _endBlinkRate, so blinks speed up smoothly. With the defaults 2 and 12, full
            // progress gives 2 + 0.5·10·1 = 7 cycles.
            var blinkPhase = _startBlinkRate * clampedTime + 0.5f * (_endBlinkRate - _startBlinkRate) * clampedTime * clampedTime;
            var sinValue = Mathf.Sin(blinkPhase * Mathf.PI * 2) * 0.5f + 0.5f;
            
            // SmoothStep flattens the curve near 0 and 1, so each blink lingers at its dimmest and
            // brightest alpha.
            sinValue = Mathf.SmoothStep(0f, 1f, sinValue);
            
            var targetAlpha = Mathf.Lerp(_minAlpha, _maxAlpha, sinValue);
                
            SetAlpha(targetAlpha);
        }
        
        private void SetAlpha(float alpha)
        {
            var color = _material.GetColor(MainColor);
            color.a = alpha;
            _material.SetColor(MainColor, color);
        }
        
        private void LateUpdate()
        {
            if (Time.time < _nextUpdate)
            {
                return;
            }

            // Each refresh casts _segments + 1 rays, so the rim is rebuilt at most once per 0.05 s
            // rather than every frame.
            _nextUpdate = Time.time + 0.05f;
            UpdateMesh();
        }
        
        private void CreateMeshData()
        {
            // +2 because of the center vertex and we want the last vertex to match the first one (closed circle).
            _vertices = new Vector3[_segments + 2];
            // The buffers are sized only here, so _segments must not change after Awake. With 64
            // segments there are 192 indices, and triangle i joins the center to rim vertices i+1
            // and i+2.
            _triangles = new int[_segments * 3];
        
            for (var i = 0; i < _segments; i++)
            {
                var index = i * 3;
                _triangles[index] = 0;
                _triangles[index + 1] = i + 1;
                _triangles[index + 2] = i + 2;
            }
            _mesh.Clear();
            _mesh.vertices = _vertices;
            _mesh.triangles = _triangles;
        }

        private void UpdateMesh()
        {
            var origin = _eye != null ? _eye.position : transform.position;
            var center = transform.position + Vector3.up * _meshHeight;
            _vertices[0] = transform.InverseTransformPoint(center);
        
            for (var i = 0; i <= _segments; i++)
            {
                // The loop runs _segments + 1 times, and the last direction at 360° repeats the
                // first so the fan closes.
                var direction = Quaternion.AngleAxis((float)i / _segments * 360f, Vector3.up) * transform.forward;

                Vector3 endPoint;
                if (Physics.Raycast(origin, direction, out var hit, Range, _obstacleMask.Value, QueryTriggerInteraction.Ignore))
                {
                    endPoint = hit.point;
                }
                else
                {
                    endPoint = origin + direction * Range;
                }
                
                // Rays start at the eye, but each rim point is flattened to the disc's height so
                // the mesh stays level.
                endPoint.y = center.y;
                
                // Vertices are kept in this object's local space because the mesh is drawn with
                // this transform.
                _vertices[i + 1] = transform.InverseTransformPoint(endPoint);
            }

            _mesh.vertices = _vertices;
            _mesh.RecalculateBounds();
        }
    }
}
