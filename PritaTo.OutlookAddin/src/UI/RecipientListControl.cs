/*
 * Lays out recipients as rows grouped under "To:", "Cc:" and "Bcc:" headers, each row holding a
 * RecipientControl and a status label. SetRecipients clears the panel and calls AddRecipients once
 * per group. AddRecipients stacks rows using _preferredHeight as the running top edge and widens
 * the shared status column in _statusLocationLeft as it goes. OnLayout then moves every header,
 * recipient control and status label to the current column positions, so the status labels line
 * up. GetPreferredSize returns the size gathered during the adds, which stays zero until a row has
 * been added.
 */
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PritaTo.OutlookAddin.UI
{
    internal class RecipientListControl : System.Windows.Forms.Panel
    {
        private const int LabelLocationLeft = 0;
        /// <summary>
        /// Only rows added after a change use a new value; rows already placed keep their
        /// positions.
        /// </summary>
        private int _rowHeight = 20;
        
        private ThemeWindow _themeWindow;
        private List<Label> _labels;
        private List<RecipientControl> _recipients;
        private List<Label> _statusLabels;
        /// <summary>
        /// Serves both as the x of every recipient control and as the width of every header label.
        /// </summary>
        private int _labelColumnWidth = 0;
        private int _preferredWidth = 0;
        private int _preferredHeight = 0;
        /// <summary>
        /// The left edge shared by all status labels: the furthest status position seen in any
        /// group since the last SetRecipients.
        /// </summary>
        private int _statusLocationLeft = 0;

        public RecipientListControl()
        {
            // With AutoScroll off, rows beyond the panel's bounds are clipped, not scrolled.
            AutoScroll = false;
            Padding = new Padding(0);
            Margin = new Padding(0);
        }

        public ThemeWindow ThemeWindow
        {
            get
            {
                return _themeWindow;
            }

            set
            {
                _themeWindow = value;

                // Controls created later receive the theme window in AddRecipients; this loop
                // covers the ones that already exist.
                if (_recipients != null)
                {
                    foreach (RecipientControl recipientControl in _recipients)
                    {
                        recipientControl.ThemeWindow = value;
                    }
                }

                UpdateColors();
            }
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            // In the designer, a placeholder label marks where the list will appear.
            if (DesignMode)
            {
                Controls.Add(new Label { Text = "[recipient list]" });
            }
        }

        public void SetRecipients(IEnumerable<Recipient> recipients)
        {
            // Copied to a list first because disposing a child removes it from Controls, which
            // would change the collection during the loop.
            foreach (Control control in Controls.Cast<Control>().ToList())
            {
                control.Dispose();
            }
            Controls.Clear();
            _labels = new List<Label>();
            _recipients = new List<RecipientControl>();
            _statusLabels = new List<Label>();
            _statusLocationLeft = 0;
            _preferredWidth = 0;
            _preferredHeight = 0;

            // Sorting once before splitting keeps each group ordered by display name, then
            // address. A group with no matching recipients adds nothing, not even its header.
            var sortedRecipients = recipients.OrderBy(r => r.DisplayName).ThenBy(r => r.EmailAddress).ToList();
            using(new SuspendDrawing(this, false))
            {
                AddRecipients("To:", sortedRecipients.Where(r => r.RecipientType == RecipientType.To));
                AddRecipients("Cc:", sortedRecipients.Where(r => r.RecipientType == RecipientType.Cc));
                AddRecipients("Bcc:", sortedRecipients.Where(r => r.RecipientType == RecipientType.Bcc));
            }
        }

        public int LabelColumnWidth
        {
            get
            {
                return _labelColumnWidth;
            }

            set
            {
                // Shifts the status column by the same amount: changing the width from 0 to 60
                // moves a status column at 150 to 210. Update only repaints; the controls move at
                // the next layout.
                int change = value - _labelColumnWidth;
                _labelColumnWidth = value;
                _statusLocationLeft += change;
                this.Update();
            }
        }

        public int RowHeight
        {
            get
            {
                return _rowHeight;
            }

            set
            {
                _rowHeight = value;
                Update();
            }
        }

        private void AddRecipients(string labelText, IEnumerable<Recipient> recipients)
        {
            // The header label is created only on a group's first row, so an empty group gets no
            // header.
            bool isFirst = true;

            foreach (var recipient in recipients)
            {
                if (isFirst)
                {
                    Label lbl = new Label();
                    lbl.AutoSize = true;
                    // _preferredHeight is the top of the next row, so the header shares the y of
                    // its group's first recipient.
                    lbl.Location = new Point(LabelLocationLeft, _preferredHeight);
                    lbl.Text = labelText;
                    lbl.Padding = new Padding(0);
                    lbl.Width = _labelColumnWidth;
                    Controls.Add(lbl);
                    isFirst = false;
                    _labels.Add(lbl);
                }

                RecipientControl recipientControl = new RecipientControl();
                recipientControl.Recipient = recipient;
                // RecipientControl ignores the proposed size and sizes itself from its labels.
                Size controlSize = recipientControl.GetPreferredSize(new Size(int.MaxValue, 0));
                recipientControl.Size = controlSize;
                recipientControl.Location = new Point(_labelColumnWidth, _preferredHeight);
                recipientControl.ThemeWindow = ThemeWindow;
                Controls.Add(recipientControl);
                _recipients.Add(recipientControl);

                Label statusLabel = new Label();
                statusLabel.AutoSize = true;
                // The status label starts 3 pixels right of its recipient: a control at x 60 with
                // width 102 puts it at 165.
                statusLabel.Location = new Point(recipientControl.Left + controlSize.Width + 3,
                    _preferredHeight);
                statusLabel.Text = FormatRecipientStatus(recipient.Status);
                statusLabel.ForeColor = GetRecipientStatusColor(recipient.Status);
                Controls.Add(statusLabel);
                _statusLabels.Add(statusLabel);

                // Keeps the largest left edge so far; OnLayout later moves every status label to
                // it, including those of earlier groups.
                if (statusLabel.Left >= _statusLocationLeft)
                {
                    _statusLocationLeft = statusLabel.Left;
                }

                // The preferred width is the shared status column plus the widest status label of
                // any row, e.g. 165 + 60 = 225.
                int statusRight = _statusLocationLeft + _statusLabels.Max(l => l.Width);
                if (statusRight >= _preferredWidth)
                {
                    _preferredWidth = statusRight;
                }

                // Moves the running y down one row, which also grows the preferred height.
                _preferredHeight += _rowHeight;
            }

            UpdateColors();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            
            if (_labels != null)
            {
                foreach (Label label in _labels)
                {
                    label.Width = _labelColumnWidth;
                }
            }

            if (_recipients != null)
            {
                foreach (var recipient in _recipients)
                {
                    // Only x changes; each row keeps the y it was given in AddRecipients.
                    recipient.Location = new Point(_labelColumnWidth, recipient.Top);
                }
            }
            
            if (_statusLabels != null)
            {
                foreach (var label in _statusLabels)
                {
                    label.Left = _statusLocationLeft;
                }
            }
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            // Both values are computed in AddRecipients; proposedSize is ignored.
            return new Size(_preferredWidth, _preferredHeight);
        }

        private string FormatRecipientStatus(RecipientStatus recipientStatus)
        {
            switch (recipientStatus)
            {
                case RecipientStatus.Viewed:
                    return "Viewed";
                case RecipientStatus.Revoked:
                    return "Revoked";
                case RecipientStatus.NotViewed:
                    return "Not viewed";
                case RecipientStatus.FailedView:
                    return "Attempted view";
                case RecipientStatus.Expired:
                    return "Expired";
                // Any unlisted status shows no text.
                default:
                    return "";
            }
        }

        private Color GetRecipientStatusColor(RecipientStatus recipientStatus)
        {
            // The colour is fixed when the row is created. UpdateColors recolours only the group
            // headers, so status labels keep this colour after later theme or colour changes.
            if (recipientStatus == RecipientStatus.Viewed)
            {
                return Color.DarkGreen.Blend(this.BackColor, 0.65);
            }
            else
            {
                return this.ForeColor.Blend(this.BackColor, 0.65);
            }
        }

        private void UpdateColors()
        {
            // Only the group headers are coloured here; each RecipientControl sets its own label
            // colours.
            if (_labels != null)
            {
                foreach (Label label in _labels)
                {
                    label.ForeColor = Theme.Current.GetColor(ThemeElement.Label, ThemeWindow);
                }
            }
        }
    }
}
