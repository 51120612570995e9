namespace Source.Core.WebServices.Payloads.Authentication
{
    /// <summary>
    /// The account state the backend answers a platform check or an account switch with (sent as its name).
    /// </summary>
    public enum AccountStatus
    {
        Success_Current,
        Success_Current_Restart_Game,
        Success_Switch_Alias,
        Success_Switch_Midator_ID
    }
}
