/*
 * Holds one shared constant, the version 3.0 SOAP namespace string.
 */
namespace PritaTo.Client.Common
{
    public static class Constants
    {
        public const string PritaTo30Soap = "http://ws.pritato.com/3.0/soap/";
    }
}
