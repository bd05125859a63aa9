namespace RalroDex.Core;

/// <summary>Облікові дані адміністратора DALVETEC (не JWT пристрою).</summary>
public interface IUserSessionStore
{
    /// <summary>
    /// Returns null when no administrator session is stored.
    /// </summary>
    DalvetecAuthTokens? Read();
    void Write(DalvetecAuthTokens? tokens);
    void Clear();
}
