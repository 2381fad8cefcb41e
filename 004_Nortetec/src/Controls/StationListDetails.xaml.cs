/*
 * Shows a list-row card for a charging station: address, distance, an optional photo, a coloured
 * side strip and a connector row or fault notice. Assigning ChargingStation fills everything,
 * taking the station's precomputed current_distance rather than calculating it; later geolocator
 * updates overwrite that number with one computed from the new position. AddImage shows the first
 * photo by sort order and makes the side strip semi-transparent. Connector taps animate the card
 * and raise StationDetailsClicked. The geolocator subscription follows the card's parent as in the
 * other cards.
 */
using System;
using System.Threading.Tasks;
using Nortetec.BackendApi;
using Nortetec.Data;
using Nortetec.Enums;
using Nortetec.Extensions;
using Nortetec.Helper;
using Nortetec.Models;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace Nortetec.Controls
{
  public partial class StationListDetails : ContentView
  {
    public event EventHandler<ChargingStation> StationDetailsClicked;

    private ChargingStation _chargingStation;

    public StationListDetails()
    {
      this.InitializeComponent();
      if (Database.GetInstance().GetAllowGeoLocation())
      {
        CrossGeolocator.Current.PositionChanged += this.OnLocatorPositionChanged;
      }
      this.labelDistance.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)) * (Device.Idiom == TargetIdiom.Desktop ? Device.RuntimePlatform == Device.iOS ? 1.2 : 1.5 : Device.RuntimePlatform == Device.iOS ? 1.6 : 2.0d);
    }

    /// <summary>
    /// Passes through to the SideBackground element, which AddImage also reads and rewrites.
    /// </summary>
    public Color SideColor
    {
      get
      {
        return SideBackground.BackgroundColor;
      }
      set
      {
        SideBackground.BackgroundColor = value;
      }
    }

    public ChargingStation ChargingStation
    {
      get
      {
        return _chargingStation;
      }
      set
      {
        _chargingStation = value;
        // Assigning null stores it but leaves the previous content on screen.
        if (_chargingStation != null)
        {
          labelAddress.Text = _chargingStation.address.street + "\n" + _chargingStation.address.zip + " " + _chargingStation.address.city;
          // Shows the station's precomputed distance, so 12.34 reads as "12.3" until a position
          // update replaces it.
          labelDistance.Text = _chargingStation.current_distance.ToString("0.0", Localize.GetCultureInfo());
          labelDistance.HorizontalTextAlignment = TextAlignment.Center;
          labelKm.Text = Localize.GetLocalizedString("km");
          labelKm.HorizontalTextAlignment = TextAlignment.Center;
          AddImage();
          AddConnectors();
        }
      }
    }

    private void AddConnectors()
    {
      Connectors.BeginUpdate();
      Connectors.Children.Clear();

      if (_chargingStation != null)
      {
        // The fault notice here gets the even-row background, and no Clicked handler is attached,
        // so only connector rows raise the event.
        if (_chargingStation.is_Active.value == (int)ActiveState.Troubled)
        {
          var faultInfo = new FaultInfo();
          faultInfo.BackColor = Config.Colors.EvenColor;
          faultInfo.ValidationDate = _chargingStation.is_Active.validationDate;
          Connectors.Children.Add(faultInfo);
        }
        else
        {
          // Sorts the station's own connector list by ascending ranking before the groups are
          // built.
          _chargingStation.connectors.Sort((c1, c2) => c1.ranking.CompareTo(c2.ranking));

          TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
          tapGestureRecognizer.Tapped += this.OnDetailsTapped;

          foreach (var connector in _chargingStation.connectors)
          {
            var connectorStackLayout = new StackLayout()
            {
              Spacing = 0.0,
              Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0.0, 0.0, 12.0, 0.0) : new Thickness(0.0, 0.0, 15.0, 0.0),
              VerticalOptions = LayoutOptions.EndAndExpand,
              Orientation = StackOrientation.Horizontal
            };
            // Unlike StationDetailsShort, the labels here keep their default text colour.
            connectorStackLayout.Children.Add(new CustomLabel()
            {
              Text = connector.connectorCount.ToString() + "x",
              HorizontalOptions = LayoutOptions.FillAndExpand,
              HorizontalTextAlignment = TextAlignment.Center,
              GestureRecognizers =
              {
                tapGestureRecognizer
              }
            });
            connectorStackLayout.Children.Add(new Xamarin.Forms.Image()
            {
              Source = ConnectorHelper.GetPlugImage(connector),
              HorizontalOptions = LayoutOptions.Center,
              VerticalOptions = LayoutOptions.Center,
              HeightRequest = Device.RuntimePlatform == Device.iOS ? 20 : 25,
              WidthRequest = Device.RuntimePlatform == Device.iOS ? 20 : 25,
              GestureRecognizers =
              {
                tapGestureRecognizer
              }
            });
            connectorStackLayout.Children.Add(new CustomLabel()
            {
              Text = ConnectorHelper.GetPlugWatts(connector),
              HorizontalOptions = LayoutOptions.FillAndExpand,
              HorizontalTextAlignment = TextAlignment.Center,
              GestureRecognizers =
              {
                tapGestureRecognizer
              }
            });
            Connectors.Children.Add(connectorStackLayout);
          }
        }
      }
      Connectors.UpdateFinished();
    }

    /// <summary>
    /// Sorts the station's images by ascending sort value and shows the first one, cached for one
    /// day (TimeSpan(1, 0, 0, 0)).
    /// </summary>
    private void AddImage()
    {
      var images = _chargingStation.images;
      if (images != null && images.Count > 0)
      {
        images.Sort((i1, i2) => i1.sort.CompareTo(i2.sort));
        var image = images[0];

        Image.Source = new UriImageSource
        {
          Uri = image.uri,
          CachingEnabled = true,
          CacheValidity = new TimeSpan(1, 0, 0, 0)
        };
        var color = SideColor;
        // Keeps the red, green and blue values and sets alpha to exactly 0.5 rather than scaling
        // it, so repeated calls stay at 0.5.
        SideColor = new Color(color.R, color.G, color.B, 0.5d);
      }
      else
      {
        // Without images the previous photo is cleared, and the side colour is left as it is.
        Image.Source = null;
      }
    }

    /// <summary>
    /// There is no enabled check here: every tap animates and raises the event.
    /// </summary>
    private async void OnDetailsTapped(object sender, EventArgs e)
    {
      double desiredScaleFactor = this.Width > this.Height ? (this.Width - 4.0) / this.Width : (this.Height - 4.0) / this.Height;
      await this.ScaleTo(desiredScaleFactor, 50, Easing.CubicOut);
      await this.ScaleTo(1, 50, Easing.CubicIn);
      await Task.Delay(10);
      StationDetailsClicked?.Invoke(this, _chargingStation);
    }

    public void OnLocatorPositionChanged(object sender, PositionEventArgs e)
    {
      if (_chargingStation != null)
      {
        // Replaces the precomputed distance with one computed from the event's position.
        double distance = Math.Abs(MapHelper.CalculateDistanceInKM(e.Position.Latitude, e.Position.Longitude, _chargingStation.coordinates.lat, _chargingStation.coordinates.lon));
        labelDistance.Text = distance.ToString("0.0", Localize.GetCultureInfo());
      }
    }

    /// <summary>
    /// Taken off its layout, the card stops following the position (the geolocator would keep it
    /// alive); put on one again, it follows it again.
    /// </summary>
    protected override void OnParentSet()
    {
      base.OnParentSet();
      // Removing before re-adding keeps at most one subscription, including the one taken in the
      // constructor.
      CrossGeolocator.Current.PositionChanged -= this.OnLocatorPositionChanged;
      if (Parent != null && Database.GetInstance().GetAllowGeoLocation())
      {
        CrossGeolocator.Current.PositionChanged += this.OnLocatorPositionChanged;
      }
    }
  }
}
