/*
 * Three content alignments, Left, Center and Right, valued zero to two.
 */
namespace Nortetec.Enums
{
    public enum ContentAlignment
    {
        Left,
        Center,
        Right
    }
}
