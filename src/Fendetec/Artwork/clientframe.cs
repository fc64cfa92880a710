namespace Fendetec.Artwork
{
    /// <summary>
    /// The client frames that show a file's content; each is the event id whose content a rendition configures
    /// (kb_rendition_config.event_id).
    /// </summary>
    public enum clientframe
    {
        PREVIEW = 3
    }
}
