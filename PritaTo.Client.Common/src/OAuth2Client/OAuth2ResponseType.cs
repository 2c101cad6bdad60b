/*
 * Lists OAuth2 response types; NotSet is zero, so Code is one.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace PritaTo.Client.Common.OAuth2Client
{
  public enum OAuth2ResponseType
  {
    NotSet = 0,
    Code
  }
}
