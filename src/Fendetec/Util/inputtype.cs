namespace Fendetec.Util
{
    /// <summary>The kinds of input config.checkinput takes, each its longest length: an application id, a name.</summary>
    public enum inputtype
    {
        applicationid = 30,
        name = 200
    }
}
