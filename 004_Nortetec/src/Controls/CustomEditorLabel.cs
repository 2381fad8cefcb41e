/*
 * Label type that adds nothing to CustomLabel's font and colour.
 */
using Xamarin.Forms;

namespace Nortetec.Controls
{
    public class CustomEditorLabel : CustomLabel
    {
        public CustomEditorLabel()
        {
        }
    }
}
