namespace Source.Game.UI.Navigation
{
    /// <summary>
    /// The bar of navigation buttons over the menus, which the in-game menu shows and hides.
    /// </summary>
    public interface INavigationBar : IDisplayable
    {
    }
}
