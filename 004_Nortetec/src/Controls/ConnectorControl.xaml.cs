/*
 * Shows one connector as a tile with a plug image, a power label and a name-and-count label, all
 * filled from ConnectorHelper whenever Connector is set. The remove and edit handlers do nothing
 * unless the tile is editable. Before raising EditClicked, the tile plays a brief
 * shrink-and-restore animation. ConnectorLayout creates these tiles and subscribes to both events.
 */
using Nortetec.Helper;
using Nortetec.Models.Station;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Nortetec.Controls
{
    public partial class ConnectorControl : ContentView
    {
        private Connector _connector;
        private bool _isEditable;

        public event EventHandler RemoveClicked;

        public event EventHandler<Connector> EditClicked;
        
        public ConnectorControl()
        {
            InitializeComponent();

            // The small named size is scaled by 1 on iOS phones, 1.2 on other phones, 1.2 on other
            // iOS idioms and 1.5 otherwise.
            labelPower.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) * (Device.Idiom == TargetIdiom.Phone ? (Device.RuntimePlatform == Device.iOS ? 1 : 1.2) : (Device.RuntimePlatform == Device.iOS ? 1.2 : 1.5));
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so the named elements exist before
        /// the Connector setter fills them.
        /// </summary>
        public ConnectorControl(Connector connector) : this()
        {
            Connector = connector;
        }

        public ConnectorControl(Connector connector, bool isEditable) : this(connector)
        {
            IsEditable = isEditable;
        }

        public bool IsEditable
        {
            get => _isEditable;
            set
            {
                _isEditable = value;

                // Only true changes the colour. Setting false afterwards leaves the colour as it
                // was.
                if (value)
                {
                    controlButton.ControlColor = Config.Colors.TitleColor;
                }
            }
        }

        public Connector Connector
        {
            get => _connector;
            set
            {
                _connector = value;
                AddConnectorInformation();
            }
        }

        /// <summary>
        /// Async void, so the setter returns at the awaited name lookup. The image and power label
        /// are filled by then, and the name label afterwards.
        /// </summary>
        private async void AddConnectorInformation()
        {
            // A null connector leaves the tile's previous content and colours unchanged.
            if (_connector != null)
            {
                connectorImage.Source = ConnectorHelper.GetPlugImage(_connector);
                labelPower.Text = ConnectorHelper.GetPlugWatts(_connector);
                labelNameCount.Text = $"{(await ConnectorHelper.GetPlugName(_connector))}\n{Localize.GetLocalizedString("Count")}: {_connector.connectorCount}";

                grid.BackgroundColor = Config.Colors.ConnectorBackgroundColor;
                labelPower.TextColor = Config.Colors.TitleColor;
                labelNameCount.TextColor = Config.Colors.TitleColor;

            }
        }

        private void OnRemoveClicked(object sender, EventArgs e)
        {
            // The connector, not the control, is the sender; ConnectorLayout matches on that type
            // to remove it. Only an editable control removes, as only it edits.
            if (_isEditable)
            {
                RemoveClicked?.Invoke(_connector, e);
            }
        }

        private async void OnEditClicked(object sender, EventArgs e)
        {
            if (_isEditable)
            {
                double scale;

                // The longer side shrinks by 4 units. For example, a width of 200 and a height of
                // 90 gives (200-4)/200 = 0.98.
                if (Width > Height)
                {
                    scale = (Width - 4) / Width;
                }
                else
                {
                    scale = (Height - 4) / Height;
                }

                // Shrinks for 50 ms, then returns to full size over 50 ms.
                await this.ScaleTo(scale, 50, Easing.CubicOut);
                await this.ScaleTo(1, 50, Easing.CubicIn);

                await Task.Delay(10);

                // Unlike RemoveClicked, the sender here is the control, and the connector travels
                // as the event argument.
                EditClicked?.Invoke(this, _connector);
            }
        }
    }
}
