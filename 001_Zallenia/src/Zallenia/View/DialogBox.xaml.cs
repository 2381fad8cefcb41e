/*
 * Runs a chat-style panel. Each message becomes a balloon inside its own wrapper Grid, and the
 * wrapper is inserted at index 0 of ChatStack, so the newest item is always first and the scroller
 * is kept at the top. Balloons appear and disappear through startGridAnimation, which fades a
 * wrapper and grows or shrinks its height. Typed text goes from SayBox through OKButton_Click to
 * Globals.ThisAddIn.FireTextEntered, then stays in the box, dimmed, as temporary text. Hints from
 * Data.hinter are fetched off the UI thread and applied on the dispatcher; arrow keys and hint
 * clicks write the chosen hints back into SayBox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Zallenia.Balloons;
using Zallenia.Brains;
using Zallenia.Hinter;
using Zallenia.VoiceRecognition;

namespace Zallenia.View
{
    public partial class DialogBox : UserControl
    {
        /// <summary>
        /// Set only by the delayed show in ShowProgressIndicator; stops that callback from
        /// inserting the same loading balloon twice.
        /// </summary>
        private bool progressIndicatorVisible = false;
        /// <summary>
        /// Non-null from ShowProgressIndicator until HideProgressIndicator, so repeated Show calls
        /// reuse the same balloon.
        /// </summary>
        private LoadingBalloon progressIndicator = null;
        /// <summary>
        /// True after a send: the old text is still in SayBox, dimmed, and is cleared by the next
        /// mouse press or ordinary key.
        /// </summary>
        private bool isTemporaryText = false;
        /// <summary>
        /// Raised only while keyboardUpDownPressed writes a hint into SayBox, so that write does
        /// not rebuild the hint list.
        /// </summary>
        private bool dontRefreshHintsWhenTextChanged = false;

        public DialogBox()
        {
            InitializeComponent();
        }

        public void PushMessage(string message, bool isLeft)
        {
            PushMessage(new BalloonTag(message), isLeft);
        }

        /// <summary>
        /// A right-side Balloon can echo its text back into SayBox when clicked; a LeftBalloon
        /// instead carries the tag's numbered links. Either kind is handed to BalloonShowAnimation.
        /// </summary>
        public void PushMessage(BalloonTag tag, bool isLeft)
        {
            Control item = null;

            if (!isLeft)
            {
                Balloon balloon = new Balloon();
                balloon.Margin = new Thickness(0, 5, 0, 0);

                // Index 0 holds the most recent item. If that item is a LeftBalloon, this balloon
                // gets a bottom margin of -15 instead of 0, pulling the two closer together.
                if (ChatStack.Children.Count > 0 &&
                    ChatStack.Children[0] is Grid &&
                    (ChatStack.Children[0] as Grid).Children[0] is LeftBalloon)
                {
                    balloon.Margin = new Thickness(0, 5, 0, -15);
                }

                balloon.HorizontalAlignment = HorizontalAlignment.Right;
                balloon.SetMessage(tag.Text);

                if (tag.Hint != null)
                {
                    balloon.ToolTip = tag.Hint;
                }

                // Clicking the balloon first drops any dimmed temporary text, then puts this
                // balloon's text back into SayBox. Setting the text raises TextChanged and so
                // refreshes hints.
                if (tag.Clickable)
                {
                    balloon.MouseDown += delegate
                    {
                        this.removeTemporaryText();
                        SayBox.Text = tag.Text;
                    };
                }

                item = balloon;
            }
            else
            {
                LeftBalloon balloon = new LeftBalloon();
                balloon.Margin = new Thickness(0, 5, 0, 10);
                balloon.HorizontalAlignment = HorizontalAlignment.Left;
                balloon.SetMessage(tag.Text);

                // Each link is pushed with its integer key, in the order the dictionary enumerates
                // them.
                foreach (int key in tag.Links.Keys)
                {
                    balloon.PushLink(tag.Links[key], key);
                }

                item = balloon;
            }

            this.BalloonShowAnimation(item);
        }

        /// <summary>
        /// Walks from the last child, which is the oldest, toward the newest. Oldest children of
        /// any kind are removed until at most 10 wrappers holding a Balloon remain. With 12 such
        /// wrappers, removal stops as soon as the count drops to 10.
        /// </summary>
        public void ClearHistory()
        {
            for (int i = this.ChatStack.Children.Count - 1; i >= 0 && this.ChatStack.Children.OfType<Grid>().Count(grid => grid.Children[0] is Balloon) > 10; --i)
            {
                this.ChatStack.Children.RemoveAt(i);
            }

            GC.Collect();
        }

        /// <summary>
        /// Fade-in animates opacity 0→1 over 300 ms and height 0→full over 400 ms; fade-out runs
        /// both the other way. When the height animation completes, the full height is restored and
        /// onCompleted is called.
        /// </summary>
        private void startGridAnimation(Grid grid, bool isFadeIn, EventHandler onCompleted = null)
        {
            double from = isFadeIn ? 0 : 1;
            double to = isFadeIn ? 1 : 0;
            DoubleAnimation animationOpacity = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(300));
            grid.BeginAnimation(UIElement.OpacityProperty, animationOpacity);

            // The full height is read before Height is forced to 0 below, so the grid must already
            // be laid out. That is why BalloonShowAnimation only calls this from Loaded when
            // ActualHeight is above zero.
            double realHeight = grid.ActualHeight;
            
            double animationFrom = isFadeIn ? 0 : realHeight;
            double animationTo = isFadeIn ? realHeight : 0;
            grid.Height = 0;
            Control controlInside = grid.Children[0] as Control;

            DoubleAnimation animationHeight = new DoubleAnimation(animationFrom, animationTo, TimeSpan.FromMilliseconds(400));
            // On each tick, the inner control's top margin is its margin before the animation plus
            // the difference between the current height and the full height, so a 60-unit grid at
            // height 40 has -20 added to its own margin; the margin is restored on completion.
            Thickness margin = controlInside.Margin;
            animationHeight.CurrentTimeInvalidated += delegate
            {
                controlInside.Margin = new Thickness(
                    controlInside.Margin.Left, margin.Top + grid.Height - realHeight,
                    controlInside.Margin.Right, controlInside.Margin.Bottom);
            };
            // Puts the explicit height and the original margin back, so a fade-out grid is left at
            // full size. The caller decides whether to remove it.
            animationHeight.Completed += delegate(object sender, EventArgs args)
            {
                grid.Height = realHeight;
                controlInside.Margin = margin;

                if (onCompleted != null)
                {
                    onCompleted(sender, args);
                }
            };
            ExponentialEase easingFunc = new ExponentialEase();
            easingFunc.EasingMode = EasingMode.EaseOut;
            animationHeight.EasingFunction = new QuarticEase();
            grid.BeginAnimation(FrameworkElement.HeightProperty, animationHeight);
        }

        /// <summary>
        /// Opacity starts at 0 so the balloon does not show at full size before it is measured. The
        /// Loaded handler either animates it in or, if it has no height, just makes it visible.
        /// </summary>
        public void BalloonShowAnimation(Control balloon)
        {
            Grid balloonContainer = new Grid();
            balloonContainer.Children.Add(balloon);
            balloonContainer.Opacity = 0;

            balloon.VerticalAlignment = VerticalAlignment.Bottom;

            balloonContainer.Loaded += delegate
            {
                if (balloonContainer.ActualHeight > 0)
                {
                    startGridAnimation(balloonContainer, true);
                }
                else
                {
                    balloonContainer.Opacity = 1;
                }

                // New items go in at index 0, so scrolling to the top keeps the newest message in
                // view.
                this.ChatScroller.ScrollToTop();
            };

            this.ChatStack.Children.Insert(0, balloonContainer);
        }


        /// <summary>
        /// Finds the wrapper Grid whose first child is this control. If there is none, nothing
        /// happens. Otherwise the wrapper is faded out and removed from ChatStack when the
        /// animation completes.
        /// </summary>
        public void BalloonHideAnimation(Control balloon)
        {
            Grid balloonContainer = null;

            foreach (var child in this.ChatStack.Children)
            {
                if(child is Grid && (child as Grid).Children[0] == balloon)
                {
                    balloonContainer = child as Grid;
                    break;
                }
            }

            if (balloonContainer == null)
                return;

            startGridAnimation(balloonContainer, false, delegate
            {
                this.ChatStack.Children.Remove(balloonContainer);
            });
        }

        /// <summary>
        /// Showing waits 300 ms on a pool thread and then runs on the dispatcher. If
        /// HideProgressIndicator runs within that time it clears progressIndicator, and the delayed
        /// callback then finds null and shows nothing.
        /// </summary>
        public void ShowProgressIndicator()
        {
            if (progressIndicator == null)
            {
                progressIndicator = new LoadingBalloon();
                progressIndicator.HorizontalAlignment = HorizontalAlignment.Left;
                progressIndicator.Margin = new Thickness(0, 5, 0, 10);

                // Чтобы избегать мерцания и прочих артефактов.
                ThreadPool.QueueUserWorkItem(unused =>
                {
                    Thread.Sleep(300);

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (this.progressIndicator != null && !this.progressIndicatorVisible)
                        {
                            this.progressIndicatorVisible = true;
                            this.BalloonShowAnimation(this.progressIndicator);
                        }
                    }));
                });
            }
        }

        /// <summary>
        /// Opacity above zero means the show path has already started fading the balloon in or has
        /// made it visible, so only then is a hide animation run. The fields are reset either way,
        /// which cancels any pending delayed show.
        /// </summary>
        public void HideProgressIndicator()
        {
            if (progressIndicator != null)
            {
                if (progressIndicator.Opacity > 0)
                {
                    this.BalloonHideAnimation(progressIndicator);
                }

                progressIndicatorVisible = false;
                progressIndicator = null;
            }
        }

        /// <summary>
        /// Clears SayBox only when it holds dimmed text left from a send. In every case the flag
        /// ends false; the full-alpha brush set here is the normal text colour.
        /// </summary>
        private void removeTemporaryText()
        {
            if (isTemporaryText)
            {
                SayBox.Text = string.Empty;
                SayBox.Foreground = new SolidColorBrush(Color.FromArgb(255, 13, 64, 69));
            }

            isTemporaryText = false;
        }

        private void SayBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            removeTemporaryText();
        }

        /// <summary>
        /// Enter sends the text. Any other key except Key.System, which WPF reports for Alt
        /// combinations, first clears leftover temporary text, so typing starts from an empty box.
        /// </summary>
        private void SayBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                OKButton_Click(sender, new RoutedEventArgs());
            }
            else if (e.Key != Key.System)
            {
                removeTemporaryText();
            }
        }

        private void SayBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                keyboardUpDownPressed(e.Key);
            }
        }

        /// <summary>
        /// Every text change refreshes hints, except the programmatic writes made while navigating
        /// hints with the arrow keys.
        /// </summary>
        private void SayBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!dontRefreshHintsWhenTextChanged)
            {
                refreshHintBox();
            }
        }

        private void SayBox_LostFocus(object sender, RoutedEventArgs e)
        {
            refreshHintBox();
        }

        private void SayBox_GotFocus(object sender, RoutedEventArgs e)
        {
            refreshHintBox();
        }

        /// <summary>
        /// Empty or whitespace-only text is ignored. After the text is fired, it stays in SayBox
        /// with alpha 60 and is marked temporary. The refreshHintBox call then takes the hiding
        /// branch because isTemporaryText is now true.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(SayBox.Text))
                return;

            Globals.ThisAddIn.FireTextEntered(SayBox.Text);
            
            isTemporaryText = true;
            SayBox.Foreground = new SolidColorBrush(Color.FromArgb(60, 13, 64, 69));
            SayBox.SelectionStart = 0;
            SayBox.SelectionLength = 0;

            refreshHintBox();
        }

        private void MicButton_Click(object sender, RoutedEventArgs e)
        {
            Recognizer.GetInstance().Recognize();
        }

        /// <summary>
        /// Does nothing until Data.hinter exists. Hiding is queued with a 100 ms delay. A lookup
        /// runs on a pool thread, and its result is applied through Dispatcher.Invoke.
        /// </summary>
        private void refreshHintBox()
        {
            if (Data.hinter == null)
                return;

            if (isTemporaryText || !SayBox.IsFocused)
            {
                ThreadPool.QueueUserWorkItem(unused =>
                {
                    System.Threading.Thread.Sleep(100);

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.hintBox.Visibility = Visibility.Hidden;
                    }));
                });

                return;
            }

            // The text is captured here so the worker's result can be compared with SayBox later.
            string query = SayBox.Text;

            ThreadPool.QueueUserWorkItem(unused =>
            {
                List<HintView> hints = Data.hinter.ListHints(query).ToList();

                this.Dispatcher.Invoke(new Action(() =>
                {
                    // If the user kept typing while hints were being computed, the result is stale
                    // and is dropped. The refresh started by the newer text will apply its own
                    // result instead.
                    if (SayBox.Text != query)
                        return;

                    lock (hintBox)
                    {
                        // The hint list shows when there are several hints, or when the single
                        // hint differs from the text as typed, both lowercased.
                        if (hints.Count > 1 || (hints.Count > 0 && hints[0].RawText.ToLower() != SayBox.Text.ToLower()))
                        {
                            hintBox.Visibility = Visibility.Visible;
                            hintBox.PutHints(hints);
                        }
                        else
                        {
                            hintBox.Visibility = Visibility.Hidden;

                            // Чтобы убирать подсказки после удаления строки текстового поля целиком.
                            GC.Collect();
                        }
                    }
                }));
            });
        }

        /// <summary>
        /// The hint box chooses the next or previous hint. A null result leaves SayBox unchanged,
        /// and the caret is moved to the end of the inserted hint.
        /// </summary>
        private void keyboardUpDownPressed(Key key)
        {
            string chosenHint = null;

            if (key == Key.Down)
            {
                chosenHint = hintBox.GetHintOnKeyboardDownPressed();
            }
            else if (key == Key.Up)
            {
                chosenHint = hintBox.GetHintOnKeyboardUpPressed();
            }

            if (chosenHint != null)
            {
                dontRefreshHintsWhenTextChanged = true;
                SayBox.Text = chosenHint;
                SayBox.SelectionStart = SayBox.Text.Length;
                dontRefreshHintsWhenTextChanged = false;
            }
        }

        /// <summary>
        /// Picking a hint replaces the text, hides the list and sends at once, as if OK were
        /// pressed.
        /// </summary>
        private void hintBox_HintChosen(object sender, HintChosenEventArgs e)
        {
            SayBox.Text = e.Hint;
            hintBox.Visibility = Visibility.Hidden;
            OKButton_Click(sender, new RoutedEventArgs());
        }
    }
}
