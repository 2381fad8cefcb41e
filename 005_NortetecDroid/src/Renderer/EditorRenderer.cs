/*
 * Android renderer for the custom multi-line editor. It applies the editor's chosen soft-keyboard
 * behavior to the hosting activity's window and tints the native underline. OnElementChanged
 * styles a newly attached element once with its own UnderlineColor. Afterwards, each focus change
 * applies the input mode again and swaps the tint between a highlight color while focused and
 * UnderlineColor on blur.
 */
using Android.Content;
using Android.Text;
using Android.Views;
using AndroidX.Core.Graphics;
using Nortetec.Controls;
using Nortetec.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ColorExtensions = Xamarin.Forms.Platform.Android.ColorExtensions;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(CustomEditor), typeof(Nortetec.Droid.Renderer.EditorRenderer))]
namespace Nortetec.Droid.Renderer
{
    public class EditorRenderer : Xamarin.Forms.Platform.Android.EditorRenderer
    {
        /// <summary>
        /// This is the activity context passed in by Forms, and SetInputMode reaches the window
        /// through it.
        /// </summary>
        private readonly Context _context;

        public EditorRenderer(Context context) : base(context)
        {
            _context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            // NewElement is null when the renderer is detached, so nothing is styled in that case.
            if (e.NewElement != null)
            {
                // This renderer is exported for CustomEditor, so the cast is expected to succeed
                // for the elements it receives.
                CustomEditor customEditor = e.NewElement as CustomEditor;
                SetInputMode(customEditor.InputMode);
                SetUnderlineColor(customEditor.UnderlineColor);
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only focus changes trigger a restyle: the underline turns Topaz while focused and
            // reverts to UnderlineColor on blur.
            if (e.PropertyName.Equals(VisualElement.IsFocusedProperty.PropertyName))
            {
                CustomEditor customEditor = sender as CustomEditor;
                if (customEditor != null)
                {
                    // The mode is applied again on each focus change so that the shared window
                    // follows whichever field changed focus last.
                    SetInputMode(customEditor.InputMode);
                    SetUnderlineColor(customEditor.IsFocused ? Config.Colors.Topaz : customEditor.UnderlineColor);
                }
            }
        }

        /// <summary>
        /// Changes the soft-input mode of the whole hosting window, not only this editor. Unknown
        /// values fall back to AdjustNothing.
        /// </summary>
        private void SetInputMode(AndroidEntryInputMode inputMode)
        {
            switch (inputMode)
            {
                case AndroidEntryInputMode.AdjustResize:
                    _context.GetActivity().Window.SetSoftInputMode(Android.Views.SoftInput.AdjustResize);
                    break;
                case AndroidEntryInputMode.AdjustNothing:
                    _context.GetActivity().Window.SetSoftInputMode(Android.Views.SoftInput.AdjustNothing);
                    break;
                case AndroidEntryInputMode.AdjustPan:
                    _context.GetActivity().Window.SetSoftInputMode(Android.Views.SoftInput.AdjustPan);
                    break;
                default:
                    _context.GetActivity().Window.SetSoftInputMode(Android.Views.SoftInput.AdjustNothing);
                    break;
            }
        }

        private void SetUnderlineColor(Xamarin.Forms.Color color)
        {
            // Control is null until the native view exists. SrcIn keeps the background drawable's
            // own alpha shape and replaces its color, which recolors only the visible underline.
            if (Control != null)
            {
                Control.Background.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(color.ToAndroid(), BlendModeCompat.SrcIn));
            }
        }
    }
}
