/*
 * Central static settings for the app: backend and portal endpoint URLs assembled from base URLs
 * and API version segments, request tuning values, a color palette with role aliases, and
 * device-dependent layout sizes. The two base URLs are read once from environment variables when
 * Config is first initialized, with built-in defaults as fallback. Every derived URL in
 * Application and Backend is concatenated from those bases at that same time. The nested structs
 * hold only static members and serve as groupings. Values in Sizes are recomputed on every read
 * from Device.Idiom and Device.RuntimePlatform, and several are negated or combined from other
 * sizes.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Nortetec
{
    public class Config
    {
        private static string BackendUrl { get; } = System.Environment.GetEnvironmentVariable("NORTETEC_BACKEND_URL") ?? "https://backend.example/";
        /// <summary>
        /// Ends in a slash so endpoint names can be appended without a separator.
        /// </summary>
        private static string BackendApiVersion { get; } = "lnma/mobile-2.0/";
        private static string NortetecUrl { get; } = System.Environment.GetEnvironmentVariable("NORTETEC_PORTAL_URL") ?? "https://portal.example/app/";
        private static string NortetecApiVersion { get; } = "rest-2.0/";

        /// <summary>
        /// Portal authentication endpoints and request tuning values, all static and get-only.
        /// Login, logout and validateToken are built from NortetecUrl and NortetecApiVersion, so
        /// they follow NORTETEC_PORTAL_URL. The registration and forgotten-password URLs are fixed
        /// strings, so that variable does not change them.
        /// </summary>
        public struct Application
        {
            // Static header Basic Auth value <benutzer>:<passwort> im base64-Format
            // <benutzer>:<passwort>-Paar dient der Authentifizierung der Nortetec-App gegenüber dem Nortetec-Server
            public static string AuthHeaderValue { get; } = "<AUTH_HEADER_VALUE>";

            // Nortetec-Anmelde-URL
            public static string NortetecAuthLoginUrl { get; } = Config.NortetecUrl + Config.NortetecApiVersion + "login";

            // Nortetec-Abmelde-URL
            public static string NortetecAuthLogoutUrl { get; } = Config.NortetecUrl + Config.NortetecApiVersion + "logout";
            // Nortetec-Token-Prüfungs-URL
            public static string NortetecAuthValidateTokenUrl { get; } = Config.NortetecUrl + Config.NortetecApiVersion + "validateToken";

            // Nortetec-Registrierung-URL
            public static string NortetecRegistrationUrl { get; } = "https://portal.example/register";

            // Nortetec-Passwort-vergessen-URL
            public static string NortetecPasswordForgottenUrl { get; } = "https://portal.example/pw_forgotten";

            // Url zum Nortetec-Profil des Nutzers
            public static string NortetecProfile { get; } = "";

            // Minimale Anzahl Stationen, die zurückgemeldet werden soll bei einer initialen Anfrage: 100
            public static int TotalStationsCountForMinRequest { get; } = 100;

            // Erstreckung BBOX zur Vergrößerung der BBOX bei einer neuen Anfrage im Bereich A bzw. B: 10%
            public static int BoundingBoxOffsetForNewRequest { get; } = 10;

            // Abstand zwischen CS: 1
            public static int DistanceOffsetForNewRequest { get; } = 1;

            // Änderungsdatum zwischen Sichtbarkeitsstart und Ansichtszeit: 300
            public static int TimeOffsetForNewRequest { get; } = 300;
        }

        public struct Backend
        {
            // URL für die Recherche-Anfragen
            public static string CsSearchUrl { get; } = Config.BackendUrl + Config.BackendApiVersion + "cs/";

            // URL für die Anfrage eines convenient points: .../cst/{id}
            public static string CsUrl { get; } = Config.BackendUrl + Config.BackendApiVersion + "cst/" + "{0}";

            // URL zur Attachment-Rückgabe: .../cs/{csid}/attachments/{itemid}
            public static string CsAttachmentUrl { get; } = CsSearchUrl + "{0}/attachments/{1}";

            // Backend-URL zum Abrufen der Aufmerksamkeits-CS
            public static string CsNoteIdsUrl { get; } = Config.BackendUrl + Config.BackendApiVersion + "csIdsNote";

            // Backend-URL zum Setzen der Aufmerksamkeits-CS
            public static string CsNotePutUrl { get; } = Config.BackendUrl + Config.BackendApiVersion + "csNotes/dummy";

            // Backend-URL zum Abrufen der Aufmerksamkeits-CS-Detailinfos: .../csNotes/{userid}
            public static string CsNoteGetUrl { get; } = Config.BackendUrl + Config.BackendApiVersion + "csNotes/{0}";

            // Backend-URL der Aufmerksamkeits-CS-Attachments: .../csNotes/{id}/attachments/{attachmentId}
            public static string CsNoteAttachmentUrl { get; } = Config.BackendUrl + Config.BackendApiVersion + "csNotes/{0}/attachments/{1}";

            // Backend-URL zum Abrufen der Besetzt-CS
            public static string CsBusyIdsUrl { get; } = Config.BackendUrl + Config.BackendApiVersion + "csIdsBusy";

            // Backend-URL zum Setzen der Besetzt-CS
            public static string CsBusyPutUrl { get; } = Config.BackendUrl + Config.BackendApiVersion + "csBusys/100";

            // Backend-URL zum Abrufen der Besetzt-CS-Detailinfos: .../csBusy/{lat}.{lon}.{dis}
            public static string CsBusyGetUrl { get; } = Config.BackendUrl + Config.BackendApiVersion + "csBusy/{0}.{1}.{2}";

            // Abfrage Maintenance
            public static string MaintenanceUrl = Config.BackendUrl + "maintenance/";

            // URL für den Abruf von Änderungen
            public static string MappingUrl { get; } = Config.BackendUrl + Config.BackendApiVersion + "csMapping/";

            // URL für den Abruf der Änderungs-Hashwerte
            public static string MappingRevisionUrl { get; } = Config.BackendUrl + Config.BackendApiVersion + "csMapping/revision/";

            // URL für den Abruf der Mappings von Bildchennummern zu PNG
            public static string IconMappingUrl { get; } = Config.BackendUrl + Config.BackendApiVersion + "csIconMapping/";

            // URL für den Abruf der Mapping-Revision von Bildchennummern zu PNG
            public static string IconMappingRevisionUrl { get; } = Config.BackendUrl + Config.BackendApiVersion + "csIconMapping/revision/";

            // URL für den Abruf der id's der entfernten CS
            public static string CsIdsRemovedUrl { get; } = Config.BackendUrl + Config.BackendApiVersion + "csIdsRemoved/";
        }

        /// <summary>
        /// Shared color palette: base colors first, then role names that point at them, exposed as
        /// static get-only properties.
        /// </summary>
        public struct Colors
        {
            public static Color PineGreen { get; } = Color.FromHex("#062728");
            public static Color Topaz { get; } = Color.FromHex("#12B0B1");
            public static Color White { get; } = Color.White;
            public static Color WhiteTwo { get; } = Color.FromHex("#F2F2F2");
            public static Color Gray { get; } = Color.Gray;
            public static Color BlueGreen { get; } = Color.FromHex("#158FA7");
            public static Color Orange { get; } = Color.FromHex("#EA7058");
            public static byte BorderAlpha { get; } = 128;
            public static Color MenuColor { get; } = Color.FromHex("#424242");

            /// <summary>
            /// These role aliases copy the base colors above. Static initializers run in textual
            /// order, so moving a base color below its alias would leave the alias holding
            /// default(Color).
            /// </summary>
            public static Color BackgroundColor { get; } = PineGreen;
            public static Color TitleColor { get; } = White;

            public static Color TextColor { get; } = PineGreen;
            public static Color TextDisabledColor { get; } = Gray;
            public static Color TextHintColor { get; } = Gray;
            public static Color TextLinkColor { get; } = Topaz;
            public static Color TextOldColor { get; } = BlueGreen;
            public static Color TextNewColor { get; } = Orange;

            public static Color ControlBorderColor { get; } = PineGreen;
            /// <summary>
            /// Same RGB as PineGreen at alpha 0.5, since Xamarin.Forms Color channels are doubles
            /// from 0 to 1. It is built from PineGreen's components, so it follows any change to
            /// that color.
            /// </summary>
            public static Color ControlBorderColorWithAlpha { get; } = new Color(PineGreen.R, PineGreen.G, PineGreen.B, 0.5);
            public static Color ControlColor { get; } = Topaz;

            public static Color EvenColor { get; } = White;
            public static Color OddColor { get; } = WhiteTwo;

            public static Color ConnectorBackgroundColor { get; } = Topaz;

            public static Color FaultInfoColor { get; } = Topaz;

            public static Color NavigationButtonColor1 { get; } = Color.FromHex("#0A9EA6");
            public static Color NavigationButtonColor2 { get; } = Color.FromHex("#39AC84");
            public static Color CommitButtonColor1 { get; } = Color.FromHex("#009AAE");
            public static Color CommitButtonColor2 { get; } = Color.FromHex("#43B07C");
            public static Color NewImageColor1 { get; } = Color.FromHex("#009AAE");
            public static Color NewImageColor2 { get; } = Color.FromHex("#43B07C");
            public static Color RemovedImageColor1 { get; } = Color.FromHex("#EA7058");
            public static Color RemovedImageColor2 { get; } = Color.FromHex("#DA6012");

            public static Color SideColorEven { get; } = Color.FromHex("#009AAE");
            public static Color SideColorOdd { get; } = Color.FromHex("#12B0B1");

            /// <summary>
            /// Six entries keyed 0 to 5, stepping from the value of CommitButtonColor1 at key 0 to
            /// that of CommitButtonColor2 at key 5. Reading any other key through the indexer
            /// throws KeyNotFoundException.
            /// </summary>
            public static Dictionary<int, Color> MenuButtonColors { get; } = new Dictionary<int, Color>
            {
                { 0, Color.FromHex("#009AAE") },
                { 1, Color.FromHex("#09A5AF") },
                { 2, Color.FromHex("#0FACB0") },
                { 3, Color.FromHex("#1AB0A8") },
                { 4, Color.FromHex("#2AB096") },
                { 5, Color.FromHex("#43B07C") }
            };
        }

        /// <summary>
        /// Layout metrics in device-independent units. Most properties pick one of four values:
        /// tablet versus any other idiom, then iOS versus any other platform. Nothing is cached;
        /// each read re-evaluates the device checks.
        /// </summary>
        public struct Sizes
        {
            /// <summary>
            /// Tablet gives 50 on iOS and 65 elsewhere; other idioms give 40 on iOS and 50
            /// elsewhere. ContentHeightDifference, MapStartY and MapHeightDifference are derived
            /// from this value, so changing it moves all three.
            /// </summary>
            public static double NavBarSize
            {
                get
                {
                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        return Device.RuntimePlatform == Device.iOS ? 50 : 65;
                    }
                    else
                    {
                        return Device.RuntimePlatform == Device.iOS ? 40 : 50;
                    }
                }
            }

            public static double NavBarControlSize
            {
                get
                {
                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        return Device.RuntimePlatform == Device.iOS ? 24 : 28;
                    }
                    else
                    {
                        return Device.RuntimePlatform == Device.iOS ? 18 : 20;
                    }
                }
            }

            public static double DetailsBarSize
            {
                get
                {
                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        return Device.RuntimePlatform == Device.iOS ? 66 : 65;
                    }
                    else
                    {
                        return Device.RuntimePlatform == Device.iOS ? 56 : 50;
                    }
                }
            }

            public static double PopupControlSize
            {
                get
                {
                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        return Device.RuntimePlatform == Device.iOS ? 16 : 20;
                    }
                    else
                    {
                        return Device.RuntimePlatform == Device.iOS ? 12 : 16;
                    }
                }
            }

            /// <summary>
            /// The nav bar height negated, e.g. -40 on an iOS phone or -65 on a non-iOS tablet. It
            /// always equals MapHeightDifference.
            /// </summary>
            public static double ContentHeightDifference
            {
                get
                {
                    return 0 - NavBarSize;
                }
            }

            public static double AddressSearchControlSize
            {
                get
                {
                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        return Device.RuntimePlatform == Device.iOS ? 24 : 28;
                    }
                    else
                    {
                        return Device.RuntimePlatform == Device.iOS ? 20 : 24;
                    }
                }
            }

            /// <summary>
            /// Tablets get 1.5 times the platform's Large label size; other idioms get Large
            /// unchanged.
            /// </summary>
            public static double TitleFontSize
            {
                get
                {
                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        return Device.GetNamedSize(NamedSize.Large, typeof(Label)) * 1.5;
                    }
                    else
                    {
                        return Device.GetNamedSize(NamedSize.Large, typeof(Label));
                    }
                }
            }

            public static double MenuButtonImageWidth
            {
                get
                {
                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        return Device.RuntimePlatform == Device.iOS ? 120 : 150;
                    }
                    else
                    {
                        return Device.RuntimePlatform == Device.iOS ? 80 : 100;
                    }
                }
            }

            /// <summary>
            /// Equals NavBarSize, e.g. 40 on an iOS phone.
            /// </summary>
            public static double MapStartY
            {
                get
                {
                    return NavBarSize;
                }
            }

            public static double MapHeightDifference
            {
                get
                {
                    return 0 - NavBarSize;
                }
            }

            /// <summary>
            /// Negative of DetailsHeight, e.g. -115 on an iOS phone or -160 on a non-iOS tablet.
            /// </summary>
            public static double DetailsStartY
            {
                get
                {
                    return 0 - DetailsHeight;
                }
            }

            /// <summary>
            /// Also drives DetailsStartY and, through it, NavButtonStartY.
            /// </summary>
            public static double DetailsHeight
            {
                get
                {
                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        return Device.RuntimePlatform == Device.iOS ? 145 : 160;
                    }
                    else
                    {
                        return Device.RuntimePlatform == Device.iOS ? 115 : 130;
                    }
                }
            }

            /// <summary>
            /// NavButtonWidth plus a 20-unit gap, negated. An iOS phone gives -48 - 20 = -68; a
            /// non-iOS tablet gives -80 - 20 = -100.
            /// </summary>
            public static double NavButtonStartX
            {
                get
                {
                    return 0 - NavButtonWidth - 20;
                }
            }

            /// <summary>
            /// DetailsStartY minus half the button width, so the result depends on both
            /// DetailsHeight and NavButtonWidth. An iOS phone gives -115 - 24 = -139; a non-iOS
            /// tablet gives -160 - 40 = -200.
            /// </summary>
            public static double NavButtonStartY
            {
                get
                {
                    return DetailsStartY - (NavButtonWidth / 2);
                }
            }

            /// <summary>
            /// Feeds both NavButtonStartX and NavButtonStartY, so changing it shifts the button on
            /// both axes.
            /// </summary>
            public static double NavButtonWidth
            {
                get
                {
                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        return Device.RuntimePlatform == Device.iOS ? 60 : 80;
                    }
                    else
                    {
                        return Device.RuntimePlatform == Device.iOS ? 48 : 60;
                    }
                }
            }

            public static double NavButtonControlWidth
            {
                get
                {
                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        return Device.RuntimePlatform == Device.iOS ? 24 : 32;
                    }
                    else
                    {
                        return Device.RuntimePlatform == Device.iOS ? 20 : 24;
                    }
                }
            }

            public static double OnboardingNavHeight
            {
                get
                {
                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        return Device.RuntimePlatform == Device.iOS ? 100 : 130;
                    }
                    else
                    {
                        return Device.RuntimePlatform == Device.iOS ? 84 : 111;
                    }
                }
            }

            /// <summary>
            /// Negated OnboardingNavHeight, e.g. -84 on an iOS phone or -130 on a non-iOS tablet.
            /// </summary>
            public static double OnboardingNavHeightDifference
            {
                get
                {
                    return 0 - OnboardingNavHeight;
                }
            }

            public static double CameraControlWidth
            {
                get
                {
                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        return Device.RuntimePlatform == Device.iOS ? 48 : 56;
                    }
                    else
                    {
                        return Device.RuntimePlatform == Device.iOS ? 36 : 40;
                    }
                }
            }

            /// <summary>
            /// Negated CameraWidth, e.g. -56 on an iOS phone or -86 on a non-iOS tablet.
            /// </summary>
            public static double CameraStartX
            {
                get
                {
                    return 0 - CameraWidth;
                }
            }

            public static double CameraWidth
            {
                get
                {
                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        return Device.RuntimePlatform == Device.iOS ? 68 : 86;
                    }
                    else
                    {
                        return Device.RuntimePlatform == Device.iOS ? 56 : 70;
                    }
                }
            }

            /// <summary>
            /// Tablets get one named step larger than other idioms: Large instead of Medium.
            /// </summary>
            public static double FontSizeMedium
            {
                get
                {
                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        return Device.GetNamedSize(NamedSize.Large, typeof(Label));
                    }
                    else
                    {
                        return Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                    }
                }
            }

            /// <summary>
            /// Thickness arguments are left, top, right, bottom. iOS gets a 20-unit top inset and
            /// every other platform none. The bottom offset stays 0 on all platforms.
            /// </summary>
            public static Thickness Padding
            {
                get
                {
                    double padding = 0;
                    double offset = 0;
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        padding = 20;
                    }
                    return new Thickness(0, padding, 0, offset);
                }
            }
        }
    }
}
