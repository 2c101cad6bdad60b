/*
 * These tests cover two add-in classes. OfficeTheme takes its colours from the Office UI Theme
 * registry value. ComposeMessageSettings reads settings XML stored as a named property on a mail
 * item and checks it against message policies kept as JSON in PritaToState. The static constructor
 * prepares the add-in's application wrapper once, before any test runs. Each test overwrites
 * shared state, either the registry value or the stored policies, and puts it back in finally.
 * Helpers build a theme after setting the registry and a fresh mail item that carries a given XML
 * string.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using Microsoft.Win32;
using Newtonsoft.Json;
using PritaTo.Client.Common;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using PritaTo.OutlookAddin;
using PritaTo.OutlookAddin.Models;
using PritaTo.Stubs.OutlookHost;
using Xunit;

namespace PritaTo.Tests.OutlookAddin
{
    /// <summary>
    /// Rules the add-in's own classes carry: theme colours and compose settings stored on
    /// an item. The add-in runs in-process on the example host's in-memory Outlook (Outlook 16).
    /// </summary>
    [Collection("Server")]
    public class AddinRulesTests
    {
        /// <summary>
        /// Per-user Office 16.0 key holding the UI Theme value; writing it changes the current
        /// user's real setting, which is why the test restores it.
        /// </summary>
        private const string ThemeKey = @"HKEY_CURRENT_USER\Software\Microsoft\Office\16.0\Common";
        /// <summary>
        /// Named-property name under which an item keeps its compose settings XML; Read writes the
        /// test XML here.
        /// </summary>
        private const string SettingsProperty = "http://schemas.microsoft.com/mapi/string/{F697D419-984E-4271-8D03-FDC13D1CDE4A}/ComposeMessageSettings";
        /// <summary>
        /// One in-memory application shared by the static constructor, every test and both helpers.
        /// </summary>
        private static readonly OutlookApplication Outlook = new OutlookApplication("alice@example.org");
        /// <summary>
        /// The add-in's assembly, used to reach its non-public types by name through reflection.
        /// </summary>
        private static readonly Assembly Addin = typeof(Theme).Assembly;

        static AddinRulesTests()
        {
            // ApplicationWrapper.Current tells OfficeTheme the Outlook version; the add-in loads its
            // MAPI library before the host's store touches it, as in Outlook.
            Activator.CreateInstance(Addin.GetType("PritaTo.OutlookAddin.ApplicationWrapper"), new object[] { null, Outlook });
            ComposeMessageSettings.GetForItem(new OutlookMailItem(Outlook, null));
        }

        [Fact]
        public void OfficeThemeColoursEveryElementOfEachWindowFromTheOfficeThemeSetting()
        {
            // Null when the value does not exist; the finally block then writes 0 instead.
            var before = Registry.GetValue(ThemeKey, "UI Theme", null);
            try
            {
                // OfficeTheme calls GetColor right after writing the registry, so each theme has
                // read its own value before the next write.
                var dark = OfficeTheme(3);
                var colorful = OfficeTheme(0);

                foreach (ThemeWindow window in Enum.GetValues(typeof(ThemeWindow)))
                {
                    foreach (ThemeElement element in Enum.GetValues(typeof(ThemeElement)))
                    {
                        // Every element of every window must resolve to an actual colour in the
                        // colourful theme, never Color.Empty.
                        Assert.NotEqual(Color.Empty, colorful.GetColor(element, window));
                    }
                    // The dark theme gives the same background, text and selection colours in each
                    // window.
                    Assert.Equal(ColorTranslator.FromHtml("#6A6A6A"), dark.GetColor(ThemeElement.Background, window));
                    Assert.Equal(ColorTranslator.FromHtml("#F0F0F0"), dark.GetColor(ThemeElement.Text, window));
                    Assert.Equal(ColorTranslator.FromHtml("#4985C0"), dark.GetColor(ThemeElement.SelectedBackground, window));
                    Assert.Equal(ColorTranslator.FromHtml("#FFFFFF"), colorful.GetColor(ThemeElement.Background, window));
                    Assert.Equal(ColorTranslator.FromHtml("#003DB2"), colorful.GetColor(ThemeElement.TextHover, window));
                }

                // The base theme has system colours and no hover or selection colours.
                var plain = new Theme();
                Assert.Equal(SystemColors.Control, plain.GetColor(ThemeElement.Background, ThemeWindow.ReadingPane));
                // Asking the base Theme for a hover colour throws rather than returning an empty
                // colour.
                Assert.Throws<ArgumentOutOfRangeException>(() => plain.GetColor(ThemeElement.TextHover, ThemeWindow.Inspector));
            }
            finally
            {
                // Writes back the saved value, or 0 when none existed, always as a DWORD.
                Registry.SetValue(ThemeKey, "UI Theme", before ?? 0, RegistryValueKind.DWord);
            }
        }

        [Fact]
        public void ComposeSettingsAreReadBackFromTheirXmlWithinThePolicy()
        {
            // Policies are held as a JSON string; the original string is restored in finally.
            var before = PritaToState.CurrentUser.MessagePolicies;
            // The allowed expiration options; days[1], seven days, is each policy's default.
            var days = new[] { TimeSpan.FromDays(1), TimeSpan.FromDays(7) };
            try
            {
                // The receipt policy shows receipt notification and hides expiration. The expiry
                // policy hides receipt notification, with a default of true, and shows expiration.
                PritaToState.CurrentUser.MessagePolicies = JsonConvert.SerializeObject(new MessagePolicyListModel
                {
                    Policies = new List<MessagePolicyModel>
                    {
                        new MessagePolicyModel { ID = "receipt", ReceiptNotificationVisible = true, ExpirationVisible = false, ExpirationDefault = days[1], ExpirationOptions = days },
                        new MessagePolicyModel { ID = "expiry", ReceiptNotificationVisible = false, ReceiptNotificationDefault = true, ExpirationVisible = true, ExpirationDefault = days[1], ExpirationOptions = days }
                    }
                });

                // The XML asks for a one-day expiry and receipt notification under the receipt
                // policy. Because that policy hides expiration, the result is its seven-day
                // default, while the visible receipt flag keeps the stored true.
                var receipt = Read("<s><p>true</p><pid>receipt</pid><recnot>true</recnot><exp>" + days[0].Ticks + "</exp><OriginalPickupID>P1</OriginalPickupID><MessageAction>Reply</MessageAction></s>");
                Assert.True(receipt.ProtectMessage);
                Assert.Equal("receipt", receipt.MessagePolicy.ID);
                Assert.True(receipt.ReceiptNotification);
                Assert.Equal(days[1], receipt.Expiration);
                Assert.Equal("P1", receipt.OriginalPickupID);
                Assert.Equal(MessageAction.Reply, receipt.MessageAction);

                // Under the expiry policy the opposite holds: the stored false receipt flag gives
                // way to the hidden option's default of true, and the visible one-day expiry is
                // kept.
                var expiry = Read("<s><pid>expiry</pid><recnot>false</recnot><exp>" + days[0].Ticks + "</exp></s>");
                Assert.True(expiry.ReceiptNotification);
                Assert.Equal(days[0], expiry.Expiration);
                // Three days is not among ExpirationOptions and comes back as the seven-day
                // default.
                Assert.Equal(days[1], Read("<s><pid>expiry</pid><exp>" + TimeSpan.FromDays(3).Ticks + "</exp></s>").Expiration);
                // An unknown policy ID resolves to receipt, the first policy in the list.
                Assert.Equal("receipt", Read("<s><pid>gone</pid></s>").MessagePolicy.ID);
            }
            finally
            {
                PritaToState.CurrentUser.MessagePolicies = before;
            }
        }

        /// <summary>
        /// An OfficeTheme with the Office theme setting of that number (0 colourful, 3 dark grey),
        /// read at its first lookup.
        /// </summary>
        private static Theme OfficeTheme(int uiTheme)
        {
            // Written as a DWORD before the instance exists, so the instance's first lookup sees
            // this value.
            Registry.SetValue(ThemeKey, "UI Theme", uiTheme, RegistryValueKind.DWord);
            // The true argument lets Activator use a non-public parameterless constructor.
            var theme = (Theme)Activator.CreateInstance(Addin.GetType("PritaTo.OutlookAddin.OfficeTheme"), true);
            // This lookup makes the theme read the registry now, before the caller changes the
            // value again.
            theme.GetColor(ThemeElement.Background, ThemeWindow.Inspector);
            return theme;
        }

        private static ComposeMessageSettings Read(string xml)
        {
            // A fresh item for each call, so XML written by one Read is never seen by the next.
            var item = new OutlookMailItem(Outlook, null);
            item.PropertyAccessor.SetProperty(SettingsProperty, xml);
            return ComposeMessageSettings.GetForItem(item);
        }
    }
}
