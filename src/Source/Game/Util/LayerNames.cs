/*
 * Layer indices as int constants, plus masks built by shifting one bit per layer:
 * PlayerSurfaceMask is (1<<8)|(1<<16) = 65792, and ProjectileLayerMask is (1<<8)|(1<<11)|(1<<9) =
 * 2816.
 */
namespace Source.Game.Util
{
	public static class LayerNames
	{
		public const int Wall = 8;
		public const int Actor = 9;
		public const int Projectile = 10;
		public const int Device = 11;
        public const int Bridge = 16;
		public const int Ragdoll = 13;
		public const int Photo = 29;

        public const int PlayerSurfaceMask = (1 << Wall) | (1 << Bridge);
		public const int ProjectileLayerMask = (1 << Wall) | (1 << Device) | (1 << Actor);
        public const int PostProcessTarget = 17;
    }
}
