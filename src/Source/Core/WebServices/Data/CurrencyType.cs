namespace Source.Core.WebServices.Data {
    /// <summary>
    /// The currencies: the two in-game ones and the one real payments are made in.
    /// </summary>
    public enum CurrencyType {
        Gold,
        Paragon,
        BanditCurrency
    }
}
