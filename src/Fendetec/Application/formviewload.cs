namespace Fendetec.Application
{
    /// <summary>When a form's view is loaded with it (form_view.load_status).</summary>
    public enum formviewload
    {
        allwaysload = 1
    }
}
