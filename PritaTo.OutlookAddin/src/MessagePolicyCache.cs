/*
 * Keeps an account's message policies as a JSON string in the account's state and refreshes it
 * from the server. An update fetches policies, maps them to models ordered default first and then
 * by sort order, and stores them together with the add-in's assembly version. The asynchronous
 * variant runs the update on a task and calls back only when the stored string changed. Reading
 * parses the string back and falls back to one default-constructed policy when the string is
 * empty, unparsable or holds no policies, so callers always get at least one.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.ServiceModel;
using System.Threading.Tasks;

using PritaTo.Client.Common;
using PritaTo.Client.Common.Client;
using PritaTo.Client.Common.MessageContracts;

using PritaTo.OutlookAddin.Mappers;
using PritaTo.OutlookAddin.Models;

using Newtonsoft.Json;

namespace PritaTo.OutlookAddin
{
    internal class MessagePolicyCache
    {
        private Account _account;

        public MessagePolicyCache(Account account)
        {
            if (account == null)
                throw new ArgumentNullException("account");

            _account = account;
        }

        public IAsyncResult UpdateToLatestPoliciesAsync(Action policiesChangedCallback)
        {
            // The snapshot is taken before the task starts, so the later comparison is against the
            // value at call time.
            string previousPolicies = _account.State.MessagePolicies;

            // Any exception, including one thrown by the callback, is logged once and swallowed,
            // so the returned task completes without faulting.
            Task task = new Task(() =>
            {
                try
                {
                    UpdateToLatestPolicies();
                    // An ordinal string comparison. A failed update leaves the stored string as it
                    // was, so no callback fires.
                    if (!string.Equals(_account.State.MessagePolicies, previousPolicies))
                        policiesChangedCallback();
                }
                catch(Exception ex)
                {
                    ErrorHandling.LogOnce(ex, false);
                }
            });
            task.Start();

            return task;
        }

        public void UpdateToLatestPolicies()
        {
            // Without an email address nothing is fetched and the stored string is left unchanged.
            if (!string.IsNullOrEmpty(_account.EmailAddress))
            {
                Models.MessagePolicyListModel policiesModel = new Models.MessagePolicyListModel();

                using (var pt = new PritaToClientWrapper(false))
                {
                    policiesModel.ClientVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    // ToList runs the lazy mapping and ordering while the client wrapper is still
                    // in scope.
                    policiesModel.Policies = GetLatestPolicies(pt).ToList();
                }

                // The state is overwritten only after the fetch and the mapping succeed.
                _account.State.MessagePolicies = JsonConvert.SerializeObject(policiesModel);
            }
        }

        public void Clear()
        {
            // An empty string makes GetMessagePolicies return the single default policy.
            _account.State.MessagePolicies = "";
        }

        public IEnumerable<Models.MessagePolicyModel> GetMessagePolicies()
        {
                PritaTo.OutlookAddin.Models.MessagePolicyListModel model = null;
                string policies = _account.State.MessagePolicies;

                if (!string.IsNullOrEmpty(policies))
                {
                    try
                    {
                        // A deserialization failure is logged once and treated the same as having
                        // no data.
                        model = JsonConvert.DeserializeObject<Models.MessagePolicyListModel>(policies);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandling.LogOnce(ex, false);
                        model = null;
                    }
                }

                if (model == null)
                {
                    //
                    // Force model and default policy
                    //

                    model = new OutlookAddin.Models.MessagePolicyListModel();
                }

                // For example, a stored "" or JSON with an empty Policies list yields a list
                // holding one new MessagePolicyModel.
                if (model.Policies == null || model.Policies.Count == 0)
                    model.Policies = new List<Models.MessagePolicyModel>() { new Models.MessagePolicyModel() };

                return model.Policies;
        }


        private IEnumerable<Models.MessagePolicyModel> GetLatestPolicies(PritaToClient pt)
        {
            FindMessagePolicyResponse response = pt.MessagePolicies.FindMessagePolicy(new FindMessagePolicyRequest()
            {
                Criteria = new Client.Common.DataContracts.FindMessagePolicyCriteria()
                {
                    IsUsable = true,
                },
                Resolve = true
            });

            var mapper = new MessagePolicyMapper();
            // OrderByDescending on a bool puts policies with IsDefault true first, with each group
            // sorted by ascending SortOrder. The result is lazy until enumerated.
            return response.Results
                .Select(mp => mapper.MapToModel(mp))
                .OrderByDescending(p => p.IsDefault)
                .ThenBy(p => p.SortOrder);

        }
    }
}
