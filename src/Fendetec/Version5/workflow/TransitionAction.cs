namespace Fendetec.Version5.workflow
{
    /// <summary>A transition the current step offers (its id and the action's name).</summary>
    public class TransitionAction
    {
        public string transitionid { get; set; }
        public string actionname { get; set; }
    }
}
