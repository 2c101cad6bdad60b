/*
 * Turns a MessagePolicy data contract into a MessagePolicyModel for the add-in. MapToModel starts
 * from the model's constructor defaults and overwrites a field only when the contract supplies a
 * non-null, non-empty value, so any missing field keeps its default.
 */
using PritaTo.Client.Common;
using PritaTo.Client.Common.DataContracts;
using PritaTo.OutlookAddin.Models;

namespace PritaTo.OutlookAddin.Mappers
{
	class MessagePolicyMapper
	{
		/// <summary>
		/// dc is dereferenced without a null check, so it must not be null.
		/// </summary>
		public MessagePolicyModel MapToModel(MessagePolicy dc)
		{
			var model = new MessagePolicyModel();

			if (!string.IsNullOrEmpty(dc.ID))
			{
				model.ID = dc.ID;
			}

			if (!string.IsNullOrEmpty(dc.Name))
			{
				model.Name = dc.Name;
			}

			if (!string.IsNullOrEmpty(dc.IconID))
			{
				model.IconID = dc.IconID;
			}

			if (dc.IsDefault != null)
			{
				model.IsDefault = dc.IsDefault.Value;
			}

			// A null SortOrder leaves the model at 0, because the constructor does not set it.
			if (dc.SortOrder != null)
			{
				model.SortOrder = dc.SortOrder.Value;
			}

			// The labels are wrappers: a null wrapper or an empty Value keeps the default label
			// text.
			if (dc.LabelDefault != null && !string.IsNullOrEmpty(dc.LabelDefault.Value))
			{
				model.LabelDefault = dc.LabelDefault.Value;
			}

			if (dc.LabelOutlookAddin != null && !string.IsNullOrEmpty(dc.LabelOutlookAddin.Value))
			{
				model.LabelOutlookAddin = dc.LabelOutlookAddin.Value;
			}

			if (dc.AllowFileAttachment != null)
			{
				model.AllowFileAttachment = dc.AllowFileAttachment.DefaultValue;
			}

			if (dc.AllowInlineAttachment != null)
			{
				model.AllowInlineAttachment = dc.AllowInlineAttachment.DefaultValue;
			}

			if (dc.ReceiptNotification != null)
			{
				model.ReceiptNotificationDefault = dc.ReceiptNotification.DefaultValue;

				// The setting is hidden only when Adjustable and Visible are both false; for
				// example, Adjustable true with Visible false still shows it.
				if (dc.ReceiptNotification.Adjustable == false
					&& dc.ReceiptNotification.Visible == false)
				{
					model.ReceiptNotificationVisible = false;
				}
				else
				{
					model.ReceiptNotificationVisible = true;
				}
			}

			if (dc.Expiration != null)
			{
				model.ExpirationDefault = dc.Expiration.DefaultValue;
				model.ExpirationOptions = Cloner.DeepClone(dc.Expiration.Options);
				model.ExpirationMinimum = dc.Expiration.MinValue;
				model.ExpirationMaximum = dc.Expiration.MaxValue;

				// Visibility follows the same rule as receipt notification, independent of the
				// option values copied above.
				if (dc.Expiration.Adjustable == false
					&& dc.Expiration.Visible == false)
				{
					model.ExpirationVisible = false;
				}
				else
				{
					model.ExpirationVisible = true;
				}
			}

			return model;
		}
	}
}
