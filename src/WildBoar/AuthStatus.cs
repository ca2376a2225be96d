namespace WildBoar
{
    /// <summary>How a sign-in or token check ended; Success and Ok are the same answer.</summary>
    public enum AuthStatus
    {
        Success = 0,
        Ok = 0,
        NetworkError,
        ServerError,
        ServerUnreachable,
        AccountDisabled,
        ProtocolError,
        InvalidCredentials
    }

    /// <summary>A computer bound to the account.</summary>
    public sealed class MachineInfo
    {
        public string MachineId;
    }
}
