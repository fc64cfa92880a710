namespace Fendetec.Global
{
    /// <summary>What the product knows of its object types.</summary>
    public static class objects
    {
        /// <summary>The module an object type belongs to: 9 workflow (9), 17 forms (1702), 2 DMS (2001), "" for others.</summary>
        public static string getmoduleid(string str_objecttype)
        {
            switch (str_objecttype)
            {
                case "9":
                    return "9";
                case "1702":
                    return "17";
                case "2001":
                    return "2";
                default:
                    return "";
            }
        }
    }
}
