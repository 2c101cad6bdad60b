/*
 * Shows one mail recipient as a focusable line of text made of two labels: the display name, and
 * the address beside it when a name is present and differs from the address. Either the User or
 * the Recipient setter fills the labels. OnLayout then places the address label against the right
 * edge of the name label, and GetPreferredSize reports their combined size. Focus and mouse hover
 * change the control's colours from the current theme, and the ForeColorChanged handler passes
 * them down to the labels through SetLabelColors. A context menu on both labels copies the visible
 * text to the clipboard.
 */
using PritaTo.Client.Common.DataContracts;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PritaTo.OutlookAddin.UI
{
    public class RecipientControl : Control
    {
        private User _user;
        private Recipient _recipient;
        private Label _lblDisplayName;
        private Label _lblAddress;
        private ThemeWindow _themeWindow;
        private ContextMenuStrip _contextMenu;

        public RecipientControl()
        {
            // UserMouse and Selectable let the control take focus itself, which OnGotFocus and
            // OnLostFocus rely on to show the selected colours.
            SetStyle(ControlStyles.UserMouse, true);
            SetStyle(ControlStyles.Selectable, true);
            this.Cursor = Cursors.IBeam;

            _contextMenu = new ContextMenuStrip();
            _contextMenu.Items.Add("&Copy", null, contextMenu_Copy);

            _lblDisplayName = new Label();
            _lblDisplayName.Padding = new Padding(0);
            _lblDisplayName.Margin = new Padding(0);
            _lblDisplayName.AutoSize = true;
            _lblDisplayName.Visible = false;
            // The labels cover the control's surface, so they repeat its cursor and forward
            // mouse-down to it; otherwise clicks would land on the labels and never focus the
            // control.
            _lblDisplayName.Cursor = this.Cursor;
            _lblDisplayName.MouseDown += lbl_MouseDown;
            _lblDisplayName.MouseEnter += lbl_MouseEnter;
            _lblDisplayName.MouseLeave += lbl_MouseLeave;
            _lblDisplayName.ContextMenuStrip = _contextMenu;
            // Turned off so an ampersand in a name or address is shown as typed rather than read
            // as an access-key marker.
            _lblDisplayName.UseMnemonic = false;

            _lblAddress = new Label();
            _lblAddress.Padding = new Padding(0);
            _lblAddress.Margin = new Padding(0);
            _lblAddress.AutoSize = true;
            _lblAddress.Visible = false;
            _lblAddress.Cursor = this.Cursor;
            _lblAddress.MouseDown += lbl_MouseDown;
            _lblAddress.MouseEnter += lbl_MouseEnter;
            _lblAddress.MouseLeave += lbl_MouseLeave;
            _lblAddress.ContextMenuStrip = _contextMenu;
            _lblAddress.UseMnemonic = false;

            Controls.Add(_lblDisplayName);
            Controls.Add(_lblAddress);

            this.ForeColorChanged += RecipientControl_ForeColorChanged;
        }

        public User User
        {
            get
            {
                return _user;
            }

            set
            {
                // A null value is stored but changes nothing on screen, so the previous labels
                // stay. Unlike Recipient, this prefixes the address with a space and recolours the
                // labels at once.
                _user = value;

                if (value != null)
                {
                    if (!string.IsNullOrEmpty(value.DisplayName) &&
                        !string.Equals(value.DisplayName, value.EmailAddress))
                    {
                        _lblDisplayName.Text = value.DisplayName;
                        _lblDisplayName.Visible = true;
                        _lblAddress.Text = " <" + value.EmailAddress + ">";
                        _lblAddress.Visible = true;
                    }
                    else
                    {
                        _lblDisplayName.Text = value.EmailAddress;
                        _lblDisplayName.Visible = true;
                        _lblAddress.Visible = false;
                    }

                    SetLabelColors();
                }
            }
        }

        public Recipient Recipient
        {
            get
            {
                return _recipient;
            }

            set
            {
                // As with User, a null value leaves the labels as they were.
                _recipient = value;

                if (value != null)
                {
                    if (
                        !string.IsNullOrEmpty(value.DisplayName) && 
                        !string.Equals(value.DisplayName, value.EmailAddress))
                    {
                        _lblDisplayName.Text = value.DisplayName;
                        _lblDisplayName.Visible = true;
                        _lblAddress.Text = "<" + value.EmailAddress + ">";
                        _lblAddress.Visible = true;
                    }
                    else
                    {
                        _lblDisplayName.Text = value.EmailAddress;
                        _lblDisplayName.Visible = true;
                        _lblAddress.Visible = false;
                    }

                    this.Update();
                }
            }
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
            }
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            _lblDisplayName.Location = new Point(0, 0);
            // Placing the address label at the name label's Right makes the two read as one line;
            // this relies on AutoSize having already set the name label's width.
            _lblAddress.Location = new Point(_lblDisplayName.Right, 0);
            SetLabelColors();
        }

        /// <summary>
        /// proposedSize is ignored. With a name label 40 wide and an address label 60 wide the
        /// result is 102 wide; with only the name shown it is 40 + 5 = 45.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            if (_lblAddress.Visible)
            {
                return new Size(_lblDisplayName.Width + _lblAddress.Width + 2, _lblDisplayName.Height);
            }
            else
            {
                return new Size(_lblDisplayName.Width + 5, _lblDisplayName.Height);
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            // BackColor is set before ForeColor because the ForeColorChanged handler recolours the
            // labels and blends the address colour with the current background.
            BackColor = Theme.Current.GetColor(ThemeElement.SelectedBackground, _themeWindow);
            ForeColor = Theme.Current.GetColor(ThemeElement.SelectedText, _themeWindow);
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            BackColor = Theme.Current.GetColor(ThemeElement.Background, _themeWindow);
            ForeColor = Theme.Current.GetColor(ThemeElement.Text, _themeWindow);
            base.OnLostFocus(e);
        }

        private void contextMenu_Copy(object sender, EventArgs e)
        {
            // Copy name and email address to clipboard:
            var copyText = _lblDisplayName.Text.Trim();
            if (_lblAddress.Visible)
            {
                copyText += " " + _lblAddress.Text.Trim();
            }
            Clipboard.SetData(DataFormats.Text, copyText);
        }

        private void lbl_MouseEnter(object sender, EventArgs e)
        {
            // Hover colours apply only while unfocused, so they never overwrite the selection
            // colours set in OnGotFocus.
            if (!this.Focused)
            {
                this.ForeColor = Theme.Current.GetColor(ThemeElement.TextHover, _themeWindow);
            }
        }

        private void lbl_MouseLeave(object sender, EventArgs e)
        {
            if (!this.Focused)
            {
                this.ForeColor = Theme.Current.GetColor(ThemeElement.Text, _themeWindow);
            }
        }

        private void lbl_MouseDown(object sender, MouseEventArgs e)
        {
            this.Focus();
        }

        private void RecipientControl_ForeColorChanged(object sender, EventArgs e)
        {
            SetLabelColors();
        }

        private void SetLabelColors()
        {
            _lblDisplayName.ForeColor = this.ForeColor;
            // The address colour comes from Blend applied to ForeColor, BackColor and 0.65, which
            // sets it apart from the name; it is recomputed on every ForeColor change, on layout,
            // and when User is set.
            _lblAddress.ForeColor = this.ForeColor.Blend(this.BackColor, 0.65);
        }
    }
}
