/*
 * Provides a JSON-over-HTTP client for the service. Each contract property of PritaToClient
 * returns a dynamic object that turns any one-argument method call into a POST to
 * API.json/{contract}/{method}. The call stamps the request with the client's shared auth info and
 * API version, serializes it with the enum and Uri converters, and deserializes the response type
 * found by naming convention. It then raises SessionUpdated when the server returns a new session,
 * and maps server fault bodies to typed FaultExceptions. Auth settings live on PritaToClient and
 * are read at call time, so they can be changed between calls.
 */
using System;
using System.ServiceModel;
using System.IO;
using System.Net;
using System.Dynamic;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.Faults;
using PritaTo.Client.Common.MessageContracts;
using Newtonsoft.Json.Serialization;

namespace PritaTo.Client.Common.Client {
	/// <summary>
	/// Writes enums and nullable enums as member names. On read, an unparsable or unnamed value
	/// becomes 0 for a plain enum or null for a nullable one, instead of throwing.
	/// </summary>
	public class JsonEnumTypeConverter : JsonConverter {
		public override bool CanConvert(Type objectType) {
			return (GetEnumType(objectType) != null);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
			JsonSerializer serializer) {
			Type enumType = GetEnumType(objectType);
			//if value is not found, return null if nullable, otherwise return 0. Just doing this to avoid errors.
			object result;
			// Enum.Parse matches names case-insensitively but also accepts numeric strings. For
			// example, "7" parses even when no member has the value 7, so the result is checked
			// again below.
			if (!EnumTryParse(enumType, reader.Value.ToString(), true, out result)) {
				if (objectType.IsValueType && enumType == objectType) {
					return 0;
				}

				return null;
			}

			// A value with no matching name formats as digits, such as "7", which parses as a
			// decimal and is treated as undefined. A named value or a flags combination such as
			// "A, B" does not parse, so it is kept.
			if (IsFlagDefined((Enum)result)) {
				return result;
			}

			if (objectType.IsValueType && enumType == objectType) {
				return 0;
			}

			return null;
		}

		/// <summary>
		/// Writes the enum's name text, or a comma-separated list for flags, rather than its
		/// number.
		/// </summary>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
			writer.WriteValue(value.ToString());
		}

		private static bool IsFlagDefined(Enum e) {
			decimal d;
			return !decimal.TryParse(e.ToString(), out d);
		}

		/// <summary>
		/// Unwraps Nullable&lt;T&gt; so that both TEnum and TEnum? are handled. A non-enum type
		/// gives null, which makes CanConvert false.
		/// </summary>
		private Type GetEnumType(Type objectType) {
			Type enumType;
			if (objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(Nullable<>)) {
				enumType = objectType.GetGenericArguments()[0];
			}
			else {
				enumType = objectType;
			}

			if (enumType.IsEnum) {
				return enumType;
			}

			return null;
		}

		/// <summary>
		/// Enum.Parse throws on unknown names; the failure is turned into a false result. The
		/// attribute keeps the debugger from stopping inside this method.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode]
		private static bool EnumTryParse(Type enumType, string value, bool ignoreCase, out object returnValue) {
			try {
				returnValue = Enum.Parse(enumType, value, ignoreCase);
				return true;
			}
			catch {
				returnValue = null;
				return false;
			}
		}
	}

	/// <summary>
	/// Reads and writes Uri values as plain JSON strings. OriginalString keeps the text as given
	/// rather than Uri's normalized form.
	/// </summary>
	public class JsonUriConverter : JsonConverter {
		public override bool CanConvert(Type objectType) {
			return (objectType.Equals(typeof(Uri)));
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
			JsonSerializer serializer) {
			if (reader.TokenType == JsonToken.String) {
				return new Uri((string)reader.Value);
			}
			else if (reader.TokenType == JsonToken.Null) {
				return null;
			}
			else {
				// Numbers, objects and other non-string tokens cannot be turned into a Uri, so
				// they throw.
				throw new InvalidOperationException(
					"Unhandled case for UriConverter. Check to see if this converter has been applied to the wrong serialization type.");
			}
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
			if (value == null) {
				writer.WriteNull();
			}
			else if (value is Uri) {
				writer.WriteValue(((Uri)value).OriginalString);
			}
			else {
				throw new InvalidOperationException("Unhandled case for UriConverter. Check to see if this converter has been applied to the wrong serialization type.");
			}
		}
	}


	public static class JsonWebServiceHelper {
		public static JsonSerializerSettings SerializerSettings {
			get {
				// Builds a new settings object on every read, so no caller can change what another
				// caller gets. Null properties are left out of the output, and JSON members with
				// no matching property are ignored on input.
				return new JsonSerializerSettings {
					Converters = { new JsonEnumTypeConverter(), new JsonUriConverter() },
					DefaultValueHandling = DefaultValueHandling.Include
					,
					NullValueHandling = NullValueHandling.Ignore
					,
					MissingMemberHandling = MissingMemberHandling.Ignore
				};
			}
		}
	}

	public class PritaToClient :IDisposable
	{
		public delegate void UpdateSessionDelegate(object sender, Session newSession);
		/// <summary>
		/// Raised after any call whose response carries a NewSession, passing this client as the
		/// sender.
		/// </summary>
		public event UpdateSessionDelegate SessionUpdated;

		private Uri _serverBaseUrl;
		private AuthInfo _authInfo;
		private DataContracts.Version _apiVersion;
		private string _userAgent;

		public PritaToClient(Uri serverBaseUrl, string username, string clientName)
			: this(serverBaseUrl, new AuthInfo { Username = username }, clientName) {
		}

		public PritaToClient(Uri serverBaseUrl, Session session, string clientName)
			: this(serverBaseUrl, new AuthInfo { Session = session }, clientName) {
		}

		public PritaToClient(Uri serverBaseUrl, AuthInfo authInfo, string clientName) {
			_serverBaseUrl = serverBaseUrl;
			//guarantee ending slash
			if (_serverBaseUrl.ToString().EndsWith("/") == false) {
				_serverBaseUrl = new Uri(_serverBaseUrl.ToString() + "/");
			}
			if (authInfo != null) {
				_authInfo = Cloner.DeepClone(authInfo);
			}

			// Default version stamped on every outgoing request; it can be replaced through
			// ApiVersion.
			_apiVersion = new DataContracts.Version(4, 1, 0, 0);
			_userAgent = clientName;
		}

		public DataContracts.Version ApiVersion {
			get { return _apiVersion; }
			set { _apiVersion = value; }
		}

		public string UserAgent {
			get { return _userAgent; }
			set { _userAgent = value; }
		}

		/// <summary>
		/// Creates the auth info on first use and replaces any earlier password; other auth fields
		/// are left as they were.
		/// </summary>
		public void UsePassword(string password) {
			if (_authInfo == null) {
				_authInfo = new AuthInfo();
			}

			var passAuth = new PasswordAuth();
			passAuth.Password = password;
			_authInfo.Password = passAuth;
		}

		public void UsePhoneVerification(string reference, string code) {
			if (_authInfo == null) {
				_authInfo = new AuthInfo();
			}

			// Replaces any earlier phone verification with this reference and code pair.
			_authInfo.PhoneVerification = new PhoneAuth(){Reference = reference, Code=code};
		}

	  /// <summary>
	  /// Specify Phone Auth (all properties must be set to any session)
	  /// </summary>
	  /// <param name="phoneAuth"></param>
	  public void UsePhoneVerification(PhoneAuth phoneAuth)
	  {
	    if (_authInfo == null)
	    {
	      _authInfo = new AuthInfo();
	    }
	    _authInfo.PhoneVerification = phoneAuth;
	  }

	  public bool? IsPrivateComputer {
			// Returns null when no auth info has been set yet.
			get { return _authInfo?.PrivateComputer; }
			set {
				if (_authInfo == null) {
					_authInfo = new AuthInfo();
				}

				_authInfo.PrivateComputer = value;
			}
		}

		public Uri ServerUrl {
			get { return _serverBaseUrl; }
		}
			
		/// <summary>
		/// A dynamic proxy for one service contract; each method name called on it becomes the last
		/// segment of the URL.
		/// </summary>
		class DynamicServiceClient :DynamicObject {
			private Uri _baseServiceUrl;
			private string _userAgent;
			private string _contractName;
			private PritaToClient _service;

			//set to Formatting.Indented for debugging but it is way slower
			const Formatting _jsonFormatting = Formatting.None;

			public DynamicServiceClient(Uri baseServiceUrl, string userAgent, string contractName, PritaToClient service) {
				_baseServiceUrl = baseServiceUrl;
				_userAgent = userAgent;
				_contractName = contractName;
				_service = service;
			}

			//simplest to implement is define required methods 
			//by overriding this method in DynamicObject.
			public override bool TryInvokeMember(InvokeMemberBinder binder,
				object[] args, out object result) {
				// Zero or more than two arguments are rejected here; the two-argument form also
				// throws, further down.
				if (args.Length == 0 || args.Length > 2) {
					throw new ArgumentException("You must pass in a 1 or 2 arguments.");
				}

				//called when compiler sees a call to V2S with 1 or 2 parameters
				//parameters are passed in as a pretty dynamic array.    
				var url = new Uri(_baseServiceUrl?.ToString() + "API.json/" + _contractName + "/" + binder.Name);
				Type responseType;
				BaseRequest request;

				if (args.Length == 1) {
					//results in : API.json/MethodName
					//only 1 object has been passed in
					//We need to serialize the object to the HTTP request
					//stream, send it off, and await a client response when
					//it is done.	
					request = args[0] as BaseRequest;
					if (request == null) {
						throw new ArgumentException("Request must be derived from BaseRequest.");
					}

					var requestTypeName = request.GetType().FullName;
					if (requestTypeName.EndsWith("Request") == false) {
						throw new ArgumentException("Request type name must end in Request.");
					}

					// Strips the 7-character "Request" suffix and appends "Response". For example,
					// "...UpdateRegistrationRequest" becomes "...UpdateRegistrationResponse",
					// which is looked up in the request's own assembly; passing false returns null
					// instead of throwing.
					string responseTypeName = requestTypeName.Substring(0, requestTypeName.Length - 7) + "Response";
					responseType = request.GetType().Assembly.GetType(responseTypeName, false);
					if (responseType == null) {
						throw new ArgumentException("Request type must have corresponding response type.");
					}
				}
				else {
					//Argument 2 is the expected response type.
					throw new InvalidOperationException("Argument count not implemented.");
				}

				// Overwrites whatever auth info and version the caller set on the request, using
				// the client's values at the time of the call.
				request.AuthInfo = _service._authInfo;
				request.Version = _service._apiVersion;

				//serialize arguments to send with Web request
				string request_json = JsonConvert.SerializeObject(request, _jsonFormatting, JsonWebServiceHelper.SerializerSettings);

				//deserialize results
				var deserialized = (BaseResponse)JsonConvert.DeserializeObject(Post(url, request_json), responseType, JsonWebServiceHelper.SerializerSettings);

				var newSession = deserialized.NewSession;
				// The event fires synchronously on the calling thread, before the response is
				// returned.
				if (newSession != null && _service.SessionUpdated != null) {
					_service.SessionUpdated(_service, newSession);
				}

				result = deserialized;

				return true;
			}

			//Sends HTTP Requests from JSON strings
			private string Post(Uri url, string request) {
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(request);

				// Sets TLS 1.2 for the whole process, on every call.
				System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
				var httpWReq = (HttpWebRequest)HttpWebRequest.Create(url);

				httpWReq.Method = "POST";
				if (!string.IsNullOrEmpty(_userAgent)) {
					string userAgent = _userAgent;
					// Checks only for CR, LF or NUL, but when one is found it removes all control
					// characters from 0x00 to 0x1F, plus DEL.
					if (userAgent.IndexOfAny(new[] { '\r', '\n', '\0'}) >= 0) {
						userAgent = System.Text.RegularExpressions.Regex.Replace(userAgent, @"[\x00-\x1f\x7f]", "");
					}
					httpWReq.UserAgent = userAgent;
				}
				// Uses the length of the UTF-8 byte array, not the string's character count.
				httpWReq.ContentLength = bytes.Length;
				httpWReq.ContentType = "application/json";

				try {
					using (Stream os = httpWReq.GetRequestStream()) {
						os.Write(bytes, 0, bytes.Length); //Push request buffer
					}

					using (var resp = httpWReq.GetResponse()) {
						using (var stream = resp.GetResponseStream()) {
							using (var reader = new StreamReader(stream)) {
								return reader.ReadToEnd();
							}
						}
					}
				}
				catch (System.Net.WebException ex) {
					// An HTTP error status carries a response. Its body is expected to be JSON
					// with a Fault object holding FaultType, Message and Detail.
					var httpWebResponse = (HttpWebResponse)ex.Response;
					if (httpWebResponse != null) {
						try {
							using (var errorStream = httpWebResponse.GetResponseStream()) {
								using (var errorReader = new StreamReader(errorStream)) {
									dynamic responseObj = JsonConvert.DeserializeObject(errorReader.ReadToEnd(), JsonWebServiceHelper.SerializerSettings);
									dynamic fault = responseObj.Fault;
									var faultType = (string)fault.FaultType;
									
									// The untyped Detail is serialized back to JSON so that it can
									// be deserialized into the matching fault class.
									var faultJson = JsonConvert.SerializeObject(fault.Detail, JsonWebServiceHelper.SerializerSettings);
									var faultMessage = (string)fault.Message;
				
									// "Validation", "NotAuthorized" and "License" become typed
									// faults; any other fault type becomes a plain FaultException
									// carrying the server message.
									switch (faultType) {
										case "Validation":
											throw new FaultException<ValidationFault>(JsonConvert.DeserializeObject<ValidationFault>(faultJson, JsonWebServiceHelper.SerializerSettings), faultMessage);
										case "NotAuthorized":
											throw new FaultException<NotAuthorizedFault>(JsonConvert.DeserializeObject<NotAuthorizedFault>(faultJson, JsonWebServiceHelper.SerializerSettings), faultMessage);
										case "License":
											throw new FaultException<LicenseFault>(JsonConvert.DeserializeObject<LicenseFault>(faultJson, JsonWebServiceHelper.SerializerSettings), faultMessage);
										default:
											throw new FaultException(faultMessage);
									}

								}
							}
						}
						catch (FaultException) {
							// Lets the typed faults built above pass through unchanged, instead of
							// being wrapped by the catch below.
							throw;
						}
						catch (Exception readEx) {
							// A body that is not JSON or has no Fault object ends up here. Only
							// the parsing error's message is kept; the server's body is lost.
							throw new CommunicationException(readEx.Message);
						}
					}
					else {
						// With no response, as on a timeout or a name lookup failure, only the
						// transport message is kept.
						throw new CommunicationException(ex.Message);
					}
				}
			}
		}

		public virtual dynamic Messages {
			get {
				// Each read creates a new proxy; it holds no state of its own beyond the contract
				// name.
				var client = new DynamicServiceClient(_serverBaseUrl, _userAgent, "Messages", this);
				return client;
			}
		}
		public virtual dynamic Users {
			get {
				var client = new DynamicServiceClient(_serverBaseUrl, _userAgent, "Users", this);
				return client;
			}
		}
		public virtual dynamic AddressBook
		{
			get {
				var client = new DynamicServiceClient(_serverBaseUrl, _userAgent, "AddressBook", this);
				return client; 
			}
		}

		public virtual dynamic Parties
		{
			get {
				var client = new DynamicServiceClient(_serverBaseUrl, _userAgent, "Parties", this);
				return client;
			}

		}
		public virtual dynamic Downloads {
			get {
				var client = new DynamicServiceClient(_serverBaseUrl, _userAgent, "Downloads", this);
				return client;
			}
		}

		public virtual dynamic Reports {
			get {
				var client = new DynamicServiceClient(_serverBaseUrl, _userAgent, "Reports", this);
				return client;
			}
		}

		public virtual dynamic MessagePolicies {
			get
			{
				var client = new DynamicServiceClient(_serverBaseUrl, _userAgent, "MessagePolicies", this);
				return client;
			}
		}

		public virtual dynamic IdentityProviders
		{
			get
			{
				var client = new DynamicServiceClient(_serverBaseUrl, _userAgent, "IdentityProviders", this);
				return client;
			}
		}

		/// <summary>
		/// Does nothing, because each call opens and disposes its own request and response streams.
		/// </summary>
		public void Abort()
		{
			//NOP
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// Override to provide ClientInfo.
		/// </summary>
		protected virtual ClientInfo GetClientInfo() {
			return null;
		}
	}
}
