/*
 * Android renderer that shows a CustomSwitch as a native Android switch with its on and off
 * captions. It keeps the toggled state in step in both directions: element Toggled events set the
 * native Checked value, and native CheckedChange events write back to IsToggled. Captions follow
 * later TextOn and TextOff property changes as well.
 */
using System;
using Android.Content;
using Android.Widget;
using Nortetec.Controls;
using Nortetec.Droid.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomSwitch), typeof(Nortetec.Droid.Renderer.SwitchRenderer))]
namespace Nortetec.Droid.Renderer
{
    public class SwitchRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<CustomSwitch, Android.Widget.Switch>
    {
        private Context _context;

        public SwitchRenderer(Context context) : base(context)
        {
            _context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CustomSwitch> e)
        {
            base.OnElementChanged(e);

            // The native switch is created only once per renderer. Later element swaps reuse it
            // and move the Toggled subscription from the old element to the new one.
            if (Control == null)
            {
                Android.Widget.Switch sw = new Android.Widget.Switch(_context);
                sw.CheckedChange += OnControlValueChanged;
                SetNativeControl(sw);
            }
            if (e.OldElement != null)
            {
                e.OldElement.Toggled -= OnElementToggled;
            }
            if (e.NewElement != null)
            {
                e.NewElement.Toggled += OnElementToggled;
                Control.TextOn = e.NewElement.TextOn;
                Control.TextOff = e.NewElement.TextOff;
                // Setting Checked can raise CheckedChange, which writes the same value back to
                // IsToggled. The exchange stops because neither side reports a value that did not
                // change.
                Control.Checked = e.NewElement.IsToggled;
            }
        }

        /// <summary>
        /// New captions (after a language change) reach the native switch.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == nameof(CustomSwitch.TextOn) || e.PropertyName == nameof(CustomSwitch.TextOff))
            {
                Control.TextOn = Element.TextOn;
                Control.TextOff = Element.TextOff;
            }
        }

        void OnElementToggled(object sender, ToggledEventArgs e)
        {
            if (Control != null && Element != null)
            {
                Control.Checked = Element.IsToggled;
            }
        }

        /// <summary>
        /// Native user toggles reach the Forms element through this path, which then raises the
        /// element's Toggled and bound updates.
        /// </summary>
        void OnControlValueChanged(object sender, EventArgs e)
        {
            if (Control != null && Element != null)
            {
                Element.IsToggled = Control.Checked;
            }
        }
    }
}
