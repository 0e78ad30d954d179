/*
 * Uses a JWT's validity window to decide whether an access token has expired or has used two
 * thirds of its lifetime and should be refreshed early.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using JetBrains.Annotations;

namespace Cyriro.Mobile.Application.Support.Extensions.SecurityToken
{
    public static class JwtSecurityTokenExtensions
    {
        /// <summary>
        /// Share of the lifetime after which a refresh becomes due.
        /// </summary>
        private const double EarlyTokenRefreshFactor = 0.66;

        public static bool IsAccessTokenExpiredOrNearingExpiry([NotNull] this JwtSecurityToken securityToken, DateTime currentDateTime)
        {
            var validTo = securityToken.ValidTo.ToUniversalTime();
            var validFrom = securityToken.ValidFrom.ToUniversalTime();
            var validPeriod = validTo - validFrom;
            // Example: valid from 10:00 to 11:00 UTC gives 60 min × 0.66 = 39.6 min, so a refresh
            // is due after 10:39:36.
            var earlyValidFrom = validFrom.AddTicks((long)Math.Floor(validPeriod.Ticks * EarlyTokenRefreshFactor));
            // DateTime comparison ignores Kind, so currentDateTime should be UTC.
            return currentDateTime > earlyValidFrom;
        }

        public static bool IsAccessTokenExpired([NotNull] this JwtSecurityToken securityToken, DateTime currentDateTime)
        {
            var validTo = securityToken.ValidTo.ToUniversalTime();
            return currentDateTime > validTo;
        }
    }
}
