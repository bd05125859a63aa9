/*
 * Immutable record that pairs an access token with its refresh token.
 */
namespace RalroDex.Core;

public sealed record DalvetecAuthTokens(string AccessToken, string RefreshToken);
