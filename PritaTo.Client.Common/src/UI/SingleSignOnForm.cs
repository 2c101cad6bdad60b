using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Web.WebView2.Core;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.OAuth2Client;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.MessageContracts;

namespace PritaTo.Client.Common.UI
{
    public partial class SingleSignOnForm : BaseForm
    {
        private const int ADDRESS_BAR_PADDING = 3;
        private const int IS_WORKING_FALSE_DELAY = 850;
        
        private bool _prepared;
        private bool _isWorking;
        private Stopwatch _isWorkingFalseStopwatch;
        private string _antiForgeryEntropy;
        private LoginManager _loginManager;
        private DateTime _initialShowTime = DateTime.MinValue;
        
        public SingleSignOnForm(LoginManager loginManager)
        {
            _loginManager = loginManager;
            
            InitializeComponent();
            
            this.DialogResult = DialogResult.Cancel;
        }

        public IdentityProvider IdentityProvider { get; set; }
        public string ServiceUrl { get; set; }
        public string Username { get; set; }
        public string PickupID { get; set; }
        
        public bool UseImplicitLogin { get; set; }
        public bool UseExplicitLogin { get; set; }
        public bool ForceAuth { get; set; }

        public Exception PrepareFailure { get; private set; }

        public bool IsWorking
        {
            get
            {
                // The stopwatch keeps IsWorking true for IS_WORKING_FALSE_DELAY (850 ms) after
                // HideSpinner, so a navigation that ends and is followed by a quick redirect does
                // not read as idle in between.
                if (_isWorkingFalseStopwatch != null && _isWorkingFalseStopwatch.IsRunning
                    && _isWorkingFalseStopwatch.ElapsedMilliseconds < IS_WORKING_FALSE_DELAY)
                {
                    return true;
                }

                return _isWorking;
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            DrawAddressBarBackground(e);
        }

        private void DrawAddressBarBackground(PaintEventArgs e)
        {
            // draw background rectangle with border
            // around the lock button and the address box
            int left = btnSSL.Left - ADDRESS_BAR_PADDING;
            int top = btnSSL.Top - ADDRESS_BAR_PADDING;
            // The rectangle spans from the lock button to the end of the box, padded 3 px on each
            // side, and its height comes from the button.
            int right = txtURL.Right + ADDRESS_BAR_PADDING;
            int bottom = btnSSL.Bottom + ADDRESS_BAR_PADDING;
            Rectangle rct = new Rectangle(left, top, right - left, bottom - top);

            Brush backBrush = new SolidBrush(txtURL.BackColor);
            e.Graphics.FillRectangle(backBrush, rct);

            Pen borderPen = new System.Drawing.Pen(SystemColors.ControlDark, 1);
            e.Graphics.DrawRectangle(borderPen, rct);
        }

        private void SingleSignOnForm_Load(object sender, EventArgs e)
        {
            Prepare();
        }

        protected override void SetVisibleCore(bool value)
        {
            if (this.UseImplicitLogin)
            {
                // keep forcing this form offscreen until after prepare is complete
                if (value && this._initialShowTime == DateTime.MinValue)
                {
                    this._initialShowTime = DateTime.Now;
                    this.Left = -10000;
                }                
            }
            else if (value)
            {
                // An explicit sign-in is positioned on every show, before the base call makes it
                // visible.
                this.PositionWithOwnerVisible();
            }

            base.SetVisibleCore(value);

        }

        private void PositionWithOwnerVisible()
        {
            // position per form's start position
            // if CenterScreen, presume that's wanted
            if (StartPosition == FormStartPosition.CenterScreen)
            {
                CenterToScreen();
                return;
            }

            // otherwise, position above owner form (except for LoginForm)
            Form owner = Owner;
            // A LoginForm owner is skipped so the window centres over the form that owns the
            // LoginForm.
            if (owner != null && owner is LoginForm)
            {
                owner = owner.Owner;
            }

            if (owner != null)
            {
                // The 70 is passed as it is to CenterToFormEnsuringVisible.
                CenterToFormEnsuringVisible(owner, 70);
                return;
            }

            // last resort
            CenterToParent();
        }

        protected override bool ShowWithoutActivation
        {
            get
            {
                if (this.UseImplicitLogin)
                {
                    // Implicit sign-in must not take focus from the user's current window.
                    return true;  // show it in the background
                }

                return false;
            }
        }

        private async void Prepare()
        {
            // Load can fire more than once; the flag is set only after navigation begins, so a
            // failed start is not marked as prepared.
            if (_prepared)
            {
                return;
            }

            if (IdentityProvider == null)
            {
                // Nothing is built without a provider, because its ID is sent as the IdP hint.
                throw new InvalidOperationException("Must set IdentityProvider before showing the form.");
            }

            // personalize window title with product name
            Text = string.Format(Text, Branding.Current.ProductNameShort);

            // personalize instruction with username
            lblInstructions.Text = string.Format(lblInstructions.Text, Username);

            // ensure initial padding and positioning
            UpdateLayout();

            // start hourglass
            ShowSpinner();
            txtURL.Text = "";

            // generate anti-forgery code for "state" parameter of OAuth2 anti-CSRF
            OAuth2ClientAntiForgeryHelper antiForgeryHelper = new OAuth2ClientAntiForgeryHelper();
            // Entropy is kept in a field and only its hash goes out as state, so the raw value
            // never leaves the client.
            antiForgeryHelper.Generate(null);

            // keep for use later in verification step
            _antiForgeryEntropy = antiForgeryHelper.Entropy;

            // create OAuth2 authorization request
            OAuth2ClientAuthorizationRequest authRequest = new OAuth2ClientAuthorizationRequest();

            // a. tell our token service where to go for authorization
            authRequest.AuthorizeEndpointUrl = ServiceUrl.TrimEnd('/') + OAuth2PritaToCoreConstants.AuthorizationRequestEndpointPath;
            
            // b. identify our client to that authorization endpoint
            authRequest.ClientID = OAuth2ClientConstants.ClientID;

            // c. identify this flow as authorization code OAuth2 flow (a.k.a. web server flow)
            authRequest.ResponseType = OAuth2ResponseType.Code;

            // d. pass anti-CSRF helper "state" value to authorization endpoint so we can verify it on our response redirect URI
            authRequest.State = antiForgeryHelper.Hash;

            // e. identify the scopes we want to access (besides basic access, which is implied)
            string[] scopes = new string[] { "all" };
            // Basic access is implied, so "all" is the only scope requested.
            scopes.ToList().ForEach(s => authRequest.Scope.Add(s));

            // f. pass our custom pritato-defined OAuth2 extension parameters identifying the IdP
            // and passing a pickup ID if we have one
            authRequest.ExtraParameters.Add("pritato_idp_hint", IdentityProvider.ID);
            authRequest.ExtraParameters.Add("pritato_user_agent", PritaToClientWrapper.ClientUserAgent);

            // Optional parameters are added only when set, so an empty pickup ID or username is
            // not sent.
            if (!string.IsNullOrEmpty(PickupID))
            {
                authRequest.ExtraParameters.Add("pritato_pickupid", PickupID);
            }

            if (UseExplicitLogin)
            {
                authRequest.ExtraParameters.Add("pritato_explicit_login", "true");
            }

            if (ForceAuth)
            {
                authRequest.ExtraParameters.Add("pritato_force_auth", "true");
            }

            // g. for IdPs that support it, pass our standard OAuth2 OIDC hint extension parameter identifying the username
            if (!string.IsNullOrEmpty(Username))
            {
                authRequest.ExtraParameters.Add("login_hint", Username);
            }

            // get redirect URL based on all these values
            string authUrl = authRequest.GetAuthorizationRedirectUrl();
            
            // navigate to it
            Trace.Write("Sign-in: requesting " + authUrl);
            
            try
            {
                // The environment must exist before EnsureCoreWebView2Async; events are attached
                // before Navigate so the first navigation is seen.
                var env = await WebView2Helper.GetEnvironmentAsync();                
                await webBrowser.EnsureCoreWebView2Async(env);
                webBrowser.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;
                webBrowser.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
                webBrowser.CoreWebView2.SourceChanged += CoreWebView2_SourceChanged;
                webBrowser.CoreWebView2.Navigate(authUrl);

                this._prepared = true;
            }
            catch (Exception ex)
            {
                // On failure the form closes with no OK result, and the caller can read
                // PrepareFailure; only the visible form puts an error in the address bar.
                string browserKind = UseImplicitLogin ? "background" : "visible";

                Trace.Write("Sign-in: the " + browserKind + " sign-in browser failed to start in " + WebView2Helper.GetUserDataFolder() + ".");

                ErrorHandling.Log(ex, false);

                HideSpinner();

                this.PrepareFailure = ex;

                if (!UseImplicitLogin)
                {
                    txtURL.Text = "Error initializing browser";
                    // Cancel is set again so the visible form reports that sign-in did not happen.
                    DialogResult = DialogResult.Cancel;
                }

                Close();
            }
        }

        private void CoreWebView2_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
            if (webBrowser.Source != null)
            {
                string currentSource = webBrowser.Source.OriginalString;
                txtURL.Text = currentSource;
                // Only the scheme decides which lock icon shows; the certificate is not checked
                // here.
                if (currentSource.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    // Display SSL Locked icon
                    btnSSL.Image = Resources.SSL;
                    txtURL.BackColor = SystemColors.Control;
                    txtURL.ForeColor = ColorTranslator.FromHtml("#74736f");
                }
                else
                {
                    // Display SSL Unlocked icon            
                    btnSSL.Image = Resources.SSLInsecure;
                    txtURL.BackColor = SystemColors.Control;
                    txtURL.ForeColor = ColorTranslator.FromHtml("#800000");
                }
            }
        }

        private bool ProcessAuthorizationGrantUrl(string url)
        {
            if (IsAuthorizationGrantUrl(url))
            {
                try
                {
                    // parse authorization response
                    OAuth2ClientAuthorizationResponse authResponse = new OAuth2ClientAuthorizationResponse(url);

                    // verify anti-forgery code matches (otherwise, redirect may have been faked)
                    OAuth2ClientAntiForgeryHelper antiForgeryHelper = new OAuth2ClientAntiForgeryHelper();
                    // The state must match the entropy from Prepare; a redirect that did not come
                    // from this form's own request fails here and no token is exchanged.
                    bool valid = antiForgeryHelper.IsValid(_antiForgeryEntropy, authResponse.State, null);
                    if (!valid)
                    {
                        throw new OAuth2ClientException("Invalid OAuth2 state returned.");
                    }

                    // clear entropy so can't be reused
                    _antiForgeryEntropy = null;

                    // create token request
                    OAuth2ClientTokenRequest tokenRequest = new OAuth2ClientTokenRequest();

                    // a. tell our token service where to go for the token
                    tokenRequest.TokenEndpointUrl = ServiceUrl.TrimEnd('/') + OAuth2PritaToCoreConstants.TokenRequestEndpointPath;

                    // b. identify our client
                    tokenRequest.ClientID = OAuth2ClientConstants.ClientID;

                    // c. request the access token, passing along the grant we got from the authorization endpoint to the token endpoint
                    OAuth2ClientTokenResponse tokenResponse = tokenRequest.ExchangeGrantForAccessToken(authResponse.Code);

                    // use the access token as the session ticket
                    Session result = new Session()
                    {
                        Ticket = Encoding.ASCII.GetBytes(tokenResponse.AccessToken)
                    };

                    // The new session ticket is the ASCII bytes of the access token; a successful
                    // registration call shows the token works before the result is OK.
                    using (PritaToClientWrapper client = new PritaToClientWrapper(new Uri(this.ServiceUrl), result, true))
                    {
                        // update local database with name of authenticated user
                        GetRegistrationResponse registration = client.Users.GetRegistration(new GetRegistrationRequest()
                        {
                            ReturnParts = RegistrationParts.User
                        });
                        // The username is taken from the server reply, not from the Username hint,
                        // which may differ or be empty.
                        Account.LastUsedUsername = registration.User.Username;
                    }

                    this.DialogResult = DialogResult.OK;
                    // Closing ends the modal dialog with OK only after the token works and the
                    // username has been stored, so a caller that sees OK can rely on both.
                    this.Close();

                    // cancel the form navigation (no HTTP request from it)
                    return true;
                }
                catch (Exception ex)
                {
                    // The error report is marshalled through the login manager's invoker because
                    // this handler can run while the browser is raising its events.
                    this._loginManager.SynchronizeInvoke.InvokeIfRequired(() =>
                    {
                        // silently log errors during implicit sign-in to avoid
                        // showing popup dialogs every time we don't have a saved token
                        if (UseImplicitLogin)
                        {
                            ErrorHandling.LogOnce(ex, false);
                        }
                        else
                        {
                            ErrorHandling.Handle(ex, false);
                        }
                    });

                    // Returning false lets the failed callback navigation go ahead, and the form
                    // stays open.
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        private bool IsAuthorizationGrantUrl(string url)
        {
            // The query string is dropped so only the scheme, host and path are compared with the
            // callback path; case is ignored.
            int qmark = url.IndexOf('?');
            string urlWithoutQuerystring;
            if (qmark != -1)
            {
                urlWithoutQuerystring = url.Substring(0, qmark);
            }
            else
            {
                urlWithoutQuerystring = url;
            }

            // The trailing slash is trimmed so a service URL with or without one gives the same
            // callback address.
            string authorizationGrantResponsePath = ServiceUrl.TrimEnd('/') + OAuth2ClientConstants.AuthorizationGrantResponseUrlPath;

            if (string.Equals(urlWithoutQuerystring, authorizationGrantResponsePath, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        private void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            ShowSpinner();

            // check for callback URL
            if (ProcessAuthorizationGrantUrl(e.Uri))
            {
                // Cancelling stops the browser requesting the callback URL; the grant has already
                // been used from the URL itself.
                e.Cancel = true;
            }
        }

        private void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // use the browser's location to update this form's address bar
            // (e.g. because of a redirect or the user typing somewhere).
            if (webBrowser.Source != null)
            {
                txtURL.Text = webBrowser.Source.OriginalString;
            }

            // stop hourglass, restore lock and normal URL
            HideSpinner();

            // check for callback URL
            if (webBrowser.Source != null)
            {
                // This second check covers a callback URL reached without a NavigationStarting
                // hit, such as a redirect; after a success the entropy is null, so a repeat does
                // not pass the state check.
                ProcessAuthorizationGrantUrl(webBrowser.Source.OriginalString);
            }
        }

        private void btnSSL_Click(object sender, EventArgs e)
        {

        }

        private void ShowSpinner()
        {
            _isWorking = true;
            btnSSL.Visible = false;
            spinnerLoading.Visible = true;
            UpdateLayout();
        }

        private void HideSpinner()
        {
            // A new stopwatch is started on each hide, so the 850 ms grace runs from the latest
            // completed navigation.
            _isWorkingFalseStopwatch = new Stopwatch();
            _isWorkingFalseStopwatch.Start();
            _isWorking = false;
            btnSSL.Visible = true;
            spinnerLoading.Visible = false;
            UpdateLayout();
        }

        private void SingleSignOnForm_Resize(object sender, EventArgs e)
        {
            UpdateLayout();
        }

        private void UpdateLayout()
        {
            this.SuspendLayout();

            Size formSize = this.ClientSize;

            webBrowser.Left = 0;
            // The browser fills the width and everything below its top edge.
            webBrowser.Size = new System.Drawing.Size(formSize.Width, formSize.Height - webBrowser.Location.Y);

            btnSSL.Left = lblInstructions.Left + ADDRESS_BAR_PADDING;
            btnSSL.Top = lblInstructions.Bottom + ADDRESS_BAR_PADDING;
            // The button and spinner take their image sizes, so a new image changes the layout.
            btnSSL.Size = btnSSL.Image.Size;

            spinnerLoading.Location = btnSSL.Location;
            spinnerLoading.Size = spinnerLoading.Image.Size;

            txtURL.Top = btnSSL.Top + (btnSSL.Height / 2) - (txtURL.Height / 2);
            // The box starts after whichever of the button or spinner reaches further right, so
            // neither covers it when swapped.
            txtURL.Left = Math.Max(btnSSL.Right, spinnerLoading.Right) + ADDRESS_BAR_PADDING;
            // Padding on the right is 3 + 3 = 6 px: one for the gap and one for the drawn border.
            txtURL.Width = formSize.Width - txtURL.Left - ADDRESS_BAR_PADDING - ADDRESS_BAR_PADDING;

            this.ResumeLayout();

            // trigger a paint to draw the address bar background
            this.Invalidate(new Rectangle(0, 0, formSize.Width, webBrowser.Location.Y), false);
        }
                
        private void SingleSignOnForm_FormClosing(object sender, FormClosingEventArgs e)
        {

        }
    }
}
