/*
 * Android renderer for the custom single-line entry. It sets the activity window's soft-keyboard
 * mode from the entry's InputMode and tints the native underline. On attach, the tint uses
 * UnderlineColor. Each focus change then applies the mode again and uses Topaz while focused,
 * reverting to UnderlineColor on blur.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using AndroidX.Core.Graphics;
using Nortetec.Controls;
using Nortetec.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(CustomEntry), typeof(Nortetec.Droid.Renderer.EntryRenderer))]
namespace Nortetec.Droid.Renderer
{
	public class EntryRenderer : Xamarin.Forms.Platform.Android.EntryRenderer
	{
        private readonly Context _context;

        public EntryRenderer(Context context) : base (context)
        {
            _context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // The export attribute registers this renderer for CustomEntry, so the cast is
                // expected to succeed here.
                CustomEntry customEntry = e.NewElement as CustomEntry;
                SetInputMode(customEntry.InputMode);
                SetUnderlineColor(customEntry.UnderlineColor);
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Other property changes, including UnderlineColor itself, do not restyle until the
            // next focus change.
            if (e.PropertyName.Equals(VisualElement.IsFocusedProperty.PropertyName))
            {
                CustomEntry customEntry = sender as CustomEntry;
                if (customEntry != null)
                {
                    SetInputMode(customEntry.InputMode);
                    SetUnderlineColor(customEntry.IsFocused ? Config.Colors.Topaz : customEntry.UnderlineColor);
                }
            }
        }

        /// <summary>
        /// The soft-input mode belongs to the whole activity window, so the last field to set it
        /// decides the mode for every field. Values outside the three known modes fall back to
        /// AdjustNothing.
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
            // The tint is skipped until the native control exists. SrcIn recolors the background
            // while keeping its alpha, so only the underline changes.
            if (Control != null)
            {
                Control.Background.SetColorFilter(BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(color.ToAndroid(), BlendModeCompat.SrcIn));
            }
        }
    }
}
