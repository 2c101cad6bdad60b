//
//  OtherAddinCompatibility.cs
//  OutlookAddin
//
//	This object centralizes the check and handling of other addin compatibility within the OutlookAddin
//

using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using PritaTo.Client.Common;

namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// Adjusts large-attachment handling when the ShareFile Outlook add-in is present.
    /// </summary>
    internal class OtherAddinCompatibility
    {
        #region -- Constants --

        private const string SHAREFILE_ADDIN_DESCRIPTION_SUBSTRING = "ShareFile";

        /// <summary>
        /// Matches http or https, then a host part of 4 to 64 characters, then "/d/temp-".
        /// </summary>
        private const string SHAREFILE_TEMP_FILE_LINK_REGEX = @"https{0,1}://.{4,64}/d/temp-";

        #endregion ///-- Constants --



        #region -- Private Variables --

        private ApplicationWrapper _appWrapper;
        private bool? _addinLoaded;

        #endregion ///-- Private Variables --



        #region -- Contructors --

        public OtherAddinCompatibility(ApplicationWrapper appWrapper)
        {
            this._appWrapper = appWrapper;
        }

        #endregion ///-- Constructors --



        #region -- Public Methods --

        /// <summary>
        /// The answer is computed on the first call and cached for the life of this object. Add-ins
        /// that connect later are not seen.
        /// </summary>
        public virtual bool IsShareFileAddinLoaded
        {
            get
            {
                if (!this._addinLoaded.HasValue)
                {
                    this._addinLoaded = false;

                    foreach (COMAddIn addin in this._appWrapper.Outlook.COMAddIns)
                    {
                        // The first add-in whose description matches decides the result, whether
                        // it is connected or not.
                        if (addin.Description.Contains(SHAREFILE_ADDIN_DESCRIPTION_SUBSTRING))
                        {
							//-- the mere presence of the ShareFile Outlook addin does not qualify it as loaded;
							//	 only an addin that is installed AND running counts, otherwise files could not be
							//	 uploaded to ShareFile at all
							if ( addin.Connect )
                            {
                                this._addinLoaded = true;
                                break;
                            }
                            else
                            {
                                // addin installed, but not running
                                this._addinLoaded = false;
                                break;
                            }
                        }
                    }
                }

                return this._addinLoaded.Value;
            }
        }

        /// <summary>
        /// Determines if the OtherAddin conflicts with out ability/settings for handling ShareFile ggroup
        /// </summary>
        /// <returns></returns>
        public virtual bool ShouldDetectLargeAttachments
        {
            get
            {
                switch (PritaToSettings.CurrentUser.LargeAttachmentDetection)
                {
                    case PritaToSettings.LargeAttachmentDetectionMode.AlwaysBySize:
                        return true;

                    case PritaToSettings.LargeAttachmentDetectionMode.Disabled:
                    case PritaToSettings.LargeAttachmentDetectionMode.Manual:
                        return false;

                    case PritaToSettings.LargeAttachmentDetectionMode.Automatic:
                    default:
                        if (this.IsShareFileAddinLoaded == true)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                }
            }
        }


        /// <summary>
        /// Determines if the email has a temp ShareFile link that was 
        /// created by the Outlook Add In.
        /// </summary>
        /// <returns></returns>
        public virtual bool DoesMessageHaveTempShareFileLink(_MailItem mailItem)
        {
            string body;
            if (mailItem.BodyFormat != OlBodyFormat.olFormatPlain)
            {
                body = mailItem.HTMLBody;
            }
            else
            {
                body = mailItem.Body;
            }

            if (!String.IsNullOrEmpty(body) && Regex.IsMatch(body, SHAREFILE_TEMP_FILE_LINK_REGEX))
            {
                return true;
            }

            return false;
        }

        #endregion ///-- Public Methods --
    }
}
