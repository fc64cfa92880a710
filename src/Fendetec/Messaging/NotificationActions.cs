namespace Fendetec.Messaging
{
    /// <summary>
    /// The kind of an artwork_notification row (its notification_id).
    /// </summary>
    public enum NotificationActions
    {
        FileReviewed = 1,
        user_locked = 2
    }
}
