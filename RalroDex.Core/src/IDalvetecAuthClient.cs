/*
 * Trades either an email and password or an earlier refresh token for a fresh DalvetecAuthTokens
 * set.
 */
namespace RalroDex.Core;

public interface IDalvetecAuthClient
{
    Task<DalvetecAuthTokens> LoginAsync(string email, string password, CancellationToken cancellationToken = default);
    Task<DalvetecAuthTokens> RefreshAsync(string refreshToken, CancellationToken cancellationToken = default);
}
