/*
 * Invalid is -1, then Success 0 through Death 3; Num equals 4, their count.
 */
namespace Source.Game.UI.PowerUpHUD
{
    public enum PowerUpDeactivationReason
    {
        Invalid = -1,
          Success
        , Expired
        , Fail
        , Death

        , Num
    }
}
