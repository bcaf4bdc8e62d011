/*
 * Wires the VPN client's shared services together and keeps the locally persisted Loadable stores
 * in line with the web API. The AppState constructor builds the update manager, notification
 * manager, API client and website links. It then registers hooks that copy each API response into
 * the Details, Account, Secure, Keys and list stores, starts an hourly refresh timer and creates
 * the realtime client. Login and account creation run their requests synchronously and finish in
 * PostLoginSetup. LogOut clears the stored identity and raises LoggedOut. APIClient adds identity
 * headers to every request and signs it with a SHA-256 digest; the request and response classes at
 * the end describe single endpoints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using GetText;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Utilizr;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Rest;
using Utilizr.Validation;
using VPNShared.Configuration;
using VPNShared.Realtime;
using VPNShared.Servers;
using VPNShared.SoftwareUpdate;
using VPNShared.Website;

namespace VPNShared
{
	public class AppState
	{
		/// <summary>
		/// Serialises the AuthenticationError handler. WaitOne(0) does not block, so an error
		/// raised while another thread holds the mutex is dropped rather than causing a second
		/// logout.
		/// </summary>
		private Mutex _authMutex = new Mutex();

		/// <summary>
		/// Held in a field so the timer stays referenced for the life of AppState.
		/// </summary>
		private Timer _apiTimer;

	    /// <summary>
	    /// The order matters: logging is configured first so later steps can log, and APIClient
	    /// must exist before SetupApiHooks and the favourite handlers use it. The initial fetch
	    /// runs before the timer, whose due time and period are both 3600000 ms (one hour).
	    /// RTMClient stays null until the last call, so nothing reachable from the constructor may
	    /// touch it earlier.
	    /// </summary>
	    public AppState(IVPNController vpnController, IUpdateHandler updateHandler, Version applicationVersion)
        {
            Log.BasicConfigure(Path.Combine(AppInfo.LogDirectory, "main.log"), LoggingLevel.Info);

            ApplicationVersion = applicationVersion;
	        UpdateManager = new UpdateManager(this, updateHandler);

	        VPNController = vpnController;
            NotificationManager = new NotificationManager(this);
            APIClient = new APIClient();
		    WebsiteLinks = new Links(this);

            SetupApiHooks();
            // Local favourite changes are sent to the server as fire-and-forget PUT and DELETE
            // requests keyed by the city name.
            Loadable<Favourites>.Instance.CityAdded += (sender, server) =>
            {
                APIClient.BeginExecuteRequest(new PutFavouriteRequest() {name = server.City});
		    };

            Loadable<Favourites>.Instance.CityRemoved += (sender, server) =>
            {
                APIClient.BeginExecuteRequest(new DeleteFavouriteRequest() { name = server.City });
            };

            // Every Connected event records the server in Recents; the error argument is not
            // consulted here.
            VPNController.Connected += (sender, server, error) =>
            {
                Loadable<Recents>.Instance.Add(server);
            };

            FetchApiCallForSchedule();
            // Runs on a thread-pool thread every hour. Because FetchApiCallForSchedule returns at
            // once when logged out, the timer can keep ticking across logout and login.
            _apiTimer = new Timer(o =>
            {
                FetchApiCallForSchedule();
            }, null, 3600000, 3600000);

            SetupRTMCLient();
	    }

        public RTMClient RTMClient { get; set; }

	    /// <summary>
	    /// Maps realtime messages to API refetches. The responses come back through the hooks in
	    /// SetupApiHooks, so the stores update without further code here.
	    /// </summary>
	    private void SetupRTMCLient()
	    {
	        RTMClient = new RTMClient(this);
	        RTMClient.RefreshAccount += message =>
	        {
	            APIClient.BeginExecuteRequest(new GetAccountRequest());
	            APIClient.BeginExecuteRequest(new GetServerRequest());
	        };

            RTMClient.RefreshServerList += message =>
            {
                APIClient.BeginExecuteRequest(new GetServerRequest());
            };

            RTMClient.FavouriteAdded += message =>
            {
                Log.Info("APPSTATE", "favourite event not implemented");
            };

            RTMClient.FavouriteRemoved += message =>
            {
                Log.Info("APPSTATE", "favourite event not implemented");
            };
	    }

	    /// <summary>
	    /// Starts every request without waiting for any of them; the registered hooks store the
	    /// results. The SSO check compares Unix-second expiry with now plus one hour. For example,
	    /// with a ttl of 5400 s, one hourly tick later 30 minutes remain, which is below one hour,
	    /// so AutoLoginRequest renews it. An expiry of 0, as left by LogOut, always triggers
	    /// renewal.
	    /// </summary>
	    private void FetchApiCallForSchedule()
	    {
	        if (!IsLoggedIn) return;

	        APIClient.BeginExecuteRequest(new GetAccountRequest());
	        APIClient.BeginExecuteRequest(new GetServerRequest());
	        APIClient.BeginExecuteRequest(new GetFavouriteRequest());
	        APIClient.BeginExecuteRequest(new GetSecretRequest());
	        APIClient.BeginExecuteRequest(new GetQuickConnectRequest());

            if (Loadable<Secure>.Instance.SSOExpiryTimestamp.ToDateTime(DateTimeKind.Utc) < DateTime.UtcNow.Add(TimeSpan.FromHours(1)))
                APIClient.BeginExecuteRequest(new AutoLoginRequest());
	    }

	    private void SetupApiHooks()
	    {
		    // Runs for every response of every request type, so each response object must
		    // implement IBaseResponse or the cast throws.
		    APIClient.ResponseRecieved += (response, requestType) =>
		    {
			    var general = (IBaseResponse)response;
			    IData idata = general.idata;

			    // If we aren't logged in we probably haven't got the right username/email headers, so one we're logged in we should get a response from this request that has the right data.
			    if (!IsLoggedIn)
				    return;

			    // Responses to these two requests do not update the account data.
			    if (requestType == typeof(GetAccountChallengeRequest) || requestType == typeof(GetVersionRequest))
				    return;

			    if (idata.account == null)
			    {
				    Log.Info("API_HOOK", "Recieved null account data in api hook from request type {0}", requestType.Name);
				    return;
			    }

			    // The old plan code is read before it is overwritten. A plan change reruns the
			    // full scheduled fetch. Those responses pass through this hook again, but the
			    // codes then match, so the refetch does not repeat.
			    var refetchLists = Loadable<Account>.Instance.PlanCode != idata.plan.planCode;

			    Loadable<Details>.Instance.Name = idata.account.name;
			    Loadable<Details>.Instance.EmailAddress = idata.account.email;
			    Loadable<Details>.Instance.Username = idata.account.username;
			    Loadable<Details>.Instance.Id = idata.account.id;
			    Loadable<Details>.SaveInstance();

			    Loadable<Account>.Instance.PlanName = idata.plan.name;
			    Loadable<Account>.Instance.PlanCode = idata.plan.planCode;
			    Loadable<Account>.Instance.DiscountPercentage = idata.plan.discountPercentage;
			    Loadable<Account>.Instance.PlanExpires = idata.plan.expiry;
			    Loadable<Account>.SaveInstance();
			    // Raised only after both Details and Account have been saved.
			    OnAccountDataUpdated();

			    if (refetchLists)
			    {
				    FetchApiCallForSchedule();
			    }
		    };

            // Each typed hook fires only for its own request and response pair, and replaces the
            // matching store's contents.
            APIClient.AddCustomRequestCompleteHook(new PostRequestHook<GetFavouriteRequest, BaseResponse<GetFavouritesResponse>>((request, response) =>
            {
                Loadable<Favourites>.Instance.Update(response.Result.cities.ToArray());
            }));

            APIClient.AddCustomRequestCompleteHook(new PostRequestHook<GetServerRequest, BaseResponse<GetServerResponse>>((request, response) =>
            {
                Loadable<ServerList>.Instance.Update(response.Result.ToArray());
            }));

            APIClient.AddCustomRequestCompleteHook(new PostRequestHook<GetQuickConnectRequest, BaseResponse<GetQuickConnectResponse>>((request, response) =>
            {
                // Only the city of each quick-connect entry is kept.
                Loadable<QuickConnects>.Instance.Update(response.Result.ConvertAll(i => i.City).ToArray());
            }));

			// AuthRequest.PostProcessing puts the token on the client; this hook persists it and
			// the account identity so they survive a restart.
			APIClient.AddCustomRequestCompleteHook(new PostRequestHook<AuthRequest, BaseResponse<AuthResponse>>((request, response) =>
			{
				Loadable<Secure>.Instance.Token(response.Result.token);
				Loadable<Secure>.SaveInstance();
				Loadable<Details>.Instance.Username = response.data.account.username;
				Loadable<Details>.Instance.EmailAddress = response.data.account.email;
				Loadable<Details>.Instance.Id = response.data.account.id;
				Loadable<Details>.SaveInstance();
			}));

			// The username comes from Result, while email and id come from the account block in
			// response.data.
			APIClient.AddCustomRequestCompleteHook(new PostRequestHook<CreateAccountRequest, BaseResponse<CreateAccountResponse>>((request, response) =>
			{
				Loadable<Secure>.Instance.Token(response.Result.authToken);
				Loadable<Secure>.SaveInstance();
				Loadable<Details>.Instance.Username = response.Result.username;
				Loadable<Details>.Instance.EmailAddress = response.data.account.email;
				Loadable<Details>.Instance.Id = response.data.account.id;
				Loadable<Details>.SaveInstance();
			}));

			APIClient.AddCustomRequestCompleteHook(new PostRequestHook<AutoLoginRequest, BaseResponse<AutoLoginResponse>>((request, response) =>
			{
				Loadable<Secure>.Instance.SSOQueryParam = response.Result.urlQuery;
                Loadable<Secure>.Instance.SSOToken(response.Result.token);
                // Expiry is stored as absolute Unix seconds: at now = 1000 with ttl = 3600 it
                // becomes 4600. FetchApiCallForSchedule reads it back.
                Loadable<Secure>.Instance.SSOExpiryTimestamp = DateTime.UtcNow.ToUnixTimestamp(DateTimeKind.Utc) + response.Result.ttl;
                Loadable<Secure>.SaveInstance();
			}));

			// The single secret is stored as all three pre-shared keys.
			APIClient.AddCustomRequestCompleteHook(new PostRequestHook<GetSecretRequest, BaseResponse<GetSecretResponse>>((request, response) =>
			{
				Loadable<Keys>.Instance.CiscoPresharedKey = response.Result.secret;
				Loadable<Keys>.Instance.L2TPPresharedKey = response.Result.secret;
				Loadable<Keys>.Instance.IKEv2PresharedKey = response.Result.secret;
				Loadable<Keys>.Instance.Certificate = response.Result.cert;
				Loadable<Keys>.SaveInstance();
			}));

			APIClient.AddCustomRequestCompleteHook(new PostRequestHook<GetPushTokenRequest, BaseResponse<GetPushTokenResponse>>((request, response) =>
			{
				Loadable<Secure>.Instance.PushToken(response.Result.authToken);
				// Adds remainingTtl seconds to now before converting, which gives the same
				// absolute-seconds form as the SSO expiry.
				Loadable<Secure>.Instance.PushTokenExpiryTimestamp = DateTime.UtcNow.AddSeconds(response.Result.remainingTtl).ToUnixTimestamp(DateTimeKind.Utc);
				Loadable<Secure>.Instance.PushChannel = response.Result.channelName;
				Loadable<Secure>.SaveInstance();
			}));

			// Logs out with userAction false, so the VPN is not disconnected and LoggedOut carries
			// the API error message. The check on IsLoggedIn makes repeated errors after logout do
			// nothing.
			APIClient.AuthenticationError += (sender, args) =>
			{
				if (!_authMutex.WaitOne(0))
					return;

				try
				{
					if (IsLoggedIn)
						LogOut(false, args.Message);
				}
				finally
				{
					_authMutex.ReleaseMutex();
				}
			};
		}

		public event EventHandler AccountDataUpdated;
		public event EventHandler<LogoutEventArgs> LoggedOut;

		public IVPNController VPNController { get; private set; }
		public NotificationManager NotificationManager { get; private set; }
		public Links WebsiteLinks { get; private set; }
		public APIClient APIClient { get; private set; }
		public Version ApplicationVersion { get; private set; }
		public UpdateManager UpdateManager { get; private set; }

		/// <summary>
		/// True only when both the username and the encrypted token are non-empty; LogOut clears
		/// both.
		/// </summary>
		public bool IsLoggedIn 
		{ 
			get 
			{ 
				return !StringEx.IsNullOrEmpty(Loadable<Details>.Instance.Username) && !StringEx.IsNullOrEmpty(Loadable<Secure>.Instance.EncryptedToken); 
			} 
		}

		/// <summary>
		/// Runs Login on AsyncHelper and should be paired with EndLoginAsync.
		/// </summary>
		public IAsyncResult LoginAsync(string email, string pwd, AsyncCallback callback = null)
		{
			return AsyncHelper.BeginExecute(() =>
			{
				Login(email, pwd);
			}, callback);
		}

		public void EndLoginAsync(IAsyncResult result)
		{
			AsyncHelper.EndExecute(result);
		}
		
		/// <summary>
		/// The email and password are persisted before the request is sent. The AuthRequest runs
		/// synchronously; its PostProcessing and the AuthRequest hook store the token and identity.
		/// If EndExecute throws, PostLoginSetup is skipped and the saved email and password remain.
		/// </summary>
		public void Login(string email, string pwd)
		{
			APIClient.EmailAddress = email;
			Loadable<Details>.Instance.EmailAddress = email;
			Loadable<Details>.SaveInstance();

			Loadable<Secure>.Instance.Pwd(pwd);
			Loadable<Secure>.SaveInstance();

			APIClient.EmailAddress = email;
			var authRequest = new AuthRequest { password = pwd };
			var auth = authRequest.EndExecute(authRequest.Execute(APIClient));
			PostLoginSetup();
		}

        /// <summary>
        /// Runs ChangePassword on AsyncHelper and should be paired with EndChangePasswordAsync.
        /// </summary>
        public IAsyncResult ChangePasswordAsync(string newPassword, AsyncCallback callback)
        {
            return AsyncHelper.BeginExecute(() =>
            {
                ChangePassword(newPassword);
            }, callback);
        }

        public void EndChangePasswordAsync(IAsyncResult result)
        {
            AsyncHelper.EndExecute(result);
        }

        /// <summary>
        /// The new password is stored, and success is shown, only when the status code is 200; any
        /// other code leaves the stored password as it was and shows nothing. Exceptions show a
        /// notification and are rethrown to the caller.
        /// </summary>
        public void ChangePassword(string newPassword)
        {
            try
            {
                var resp = APIClient.ExecuteRequest(new ChangePasswordRequest { password = newPassword });
                if (resp.meta.statusCode == 200)
                {
                    Loadable<Secure>.Instance.Pwd(newPassword);
                    Loadable<Secure>.SaveInstance();
                    NotificationManager.ShowAdHocNotification(L._("Your password has been updated successfully."), IconHint.Info);
                }
            }
            catch (Exception e)
            {
                NotificationManager.ShowAdHocNotification(L._("Failed to change password") + Environment.NewLine + e.Message, IconHint.ApiError);
                throw;
            }
        }

		/// <summary>
		/// Only a user-initiated logout asks for a VPN disconnect, and it does not wait for it. The
		/// client token is set to an empty secure string, not null, and the username and email
		/// headers are dropped. Details.EmailAddress is not cleared, while the expiry values are
		/// set to 0.
		/// </summary>
		public void LogOut(bool userAction, string errorMessage = null)
		{
			if (userAction)
			{
				VPNController.DisconnectAsync();
			}

            APIClient.EmailAddress = null;
            APIClient.Username = null;
            APIClient.Token = string.Empty.ToSecureString();

			Loadable<Details>.Instance.Id = null;
            Loadable<Details>.Instance.Name = null;
            Loadable<Details>.Instance.Username = null;
            Loadable<Details>.SaveInstance();
            
            Loadable<Secure>.Instance.PasswordSecure = null;
			Loadable<Secure>.Instance.EncryptedToken = null;
			Loadable<Secure>.Instance.EncryptedSSOToken = null;
            Loadable<Secure>.Instance.SSOExpiryTimestamp = 0;
			Loadable<Secure>.Instance.EncryptedPushToken = null;
            Loadable<Secure>.Instance.PushTokenExpiryTimestamp = 0;
			Loadable<Secure>.Instance.PushChannel = null;
            Loadable<Secure>.SaveInstance();

			OnLoggedOut(userAction ? LogoutEventArgs.UserAction() : LogoutEventArgs.APIError(errorMessage));
		}

		/// <summary>
		/// Runs CreateAccount on AsyncHelper and should be paired with EndCreateAccount.
		/// </summary>
		public IAsyncResult CreateAccountAsync(string name, string email, string pwd, AsyncCallback callback = null)
		{
			return AsyncHelper.BeginExecute(() =>
			{
				CreateAccount(name, email, pwd);
			}, callback);
		}

		public void EndCreateAccount(IAsyncResult result)
		{
			AsyncHelper.EndExecute(result);
		}

		/// <summary>
		/// A challenge token must be fetched before the create request. A 409 status, surfaced
		/// through ApiException by APIClient.ExecuteRequest, falls back to logging in with the same
		/// credentials. Login runs PostLoginSetup itself, hence the early return.
		/// </summary>
		public void CreateAccount(string name, string email, string pwd)
		{
			APIClient.EmailAddress = email;
			Loadable<Details>.Instance.Name = name;
			Loadable<Details>.Instance.EmailAddress = email;

			Loadable<Secure>.Instance.Pwd(pwd);

			Loadable<Details>.Instance.Save(string.Empty);
			Loadable<Secure>.Instance.Save(string.Empty);

			var genChallengeResponse = APIClient.ExecuteRequest(new GetAccountChallengeRequest());
			var createAccountRequest = new CreateAccountRequest
			{
				name = name,
				challengeToken = genChallengeResponse.Result.challengeToken,
				email = email,
				password = pwd,
				language = Thread.CurrentThread.CurrentCulture.IetfLanguageTag,
			};

			try
			{
				APIClient.ExecuteRequest(createAccountRequest);
			}
			catch (ApiException e)
			{
				if (e.StatusCode == 409)
				{
					Login(email, pwd);
					return;
				}
				throw;
			}

			PostLoginSetup();
		}

		/// <summary>
		/// The server list is fetched synchronously first. Favourites, quick connects and secrets
		/// then run concurrently and are waited on together; their failures are only logged, so
		/// login still completes and the realtime connection is attempted.
		/// </summary>
		private void PostLoginSetup()
		{
			APIClient.EmailAddress = Loadable<Details>.Instance.EmailAddress;

            APIClient.ExecuteRequest(new GetServerRequest());
		    var asyncResults = new[] { new GetFavouriteRequest().Execute(APIClient), new GetQuickConnectRequest().Execute(APIClient), new GetSecretRequest().Execute(APIClient) };

            try
            {
                AsyncHelper.WaitComplete(asyncResults);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            RTMClient.StartConnectionIfValid();
		}

		protected virtual void OnAccountDataUpdated()
		{
			if (AccountDataUpdated == null) return;
			AccountDataUpdated(this, new EventArgs());
		}

		/// <summary>
		/// Copies the delegate to a local before the null check.
		/// </summary>
		protected virtual void OnLoggedOut(LogoutEventArgs args)
		{
			var eventHandler = LoggedOut;
			if (eventHandler == null) return;
			eventHandler(this, args);
		}
	}

    /// <summary>
    /// The parameterless constructor reads the identity, service URL, token and hardware id from
    /// the persisted stores.
    /// </summary>
    public class APIClient : RestClient
    {
        private const string API_VERSION = "v1";
        private string _serviceUrl;

        public APIClient(string username, string serviceUrl, string email, System.Security.SecureString token, string hardwareId) : base(new JsonRestSerializer())
        {
            Username = username;
            ServiceUrl = serviceUrl;
            Token = token;
            EmailAddress = email;
            HardwareId = hardwareId;
        }

        public APIClient() : base(new JsonRestSerializer())
        {
            Username = Loadable<Details>.Instance.Username;
            ServiceUrl = Loadable<Config>.Instance.ApiServiceUrl;
            EmailAddress = Loadable<Details>.Instance.EmailAddress;
            Token = Loadable<Secure>.Instance.Token();
            HardwareId = Loadable<Details>.Instance.GetHardwareId();
        }

        public string Username { get; set; }
        public string EmailAddress { get; set; }
        public SecureString Token { get; set; }
        public string HardwareId { get; set; }

        /// <summary>
        /// Appends the API version to the stored base: a base of X reads back as X/v1, and an unset
        /// base gives /v1.
        /// </summary>
        public override string ServiceUrl
        {
            get
            {
                return string.Format("{0}/{1}", _serviceUrl, API_VERSION);
            }

            set
            {
                _serviceUrl = value;
            }
        }

        /// <summary>
        /// Turns RestRequestException into ApiException with the same status code, which
        /// CreateAccount relies on to detect 409.
        /// </summary>
        public override TResponse ExecuteRequest<TResponse>(AbstractRequest<TResponse> request)
        {
            try { return base.ExecuteRequest(request); }
            catch (RestRequestException e) { throw new ApiException(e.StatusCode, e.Message); }
        }

        /// <summary>
        /// One timestamp value goes into both X-Time and the MAC. The username and email headers
        /// are omitted when empty, as after LogOut. Any failure is logged and rethrown, so the
        /// request is not sent.
        /// </summary>
        public override void AddRequestHeaders<TResponse>(System.Net.HttpWebRequest request, string postData, AbstractRequest<TResponse> requestObj)
        {
            try
            {
                int utcTimestamp = DateTime.UtcNow.ToUnixTimestamp(DateTimeKind.Utc);

                if (Username.IsNotNullOrEmpty())
                    request.Headers["X-Username"] = Username;

                if (EmailAddress.IsNotNullOrEmpty())
                    request.Headers["X-Email"] = EmailAddress;

                request.Headers["X-Time"] = utcTimestamp.ToString();
                request.Headers["X-Platform"] = Platform.IsWindows ? "windows" : Platform.IsMac ? "mac" : "linux";
                request.Headers["X-ClientId"] = HardwareId;

                request.Headers["X-Token"] = GenerateMac(utcTimestamp, postData, requestObj);
            }
            catch (Exception e)
            {
                Log.Exception("API", e, "Error adding headers to request");
                throw;
            }
        }

        /// <summary>
        /// Hashes the string token:/v1/endpoint:body:time with SHA-256. For example, an empty
        /// token, endpoint account, empty body and time 100 give :/v1/account::100.
        /// </summary>
        private string GenerateMac<TResponse>(int requestTime, string postData, AbstractRequest<TResponse> request)
        {
            string token = Token.ToUnsecureString();
            string mac_data = string.Format("{0}:/{1}/{2}:{3}:{4}",
                                            token,
                                            API_VERSION,
                                            request.Endpoint,
                                            postData,
                                            requestTime);

            token = "none";
            return mac_data.HashSHA256();
        }
    }
    /// <summary>
    /// GET on the account endpoint; its response feeds the general ResponseRecieved hook like any
    /// other.
    /// </summary>
    public class GetAccountRequest : AbstractRequest<BaseResponse<GetAccountResponse>>
    {
        public override string Endpoint
        {
            get { return "account"; }
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.GET; }
        }
    }

    public class GetAccountResponse
    {
        public enum AccountStatus
        {
            active = 1,
            pendingSetup = 2
        }

        public string id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string username { get; set; }
        public string throughput { get; set; }

        /// <summary>
        /// Reads and writes status as its name, such as active, rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public AccountStatus status { get; set; }
    }
    public class AuthRequest : AbstractRequest<BaseResponse<AuthResponse>>
    {
        public string password { get; set; }

        public override string Endpoint
        {
            get { return "auth"; }
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.POST; }
        }

        /// <summary>
        /// Updates the client in place so that every later request carries the new token, username
        /// and email in its headers and MAC.
        /// </summary>
        protected override void PostProcessing(BaseResponse<AuthResponse> response)
        {
            APIClient c = (APIClient)RestClient;
            c.Token = response.Result.token.ToSecureString();
            c.Username = response.data.account.username;
            c.EmailAddress = response.data.account.email;
        }
        
        /// <summary>
        /// Serialises a copy to a dictionary and masks only the logged copy's password; the request
        /// object keeps the real value.
        /// </summary>
        protected override object GetObjectForRequestLogging()
        {
            string objAsJson = JsonConvert.SerializeObject(this);
            Dictionary<string, object> obj = JsonConvert.DeserializeObject<Dictionary<string, object>>(objAsJson);
            obj["password"] = "#####";
            return obj;
        }

        /// <summary>
        /// Overwrites the token on the response object it is given and returns that same object.
        /// </summary>
        protected override BaseResponse<AuthResponse> GetObjectForResponseLogging(BaseResponse<AuthResponse> response)
        {
            response.Result.token = "#####";
            return response;
        }
    }
    public class AuthResponse
    {
        public string token { get; set; }
    }
    public class GetFavouriteRequest : AbstractRequest<BaseResponse<GetFavouritesResponse>>
    {
        public override string Endpoint
        {
            get { return "favourite"; }
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.GET; }
        }
    }

    /// <summary>
    /// The hook converts this list to an array and passes it to Favourites.Update.
    /// </summary>
    public class GetFavouritesResponse
    {
        public List<string> cities { get; set; }
    }
}
