/*
 * Holds the 2D, menu and 3D UI root transforms and five placement presets: one filling the view
 * and one for each side just off screen. Each preset pairs normalized anchors, measured in screens
 * relative to the parent, with a 3D offset sized from the camera's view of the 3D root. The
 * constructor computes the presets once from the camera's position, vertical field of view and
 * aspect, so later camera changes do not update them.
 */
using UnityEngine;

namespace Source.Game.UI {
    public class UIRootController {
        private const float DistanceScalar = 2.0f;

        private readonly Transform _2dRoot;
        private readonly Transform _menuRoot;
        private readonly Transform _3dRoot;

        public readonly PlacementData InView, Above, Right, Below, Left;
        
        public UIRootController(Transform root2d, Transform menuRoot, Transform root3d, Camera camera) {
            this._2dRoot = root2d;
            this._menuRoot = menuRoot;
            this._3dRoot = root3d;

            var rootPos = this._3dRoot.transform.position;
            var distance = DistanceScalar * Vector3.Distance(camera.transform.position, rootPos);

            // height is DistanceScalar times the camera-to-root distance, times the tangent of
            // half the vertical field of view, times DistanceScalar again; e.g. a root 10 units
            // away with a 60° view gives 20 × 0.577 × 2 ≈ 23.1, and a 16:9 aspect makes the width
            // about 41.1.
            var height = distance * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * DistanceScalar;
            var width = height * camera.aspect;

           
            this.InView = new PlacementData() {
                anchorMin = new Vector2(0.0f, 0.0f),
                anchorMax = new Vector2(1.0f, 1.0f),
                offset3d = new Vector3() {
                    x = 0.0f,
                    y = 0.0f,
                    z = 0.0f
                }
            };

            // Above's anchors start one screen up and its 3D offset rises by one computed height;
            // Right and Left do the same with the width on x.
            this.Above = new PlacementData() {
                anchorMin = new Vector2(0.0f, 1.0f),
                anchorMax = new Vector2(1.0f, 3.0f),
                offset3d = new Vector3() {
                    x = 0.0f,
                    y = height,
                    z = 0.0f
                }
            };
            this.Right = new PlacementData() {
                anchorMin = new Vector2(1.0f, 0.0f),
                anchorMax = new Vector2(2.0f, 1.0f),
                offset3d = new Vector3() {
                    x = width,
                    y = 0.0f,
                    z = 0.0f
                }
            };

            this.Below = new PlacementData() {
                anchorMin = new Vector2(0.0f, -1.0f),
                anchorMax = new Vector2(1.0f, -0.5f),
                offset3d = new Vector3() {
                    x = 0.0f,
                    y = -height,
                    z = 0.0f
                }
            };

            this.Left = new PlacementData() {
                anchorMin = new Vector2(-1.0f, 0.0f),
                anchorMax = new Vector2(0.0f, 1.0f),
                offset3d = new Vector3() {
                    x = -width,
                    y = 0.0f,
                    z = 0.0f
                }
            };
        }

        public Transform Root2d {
            get { return this._2dRoot; }
        }
        public Transform MenuRoot {
            get { return this._menuRoot; }
        }
        public Transform Root3d {
            get { return this._3dRoot; }
        }
    }
}
