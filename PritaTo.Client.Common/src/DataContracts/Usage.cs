/*
 * Pairs a SentToFree count with its MaxSendsToFree limit, both plain integers.
 */
namespace PritaTo.Client.Common.DataContracts
{
    public class Usage
    {
        public int SentToFree { get; set; }

        public int MaxSendsToFree { get; set; }
    }
}
