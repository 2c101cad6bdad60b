namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// What a ViewMessageControl asks of the region hosting it about the Outlook item it shows.
    /// </summary>
    public interface IViewMessageCallbacks
    {
        string GetPickupID();
        EnvelopeMetadata GetEnvelopeMetadata();
    }
}
