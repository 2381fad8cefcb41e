namespace Zallenia.Lucene.Utilities
{
    /// <summary>
    /// The pointer RibbonCommand.Highlight moves; the add-in sets it at startup.
    /// </summary>
    public static class HandPointerHolder
    {
        public static Zallenia.Utilities.FingerForm HandPointer;
    }
}
