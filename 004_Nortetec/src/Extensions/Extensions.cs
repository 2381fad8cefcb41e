/*
 * Element extension helpers for pages, plus two general utilities. FindParentPage climbs the
 * Parent chain to the nearest ContentPage, and the loading-indicator, alert and action-sheet
 * helpers use it to reach a page. ShowLoading and HideLoading work as a pair through the page's
 * root RelativeLayout: one adds a LoadingIndicator child and the other removes the first such
 * child it finds, both on the main thread. IsNullOrEmpty checks sequences and Like matches strings
 * against a pattern.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using Nortetec.Controls;
using System.Text.RegularExpressions;

namespace Nortetec.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Returns the element itself when it is a ContentPage; otherwise it recurses upward one
        /// Parent at a time. It returns null once the chain runs out without reaching a
        /// ContentPage.
        /// </summary>
        public static ContentPage FindParentPage(this Element element)
        {
            if (element == null)
            {
                throw new Exception("Input element is null.");
            }

            if (element is ContentPage)
            {
                return element as ContentPage;
            }

            var page = element.Parent;
            if (page is ContentPage)
            {
                return page as ContentPage;
            }
            else if (page != null)
            {
                return page.FindParentPage();
            }

            return null;
        }

        public static LoadingIndicator ShowLoading(this Element element)
        {
            if (element == null)
            {
                throw new Exception("Input element is null.");
            }

            ContentPage page = null;

            if (element is ContentPage)
            {
                page = element as ContentPage;
            }
            else if (element is NavigationPage)
            {
                // NavigationPage is not a ContentPage, so its visible page is taken directly. If
                // that page is not a ContentPage, the cast yields null and the not-found exception
                // below is thrown.
                page = (element as NavigationPage).CurrentPage as ContentPage;
            }
            else
            {
                page = element.FindParentPage();
            }

            if (page == null)
            {
                throw new Exception("Parent Page not found.");
            }
            if (page.Content is RelativeLayout)
            {
                var indicator = new LoadingIndicator();

                // Adding the child is queued to the main thread, so the indicator is returned
                // before it is actually in the layout. The four constraints make it cover the
                // parent's X, Y, Width and Height, and RaiseChild puts it above the page's other
                // children.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var layout = page.Content as RelativeLayout;

                    layout.Children.Add(indicator,
                                        Constraint.RelativeToParent((RelativeLayout parent) =>
                                        {
                                            return parent.X;
                                        }),

                                        Constraint.RelativeToParent((RelativeLayout parent) =>
                                        {
                                            return parent.Y;
                                        }),

                                        Constraint.RelativeToParent((RelativeLayout parent) =>
                                        {
                                            return parent.Width;
                                        }),

                                        Constraint.RelativeToParent((RelativeLayout parent) =>
                                        {
                                            return parent.Height;
                                        }));

                    layout.RaiseChild(indicator);
                });
                return indicator;
            }
            else
            {
                throw new Exception("Page root element must be a RelativeLayout.");
            }
        }

        public static void HideLoading(this Element element)
        {
            if (element == null)
            {
                throw new Exception("Input element is null.");
            }

            // Page resolution mirrors ShowLoading, so the same element types and the same
            // exceptions apply.
            ContentPage page = null;

            if (element is ContentPage)
            {
                page = element as ContentPage;
            }
            else if (element is NavigationPage)
            {
                page = (element as NavigationPage).CurrentPage as ContentPage;
            }
            else
            {
                page = element.FindParentPage();
            }

            if (page == null)
            {
                throw new Exception("Parent Page not found.");
            }
            if (page.Content is RelativeLayout)
            {
                var layout = page.Content as RelativeLayout;
                LoadingIndicator indicator = null;

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Each call removes only the first LoadingIndicator. The removal happens after
                    // the loop has broken out, so Children is not changed while it is being
                    // enumerated.
                    foreach (var ch in layout.Children)
                    {
                        if (ch is LoadingIndicator)
                        {
                            indicator = ch as LoadingIndicator;
                            break;
                        }
                    }
                    if (indicator != null)
                    {
                        layout.Children.Remove(indicator);
                    }
                });
            }
            else
            {
                throw new Exception("Page root element must be a RelativeLayout.");
            }
        }

        /// <summary>
        /// When no parent page is found, the alert is skipped and the task completes without
        /// showing anything.
        /// </summary>
        public static async Task DisplayAlert(this Element element, string title, string message, string cancel)
        {
            if (element == null)
            {
                throw new Exception("Input element is null.");
            }

            var parent = element.FindParentPage();
            if (parent != null)
            {
                await parent.DisplayAlert(title, message, cancel);
            }
        }

        public static async Task<bool> DisplayAlert(this Element element, string title, string message, string accept, string cancel)
        {
            if (element == null)
            {
                throw new Exception("Input element is null.");
            }

            var parent = element.FindParentPage();
            if (parent != null)
            {
                return await parent.DisplayAlert(title, message, accept, cancel);
            }
            // When no page is found, no dialog is shown and the result is false, the same value as
            // choosing cancel.
            return false;

        }

        public static async Task<string> DisplayActionSheet(this Element element, string title, string cancel, string destruction, params string[] buttons)
        {
            if (element == null)
            {
                throw new Exception("Input element is null.");
            }

            var parent = element.FindParentPage();
            if (parent != null)
            {
                return await parent.DisplayActionSheet(title, cancel, destruction, buttons);
            }
            // Null here means no page was found to show the sheet on.
            return null;

        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
        {
            if (enumerable == null)
                return true;

            // Collections report Count without enumerating. Other sequences fall back to Any,
            // which pulls only the first element but may still start a deferred query.
            var collection = enumerable as ICollection<T>;
            if (collection == null)
            {
                return !enumerable.Any();
            }
            return collection.Count < 1;
        }

        public static bool Like(this string toSearch, string toFind)
        {
            // Matches in SQL LIKE style: regex metacharacters in toFind are escaped first, then
            // '_' becomes any single character and '%' any run of characters. The pattern is
            // anchored at both ends, and Singleline lets both wildcards match newlines. For
            // example, 'a%b_' becomes \Aa.*b.\z, which matches 'axxbc' but not 'axxb'.
            return new Regex(@"\A" + new Regex(@"\.|\$|\^|\{|\[|\(|\||\)|\*|\+|\?|\\").Replace(toFind, ch => @"\" + ch).Replace('_', '.').Replace("%", ".*") + @"\z", RegexOptions.Singleline).IsMatch(toSearch);
        }
    }
}
