namespace Nortetec.Enums
{
    /// <summary>
    /// Station state as is_Active.value holds it: 0 is not working, the "active only" filter keeps 1, and -1 is the
    /// lowest value the offline search lets through.
    /// </summary>
    public enum ActiveState
    {
        Active = 1,
        Troubled = 0,
        Unknown = -1
    }
}
