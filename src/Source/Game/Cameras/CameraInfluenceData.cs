/*
 * Serializable limits on camera influence per axis, with separate smoothing for zooming in and
 * zooming out.
 */
namespace Source.Game.Cameras
{
    [System.Serializable]
    public struct CameraInfluenceData
    {
        public float MaxHorizontalInfluence;

        public float MaxVerticalInfluence;

        public float InfluenceSmoothnessZoomIn;

        public float InfluenceSmoothnessZoomOut;
    }
}
