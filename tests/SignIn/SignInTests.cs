/*
 * These tests call LoginManager.DoSignIn against the StandInServer while a WinForms timer acts on
 * whatever forms the sign-in flow opens. Each test starts signed out, because the constructor
 * clears the session. The password test first answers the login form with a wrong password and
 * captures the fault text from the message box that follows. It then answers with the right
 * password. The identity-provider test leaves the forms alone and expects the session to list an
 * identity-provider assertion among its authentication methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PritaTo.Client.Common;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.UI;
using PritaTo.Tests.Support;
using Xunit;

namespace PritaTo.Tests.SignIn
{
    [Collection("Server")]
    public class SignInTests
    {
        private readonly StandInServer _server;

        public SignInTests(StandInServer server)
        {
            _server = server;
            // Clearing the session means sign-in must go through the forms.
            Account.ClearSession();
        }

        [Fact]
        public void PasswordFormShowsTheServerFaultThenSignsIn()
        {
            // Dequeued in order, so the first click sends the wrong password and the second click
            // the right one.
            var passwords = new Queue<string>(new[] { "wrong-secret", "alice-secret" });
            string fault = null;

            var signedIn = SignIn("alice@example.org", form =>
            {
                // When the form has the private msgbox_text field, it is treated as the message
                // box: its value is kept as the fault and the box is closed.
                var messageField = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (messageField != null)
                {
                    fault = (string)messageField.GetValue(form);
                    form.Close();
                }
                else if (form is LoginForm && form.Controls.Find("btnSignIn", false)[0].Enabled && (passwords.Count == 2 || passwords.Count == 1 && fault != null))
                {
                    // Reached only when the button is enabled and either no password has been used
                    // yet or the fault has already been seen, so the right password goes in only
                    // after the wrong one failed.
                    form.Controls.Find("txtPassword", false)[0].Text = passwords.Dequeue();
                    ((Button)form.Controls.Find("btnSignIn", false)[0]).PerformClick();
                }
            });

            Assert.Equal("The email address or password is incorrect.", fault);
            Assert.True(signedIn);
            Assert.True(Account.Current.IsSignedIn);
            Assert.Equal("alice@example.org", Account.Current.EmailAddress);
        }

        [Fact]
        public void IdentityProviderUserSignsInWithTheExchangedToken()
        {
            // No form is answered for this user, so the timer's only effect is closing forms still
            // open after the deadline.
            var signedIn = SignIn("dave@sso.example", form => { });

            Assert.True(signedIn);
            Assert.True(Account.Current.IsSignedIn);
            Assert.Equal("dave@sso.example", Account.Current.EmailAddress);
            Assert.Contains(AuthenticationMethod.IdentityProviderAssertion, Account.Current.Session.AuthenticationMethods);
        }

        /// <summary>
        /// Signs in through LoginManager for an owner whose handle lives on this thread, while a timer
        /// hands each open form to the step; after a minute it closes every form instead.
        /// </summary>
        private static bool SignIn(string username, Action<Form> step)
        {
            // After one minute, each form still open is closed on the next tick instead of being
            // passed to the step, so a stuck dialog cannot hang the test.
            var deadline = DateTime.Now.AddMinutes(1);
            using (var owner = new Form())
            using (var timer = new Timer { Interval = 200 })
            {
                // Reading Handle creates the owner's window on this thread before LoginManager is
                // given the owner.
                GC.KeepAlive(owner.Handle);
                timer.Tick += (sender, e) =>
                {
                    // ToArray copies the open forms first, because closing one changes
                    // Application.OpenForms while it is being enumerated.
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f != owner).ToArray())
                    {
                        if (DateTime.Now > deadline)
                        {
                            form.Close();
                        }
                        else
                        {
                            step(form);
                        }
                    }
                };
                timer.Start();
                // The timer fires on this thread, so its ticks run while DoSignIn is showing its
                // forms.
                return new LoginManager(owner, owner, true).DoSignIn(username);
            }
        }
    }
}
