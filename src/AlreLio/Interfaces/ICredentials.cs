namespace AlreLio.Interfaces
{
    /// <summary>
    /// The user's stored sign-in; both values are null when nothing is stored.
    /// </summary>
    public interface ICredentials
    {
        string UserName { get; }

        string Password { get; }

        void SaveCredentials(string userName, string password);

        void DeleteCredentials();
    }
}
