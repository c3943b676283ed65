/*
 * Keeps the credentials and one IClient for the session and signs in again on demand. The Client
 * property and GetUserContext rerun SignIn once 22 hours have passed since the last successful
 * sign-in. IsSignedIn reuses a valid session result for five minutes. Credentials must be stored
 * by SignIn before Client is read, and SignOut clears them again.
 */
using Pribevel.Shared.IO;
using Pribevel.Shared.IO.Classes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Pribevel.Telemetry;
using Pribevel.Telemetry.Extensions;

namespace Pribevel.Utils
{
    public class PribevelClientProvider : IPribevelClientProvider
    {
        private readonly INativeSupport _nativeSupport;

        private IClient _Client = new Client();
        private Credentials _credentials;

        /// <summary>
        /// DateTime(0) lies far in the past, so the 22-hour check treats a new provider as never
        /// signed in.
        /// </summary>
        private DateTime LastSignIn = new DateTime(0);
        private DateTime LastSessionValid = new DateTime(0);

        private bool LastIsSessionValid;
        /// <summary>
        /// SignIn sets this from the device's online state; when the device was offline,
        /// LastSignInResultCode reports Offline instead of the client's code.
        /// </summary>
        private bool LastSignInOnline;

        public PribevelClientProvider(INativeSupport nativeSupport)
        {
            _nativeSupport = nativeSupport;
        }

        public IClient Client
        {
            get
            {
                if (_credentials == null)
                {
					TelemetryLogger.Instance?.LogError("SignIn.Failed.NoCredentials", BuildLogData(_credentials));

					throw new Exception("No Credentials to sign in with");
                }

                // Blocks on the async sign-in, run off the caller's thread so that a UI-thread
                // caller does not wait on itself; a failed attempt leaves LastSignIn unchanged, so
                // every later access retries.
                if (DateTime.Now.Subtract(LastSignIn) > new TimeSpan(22, 0, 0))
                {
                    Task.Run(() => SignIn(_credentials)).Wait();
                }

                return _Client;
            }
        }

        public ResultCode? LastSignInResultCode
        {
            get
            {
                if (!LastSignInOnline)
                    return ResultCode.Offline;

                return _Client.LastSignInResultCode;
            }
        }

        public Guid UserId { get; private set; }
        public string UserName => _credentials?.UserName;
        public string HostName => _credentials?.HostName;

        public async Task<UserContext> GetUserContext()
        {
            if (DateTime.Now.Subtract(LastSignIn) > new TimeSpan(22, 0, 0))
            {
                await SignIn(_credentials);
            }

            var result = await _Client.GetUserContext();
            // Any result code other than Success yields null rather than an exception.
            return result.Code == ResultCode.Success ? result.Value : null;
        }

        public async Task<bool> IsSignedIn()
        {
            // A false result is rechecked on every call; a true one is reused for up to five
            // minutes after the check that produced it.
            if (!LastIsSessionValid || DateTime.Now.Subtract(LastSessionValid) > new TimeSpan(0, 5, 0))
            {
                var valid = await _Client.IsSessionValid();
                LastIsSessionValid = valid;
                LastSessionValid = DateTime.Now;
            }

            return LastIsSessionValid;
        }

        public async Task<bool> SignIn(Credentials credentials = null)
        {
            // A null argument reuses the stored credentials; a non-null one replaces them even if
            // the sign-in then fails.
            if (credentials == null)
            {
                credentials = this._credentials;
            }
            else
            {
                this._credentials = credentials;
            }

            var result = false;
            LastSignInOnline = _nativeSupport.IsOnline;

            // When the device is offline, the client is not contacted and the result is false.
            // LastSignIn then stays unchanged, so the next Client access tries again.
            if (LastSignInOnline)
            {
                result = await _Client.SignIn(credentials);
                if (result)
                {
					TelemetryLogger.Instance?.LogSignIn(_Client.UserName, _Client.UserId, null);
                    LastSignIn = DateTime.Now;
                    UserId = _Client.UserId;
                }
                else
                {
					TelemetryLogger.Instance?.LogError("SignIn.Failed", BuildLogData(_credentials));
				}
            }
            else
            {
				TelemetryLogger.Instance?.LogEvent("Application.SignInFailed.Offline", BuildLogData(_credentials));
			}

			return result;
        }

        public async Task<bool> SignOut()
        {
            await _Client.SignOut();

            TelemetryLogger.Instance?.LogSignOut();

            // Resetting LastSignIn and the cached session forces a fresh check. With the
            // credentials cleared, the Client property throws until SignIn is called with new
            // ones.
            LastSignIn = new DateTime(0);
            _credentials = null;
            UserId = default;
            LastIsSessionValid = false;
            return true;
        }

        public async Task<bool> IsOnlineAndSignedIn(bool attemptSignin = true)
        {
            if (!await _nativeSupport.IsOnlineAsync())
            {
                return false;
            }

            var result = await IsSignedIn();
            // Sign-in is attempted only when the device is online without a valid session; it uses
            // the stored credentials, and its result is returned.
            if (attemptSignin && !result)
            {
                return await SignIn();
            }

            return result;
        }

		private Dictionary<string, string> BuildLogData(Credentials credentials)
		{
			var props = new Dictionary<string, string>();
			props.AddIfNotNullOrEmpty("Username", credentials?.UserName);
			props.AddIfNotNullOrEmpty("Host", credentials?.HostName);
			props.AddIfNotNullOrEmpty("Proxy", credentials?.ProxyUri);

            return props;
		}
    }
}
