/*
 * Carries one login's user id, username, password as a SecureString, and remember-login choice.
 */
using System;
using System.Security;

namespace Pribevel.Mobile.Core.Profiles
{
    public sealed class LastLoginModel
    {
        public Guid UserId { get; set; }

        public string Username { get; set; }

        public SecureString Password { get; set; }

        public bool RememberLogin { get; set; }
    }
}
