namespace Fendetec.Global
{
    /// <summary>
    /// The texts of status codes (loadlanguage, getstatustext): the same language file as Fendetec.Security.constants.
    /// </summary>
    public class errorconstants : Fendetec.Security.constants
    {
    }
}
