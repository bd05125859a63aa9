namespace RalroDex.Core;

/// <summary>DALVETEC administrator credentials (not the device JWT).</summary>
public interface IUserSessionStore
{
    /// <summary>
    /// Returns null when no administrator session is stored.
    /// </summary>
    DalvetecAuthTokens? Read();
    void Write(DalvetecAuthTokens? tokens);
    void Clear();
}
