namespace Fendetec.Global
{
    /// <summary>
    /// The texts of status codes, as Fendetec.Security.constants gives them (global\language\status_lang).
    /// </summary>
    public class errorconstants : Fendetec.Security.constants
    {
    }
}
