/*
 * Lays out a list of connectors as a grid of ConnectorControl tiles sorted by ranking. The number
 * of columns is derived from the current width. The grid is rebuilt when Connectors is assigned,
 * when the width changes and when a tile asks to be removed. Edit requests are forwarded through
 * ShowConnectorPopup with their connector, and add requests with null.
 */
using Nortetec.Models.Station;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Nortetec.Controls
{
    public partial class ConnectorLayout : ContentView
    {
        /// <summary>
        /// A list owned by this layout, so sorting and removal never alter the list the caller
        /// assigned.
        /// </summary>
        private List<Connector> _connectors;
        private bool _connectorsEditable;
        /// <summary>
        /// The last width received in OnSizeAllocated. It is 0 before the first layout, which gives
        /// a single column.
        /// </summary>
        private double _width;

        public event EventHandler<Connector> ShowConnectorPopup;

        public ConnectorLayout()
        {
            InitializeComponent();
        }

        public ConnectorLayout(List<Connector> connectors) : this()
        {
            Connectors = connectors;
        }

        public List<Connector> Connectors
        {
            get => _connectors;
            set
            {
                if (value != null)
                {
                    // Each item goes through Clone into a new list.
                    _connectors = new List<Connector>();

                    foreach (var connector in value)
                    {
                        _connectors.Add(connector.Clone());
                    }
                }
                else
                {
                    _connectors = value;
                }

                // Uses the last known width, because an assignment does not change the size.
                UpdateConnectors(_width);
            }
        }

        public bool ConnectorsEditable
        {
            get => _connectorsEditable;
            set
            {
                _connectorsEditable = value;
                // Tiles take their editability only when they are built, so changing this property
                // does not affect tiles that already exist.
                buttonAddConnector.IsVisible = value;
            }
        }

        public void UpdateLanguage()
        {
            buttonAddConnector.Text = Localize.GetLocalizedString("AddConnector");
        }

        private void UpdateConnectors(double screenWidth)
        {
            grid.Children.Clear();
            grid.ColumnDefinitions.Clear();
            grid.RowDefinitions.Clear();

            if (_connectors != null && _connectors.Count > 0)
            {
                // Sorts in place, ascending by ranking.
                _connectors.Sort((Connector c1, Connector c2) => c1.ranking.CompareTo(c2.ranking));
                
                // Tile widths are 155 for iOS phones, 175 for other phones, 190 for other iOS
                // idioms and 225 otherwise. For example, an Android phone at width 400 gets
                // floor(400/175) = 2 columns.
                var numberItemsPerRow = (int)Math.Floor(screenWidth / (Device.Idiom == TargetIdiom.Phone ? (Device.RuntimePlatform == Device.iOS ? 155 : 175) : (Device.RuntimePlatform == Device.iOS ? 190 : 225)));
                // Ensures at least one column, so the modulo below never divides by zero.
                numberItemsPerRow = Math.Max(1, numberItemsPerRow);
                int rowNumber = 0, columnNumber = 0, index = 0;

                for (var i = 0; i < numberItemsPerRow; i++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                }

                grid.RowDefinitions.Add(new RowDefinition { Height = Device.Idiom == TargetIdiom.Phone ? 90 : 110 });

                foreach (var connector in _connectors)
                {
                    // Null entries are skipped and do not advance index.
                    if (connector != null)
                    {
                        index++;
                        var control = new ConnectorControl(connector, _connectorsEditable);
                        control.RemoveClicked += OnRemoveConnectorClicked;
                        control.EditClicked += (o, e) => ShowConnectorPopup?.Invoke(this, e);

                        // index counts placed tiles from 1, and a multiple of the column count
                        // closes the row. With 2 columns, tile 1 goes to (0,0), tile 2 to (1,0)
                        // and opens row 1, and tile 3 goes to (0,1).
                        if (index % numberItemsPerRow == 0)
                        {
                            grid.RowDefinitions[rowNumber].Height = Device.Idiom == TargetIdiom.Phone ? 90 : 110;
                            grid.Children.Add(control, columnNumber, rowNumber);
                            // The new row keeps its default height until the next tile sets it.
                            grid.RowDefinitions.Add(new RowDefinition());
                            rowNumber++;
                            columnNumber = 0;
                        }
                        else
                        {
                            grid.RowDefinitions[rowNumber].Height = Device.Idiom == TargetIdiom.Phone ? 90 : 110;
                            grid.Children.Add(control, columnNumber, rowNumber);
                            columnNumber++;
                        }
                    }
                }
            }
        }

        private void OnRemoveConnectorClicked(object sender, EventArgs e)
        {
            // ConnectorControl passes its connector as the sender. That is the same object held in
            // _connectors, so Remove finds it.
            if (sender is Connector connector)
            {
                _connectors.Remove(connector);
                UpdateConnectors(_width);
            }
        }

        private void OnAddConnectorClicked(object sender, EventArgs e)
        {
            // A null connector tells the listener to add a new one rather than edit.
            ShowConnectorPopup?.Invoke(this, null);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Only a width change triggers a rebuild. Height changes are ignored.
            if (_width != width)
            {
                _width = width;

                // Avoid calling the method until the grid is loaded
                if (grid != null)
                {
                    UpdateConnectors(width);
                }
            }
        }
    }
}
