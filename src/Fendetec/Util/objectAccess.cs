namespace Fendetec.Util
{
    /// <summary>The rights on a DMS object, as bits of the DMS security (kb_dmssecurity.Ext_perm).</summary>
    public static class objectAccess
    {
        public const int View = 1;
        public const int Upload = 2;
        public const int Update = 4;
        public const int Share = 8;
        public const int Download = 16;
        public const int Delete = 32;
    }
}
