// Stand-in for Xamarin.Android's Android.App.AlertDialog and its Builder. The dialog shows on the
// console: Show() writes the title, message, text field and buttons, and a thread of the dialog's
// own (as Android's UI thread is not the game's) reads the text and the chosen button from
// standard input, then runs that button's click handler. At the end of input it takes the
// negative button.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    /// <summary>
    /// The constructor keeps only the buttons that were set, in positive, neutral, negative order.
    /// A shared lock makes dialogs shown at the same time prompt one after another. The chosen
    /// button's handler runs after that lock is released, so the handler can show another dialog.
    /// </summary>
    public class AlertDialog : Java.Lang.Object
    {
        // One dialog at a time reads the console.
        static readonly object consoleLock = new object();

        readonly string title;
        readonly string message;
        readonly View view;
        readonly List<Button> buttons;
        readonly Button negative;

        AlertDialog(Builder builder)
        {
            title = builder.title;
            message = builder.message;
            view = builder.view;
            negative = builder.negative;
            buttons = new List<Button>();
            foreach (Button button in new[] { builder.positive, builder.neutral, builder.negative })
            {
                if (button != null)
                {
                    buttons.Add(button);
                }
            }
        }

        void StartShowing()
        {
            Thread thread = new Thread(Answer);
            thread.IsBackground = true;
            thread.Name = "Android dialog";
            thread.Start();
        }

        void Answer()
        {
            Button chosen;
            lock (consoleLock)
            {
                chosen = Ask();
            }
            if (chosen != null && chosen.Click != null)
            {
                chosen.Click(this, new DialogClickEventArgs());
            }
        }

        Button Ask()
        {
            Console.WriteLine();
            Console.WriteLine("[Android] Dialog: " + title);
            if (!string.IsNullOrEmpty(message))
            {
                Console.WriteLine(message);
            }

            EditText input = view as EditText;
            if (input != null)
            {
                Console.WriteLine("Text: " + input.Shown);
                Console.Write("Type the text (an empty line keeps it): ");
                string typed = Console.In.ReadLine();
                if (typed == null)
                {
                    return EndOfInput();
                }
                if (typed.Length > 0)
                {
                    input.Type(typed);
                }
            }

            // With no buttons, the dialog closes straight after the text prompt. Android instead
            // keeps a dialog without buttons on screen until it is cancelled.
            if (buttons.Count == 0)
            {
                return null;
            }
            while (true)
            {
                for (int i = 0; i < buttons.Count; i++)
                {
                    Console.Write((i == 0 ? "Buttons: " : "  ") + (i + 1) + ") " + buttons[i].Text);
                }
                Console.WriteLine();
                Console.Write("Choose a button (number or name): ");
                string answer = Console.In.ReadLine();
                if (answer == null)
                {
                    return EndOfInput();
                }
                answer = answer.Trim();
                int number;
                if (int.TryParse(answer, out number) && number >= 1 && number <= buttons.Count)
                {
                    return buttons[number - 1];
                }
                foreach (Button button in buttons)
                {
                    if (string.Equals(button.Text, answer, StringComparison.OrdinalIgnoreCase))
                    {
                        return button;
                    }
                }
            }
        }

        Button EndOfInput()
        {
            Console.WriteLine();
            Console.WriteLine("[Android] End of input: " + (negative != null ? negative.Text : "dialog dismissed"));
            return negative;
        }

        internal class Button
        {
            public string Text;
            public EventHandler<DialogClickEventArgs> Click;
        }

        public class Builder : Java.Lang.Object
        {
            internal string title;
            internal string message;
            internal View view;
            internal Button positive;
            internal Button negative;
            internal Button neutral;

            /// <summary>
            /// The context is ignored here, while Android's Builder uses it to theme and inflate
            /// the dialog.
            /// </summary>
            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                this.message = message;
                return this;
            }

            // The console shows no icon.
            public Builder SetIcon(int iconId)
            {
                return this;
            }

            public Builder SetView(View view)
            {
                this.view = view;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                positive = new Button { Text = text, Click = handler };
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                negative = new Button { Text = text, Click = handler };
                return this;
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                neutral = new Button { Text = text, Click = handler };
                return this;
            }

            // The console has no Back key or outside tap: only a button (or the end of input)
            // closes the dialog either way.
            public Builder SetCancelable(bool cancelable)
            {
                return this;
            }

            public AlertDialog Show()
            {
                AlertDialog dialog = new AlertDialog(this);
                dialog.StartShowing();
                return dialog;
            }
        }
    }
}
